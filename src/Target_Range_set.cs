/*
 * Drives the 3D target and a camera-carrying object for a shooting range through a singleton.
 * TargetActive must be called first, because it stores the target, camera and character object
 * that the later calls move. Target distance is set either directly or by a range index, which
 * starts a coroutine sliding the target's first child to a fixed depth. Camera_Range_Set derives a
 * depth for the character object from the target size and Define.fSmt_Inch and slides it there.
 * Rotation coroutines turn the target's first child between two facing angles, and several
 * coroutines report completion through flags on Define.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//---------------------------------------------------
// 타겟 거리 조절 함수
//---------------------------------------------------
public class Target_Range_set : Singleton<Target_Range_set>
{
    //--------------------------------------------------------
    // 카메라 할당
    private Camera cam;
    //--------------------------------------------------------
    // 타겟을 나타낸다.
    private GameObject target;
    /// <summary>
    /// The object that Movecam slides and that Camera_Range_Reset puts back.
    /// </summary>
    private GameObject chara;

    //--------------------------------------------------------
    // 카메라 변수
    private float distance;
    private float Cam_height;
  

    //--------------------------------------------------------
    // 타겟 활성화 함수
    //--------------------------------------------------------
    public void TargetActive(GameObject targets, Camera camera, GameObject charactor)
    {
        // Every later method that takes no target parameter uses these references, so this call
        // must come before them.
        chara = charactor;
        cam = camera;
        target = targets;
        target.SetActive(true);
    }


    //--------------------------------------------------------
    // 타겟 거리 설정 함수
    //--------------------------------------------------------
    public void Target_Range_Set(GameObject target, float x, float y, float z)
    {

        //----------------------------------------------------
        // 타겟 회전 값 조절
        target.transform.GetChild(0).transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));

        //----------------------------------------------------
        // 무브먼트 고정 해제
        target.transform.Find("TargetMesh").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX;
        target.transform.Find("TarPosCatcher").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX;


        // 타겟 거리 조절
        Vector3 pos = new Vector3(x, y, z);

        // The target's first child is the part that moves; its local position is set at once, with
        // no animation.
        target.transform.GetChild(0).gameObject.transform.localPosition = pos;
    }

    //--------------------------------------------------------
    // 카메라 거리 설정 함수
    //--------------------------------------------------------
    public void Camera_Range_Set(float targetsize)
    {
        //----------------------------------------------------
        // 경기방식 미정시 기본값
        if (Define.fSmt_Inch == 49.0f)
        {
            // A value of 49 is replaced by 50 before any distance is derived, so both inputs give
            // the same camera position.
            Define.fSmt_Inch = 50.0f;
        }

        //----------------------------------------------------
        // 카메라 거리 계산식(-3 ~ 49 인치)
        float maxZ = Define.fSmt_Inch;

        // 회귀 분석 계수
        float a = -0.00042735043f;
        // Quadratic in the inch value: for fSmt_Inch 50, a·2500 ≈ -1.068 and b·50 ≈ 21.821, and
        // adding c gives cameraz of about 10.52.
        float b = 0.43641025f;
        float c = -10.228633f;

        // 계수 기반 거리값
        float cameraz = a * maxZ * maxZ + b * maxZ + c;

        //----------------------------------------------------
        // 카메라 거리 계산식

        distance = target.transform.GetChild(0).transform.position.z + 84.3379f - (targetsize * (Define.fSmt_Inch / 24.0f) + cameraz);
        // distance is the world z for the character object. It equals the target child's z plus
        // 84.3379, minus targetsize scaled by fSmt_Inch/24, minus cameraz; with fSmt_Inch 50 and
        // targetsize 1 that is the child's z plus about 71.73.
        Debug.Log(distance);
        // Movecam reads the distance field when it starts.
        StartCoroutine(Movecam());
    }

    public void Camera_Range_Reset()
    {
        // Puts the character object back at a fixed local spot at height Define.cameraheight and
        // clears its rotation.
        chara.transform.localPosition = new Vector3(2000, Define.cameraheight, -2000);

        chara.transform.localEulerAngles = new Vector3(0, 0, 0);
    }


    public void TargetConstraintsNone()
    {
        // Removes every constraint from both bodies.
        target.transform.Find("TargetMesh").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        target.transform.Find("TarPosCatcher").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
    }
    
    public void Target_Range_Set(GameObject target, int targetnum, int range)
    {
        target.transform.Find("TargetMesh").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        target.transform.Find("TarPosCatcher").GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        // Each range index maps to a local depth: 0 to 5000, 1 to 7000, 2 to 10000 and 3 to 12000.
        // Any other index only clears the constraints and starts nothing. StopAllCoroutines also
        // halts a camera move or rotation running on this component.
        switch (range)
        {
            case 0:
                StopAllCoroutines();
                targetRange = 5000;
                StartCoroutine(MoveTarget());
                break;
            case 1:
                StopAllCoroutines();
                targetRange = 7000;
                StartCoroutine(MoveTarget());
                break;
            case 2:
                StopAllCoroutines();
                targetRange = 10000;
                StartCoroutine(MoveTarget());
                break;
            case 3:
                StopAllCoroutines();
                targetRange = 12000;
                StartCoroutine(MoveTarget());
                break;
        }
    }


    //--------------------------------------------------------
    // 타겟 회전 함수
    //--------------------------------------------------------
    public void TargetRotate(int num)
    {
        // Stopping every coroutine first keeps two rotations from working on the same transform at
        // once.
        StopAllCoroutines();
        // 0 turns the target to -10 degrees on Y and then sets Define.bTargetSet; any other value
        // turns it back to -90 degrees without touching the flag.
        if (num == 0)
        {
            StartCoroutine(TargetRotate());
        }
        else
        {
            StartCoroutine(TargetOriginRotate());
        }
    }


    /// <summary>
    /// At rotateSpeed, each rotation coroutine can turn up to 240 degrees in its 0.8 seconds, which
    /// covers the 80-degree swing between -90 and -10.
    /// </summary>
    private float duration = 0.8f; // 타겟 회전 시간
    private float rotateSpeed = 300.0f; // 타겟 회전속도
    private float movespeed = 1000.0f; // 카메라타겟 이동속도
    private float TargetDuration = 2.0f;

    /// <summary>
    /// 카메라 이동 코루틴
    /// </summary>
    /// <returns></returns>
    private IEnumerator Movecam() {

        // Only z changes; x and y are taken from the character object when the coroutine starts.
        Vector3 destination = new Vector3(chara.transform.position.x, chara.transform.position.y, distance);

        // At 1000 units per second, a 500-unit move takes about half a second; the final
        // assignment removes the leftover below 0.05.
        while (Vector3.Distance(chara.transform.position, destination) > 0.05f) {
            chara.transform.position = Vector3.MoveTowards(chara.transform.position, destination, movespeed * Time.deltaTime);
            yield return null;
        }

        chara.transform.position = destination;
        // Raised only after the camera has arrived, so elsewhere the ready button can be enabled
        // at that point.
        Define.bBtnReadyActive = true;
    }


    private IEnumerator MoveTarget() {
        // Keeps the child's current x and y and moves only its local z to targetRange.
        Vector3 range = new Vector3(target.transform.GetChild(0).transform.localPosition.x, target.transform.GetChild(0).transform.localPosition.y, targetRange);

        while (Vector3.Distance(target.transform.GetChild(0).transform.localPosition, range) > 0.05f) {
            // At 2300 units per second, reaching 5000 from 0 takes about 2.2 seconds.
            target.transform.GetChild(0).transform.localPosition = Vector3.MoveTowards(target.transform.GetChild(0).transform.localPosition, range, 2300f * Time.deltaTime);
            yield return null;
        }
        target.transform.GetChild(0).transform.localPosition = range;

        // The real-time wait ignores Time.timeScale and delays Define.bTargetSet by 0.8 seconds
        // after the target stops.
        yield return new WaitForSecondsRealtime(0.8f);

        Define.bTargetSet = true;
    }


    /// <summary>
    /// 타겟 회전 코루틴
    /// </summary>
    /// <returns></returns>
    IEnumerator TargetRotate() {
        float time = 0.0f;
        while (time < duration) {
            float t = time / duration;
            target.transform.GetChild(0).transform.localRotation = Quaternion.RotateTowards(target.transform.GetChild(0).transform.localRotation, Quaternion.Euler(new Vector3(0.0f, -10.0f, 0.0f)), rotateSpeed * Time.deltaTime);
            time += Time.deltaTime;
            yield return null;
        }
        // Setting the angle exactly at the end makes the final rotation precise even if the timed
        // loop stops short.
        target.transform.GetChild(0).transform.localRotation = Quaternion.Euler(new Vector3(0.0f, -10.0f, 0.0f));

        Define.bTargetSet = true;
    }


    IEnumerator TargetOriginRotate() {
        float time = 0.0f;
        while (time < duration) {
            float t = time / duration;
            target.transform.GetChild(0).transform.localRotation = Quaternion.RotateTowards(target.transform.GetChild(0).transform.localRotation, Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f)), rotateSpeed * Time.deltaTime);
            time += Time.deltaTime;
            yield return null;
        }
        target.transform.GetChild(0).transform.localRotation = Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f));

    }

    public void TargetResultSetting() {
        // Unlike TargetRotate, this does not stop other coroutines first.
        StartCoroutine(TargetResultSetting2());
    }

    IEnumerator TargetResultSetting2() {
        float time = 0.0f;
        while (time < duration) {
            float t = time / duration;
            target.transform.GetChild(0).transform.localRotation = Quaternion.RotateTowards(target.transform.GetChild(0).transform.localRotation, Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f)), rotateSpeed * Time.deltaTime);
            time += Time.deltaTime;
            yield return null;
        }
        target.transform.GetChild(0).transform.localRotation = Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f));
    }

    IEnumerator TargetResultSetting3() {
        float targetz = 0.0f;
        switch (Define.selectedTarget) {
            case 0:
                targetz = 20.0f;
                break;
            case 1:
                targetz = 20.0f;
                break;
        }
        Vector3 destination2 = new Vector3(target.transform.GetChild(0).transform.position.x, target.transform.GetChild(0).transform.position.y, chara.transform.position.z + targetz);
        while (Vector3.Distance(target.transform.GetChild(0).transform.position, destination2) > 0.05f) {
            target.transform.GetChild(0).transform.position = Vector3.MoveTowards(target.transform.GetChild(0).transform.position, destination2, 50.0f * Time.deltaTime);
            yield return null;
        }
    }


    /// <summary>
    /// Set by the range-index overload of Target_Range_Set and read when MoveTarget starts.
    /// </summary>
    private float targetRange;
}
