/*
 * Places the object in charactor either at a fixed start pose or at a requested pose, then sets
 * the shared Define.TargetMove flag. CameraMove jumps to the pose at once and sets the flag half a
 * real-time second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraMoving : MonoBehaviour
{

    [SerializeField]
    public GameObject charactor; //움직일 대상입니다.
   
    [SerializeField]
    GameObject Target0;
    [SerializeField]
    GameObject Target1;

    const float movespeed = 2500.0f;
    const float RotateSpeed = 15.0f;

    public void ResetPos()
    {
        charactor.transform.localPosition = new Vector3(-77, Define.cameraheight, movespeed);
        charactor.transform.localEulerAngles = new Vector3(0, -30.0f, 0);
    }

    public void CameraMove(Vector3 pos, Quaternion rot)
    {
        // Stopping all coroutines cancels a pending DelayMove, so after quick repeated calls the
        // flag is set only 0.5 s after the last one.
        StopAllCoroutines();

        charactor.transform.localPosition = pos;
        charactor.transform.localRotation = rot;

        StartCoroutine(DelayMove());
    }

    IEnumerator DelayMove()
    {
        // Real-time waiting ignores Time.timeScale, so the delay still runs while the game is
        // paused.
        yield return new WaitForSecondsRealtime(0.5f);
        Define.TargetMove = true;
    }


    IEnumerator SmoothCamMove(Vector3 pos, Quaternion rot)
    {
        // Moves up to 2500 units and turns up to 15 degrees per second, then snaps to the exact
        // pose once within 1 unit.
        while(Vector3.Distance(charactor.transform.localPosition, pos) > 1.0f)
        {
            charactor.transform.localPosition = Vector3.MoveTowards(charactor.transform.localPosition, pos, movespeed * Time.deltaTime);
            charactor.transform.localRotation = Quaternion.RotateTowards(charactor.transform.localRotation, rot, RotateSpeed * Time.deltaTime);

            yield return null;
        }

        charactor.transform.localPosition = pos;
        charactor.transform.localRotation = rot;
        Define.TargetMove = true;

    }
}
