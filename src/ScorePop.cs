using UnityEngine;

/// <summary>
/// Each child is a premade score label; children are expected in score order so score n sits at
/// index n - 1.
/// </summary>
public class ScorePop : MonoBehaviour
{
    // 점수 표시 팝업 스크립트
    // 자식 오브젝트들의 enable/disable을 통해 점수 텍스트들을 제어
    // 각 자식은 미리 생성된 점수 표시 텍스트

    // 보여질 점수 텍스트 오브젝트들
    private GameObject[] obj;

    // start 함수
    // 초기화 작업, 각 자식을 배열에 저장하고 비활성화
    private void Start()
    {
        // Children added after Start are not in obj, yet disableALL loops over the current child
        // count.
        obj = new GameObject[this.transform.childCount];
        
        for (int i = 0; i < this.transform.childCount; i++)
        {
            obj[i] = this.transform.GetChild(i).gameObject;
            obj[i].SetActive(false);
        }
    }

    // disableALL 함수
    // 모든 점수 표시 비활성화
    public void disableALL()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            obj[i].SetActive(false);
        }
    }

    // popScore 함수
    // 지정된 인덱스의 점수 표시 활성화, 점수 표시: 점수는 정수값(1~10)으로 표현됨
    public void popScore(int n)
    {
        // Turning off then on restarts the label's enable-time behaviour even if that score is
        // already showing.
        obj[n - 1].gameObject.SetActive(false);
        obj[n - 1].gameObject.SetActive(true);
    }
}
