using UnityEngine;
using UnityEngine.UI;

public class CursorEvent : MonoBehaviour
{
    /// <summary>
    /// Only the first instance is kept; later ones destroy their own GameObject in Awake.
    /// </summary>
    public static CursorEvent Instance;

    [SerializeField]
    private Camera UICamera;
    /// <summary>
    /// 배지 이미지 표시 커서
    /// </summary>
    [Header("커서 이미지")]
    [SerializeField]
    private Image cursor;
    /// <summary>
    /// 이전 프레임 마우스 위치
    /// </summary>
    [Header("이전 프레임 마우스 위치")]
    [System.NonSerialized]
    public Vector3 preMousePos = Vector3.zero;
    /// <summary>
    /// 기본 부모 오브젝트 -> Main의 Util에 둠
    /// </summary>
    [Header("기본 부모 오브젝트")]
    [SerializeField]
    private GameObject util;

    /// <summary>
    /// Seconds without mouse movement before the cursor image is hidden.
    /// </summary>
    private const float HideThreshold = 2.0f;
    private float fCursorTime;

    private Camera mainCam;
    private bool isTouching;

    void Awake()
    {
        // Instance 초기화
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);

        // 메인 카메라는 바뀔 일이 많지 않으며 뷰포트 전환 시 Achor로 자동 조정되기 때문에 그대로 둠
        mainCam = Camera.main;
    }

    void Update()
    {
        UpdateCursorVisibility();
    }

    /// <summary>
    /// 캔버스 변화되었을 때 하이어라키에서 다시 설정하기
    /// </summary>
    public void CursorInput(Canvas canvas)
    {
        cursor.transform.SetParent(canvas.transform);
        // Drawn last among its siblings so the cursor renders above the rest of the canvas.
        cursor.transform.SetAsLastSibling(); // 최상단으로

        // 커서 사이즈 보정
        cursor.transform.localScale = Vector3.one;
    }

    public void CursorParentInit()
    {
        // 다시 부모 설정
        cursor.transform.SetParent(util.transform, false);
    }

    /// <summary>
    /// 커서 비활성화/활성화
    /// </summary>
    private void UpdateCursorVisibility()
    {
        // 마우스 입력 처리
        if (Input.GetMouseButtonDown(0))
        {
            // While the button is held the cursor stays hidden and does not follow the pointer.
            isTouching = true;

            // 터치 시 커서 비활성화
            if (cursor != null && cursor.gameObject.activeSelf)
                cursor.gameObject.SetActive(false);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isTouching = false;
        }

        // 터치 중이라면 함수 종료
        if (isTouching)
        {
            // The position is stored while held, so releasing without moving does not count as
            // movement and show the cursor.
            preMousePos = Input.mousePosition;
            return;
        }

        // 마우스 이동이 있는지 확인
        if (Input.mousePosition != preMousePos)
        {
            // 커서 이미지 없는 경우 if문으로 Instantiate
            if (cursor == null || cursor.Equals(null))
            {
                // 리소스에서 이미지 로드
                var sprite = Resources.Load<Sprite>("Image/UI/Cursor");

                // Without the sprite nothing is created, and the same load is tried on the next
                // moving frame.
                if (sprite == null)
                {
                    return;
                }

                // 캔버스 찾기
                var canvas = FindObjectOfType<Canvas>();

                // UI 캔버스를 못 찾으면 return
                if (canvas == null)
                {
                    // With no canvas in the scene no cursor can be parented, so the frame is
                    // skipped.
                    return;
                }

                // 커서 오브젝트 생성
                var tempGameObject = new GameObject("Cursor", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));

                // 캔버스의 자식 오브젝트로 설정
                tempGameObject.transform.SetParent(canvas.transform, false);

                // 이미지 컴포넌트 참조
                var cursorImage = tempGameObject.GetComponent<Image>();

                // 이미지 설정
                cursorImage.raycastTarget = false; // 터치영향 받지 않도록
                // raycastTarget was turned off above, so the cursor never blocks clicks on the UI
                // under it.
                cursorImage.sprite = sprite;
                cursorImage.preserveAspect = true;
                
                // The created image replaces the missing reference, so it is built only once while
                // it exists.
                cursor = cursorImage;
            }

            // MainCamera 에러 캐치
            if (mainCam == null || !mainCam)
            {
                // 메인 카메라 오류 가능성이 있어 다시 입력 시도
                mainCam = Camera.main;

                // If no main camera exists yet, preMousePos is left unchanged so the movement is
                // handled again next frame.
                if (mainCam == null || !mainCam)
                {
                    return;
                }
            }

            // 마우스 인풋 갱신
            preMousePos = Input.mousePosition;

            // 화면-월드 위치 -> Orthographic
            var screenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, UICamera.nearClipPlane + 10f);
            // Depth comes from UICamera, but the conversion uses Camera.main looked up again, not
            // mainCam.
            var worldPos = Camera.main.ScreenToWorldPoint(screenPoint);
            cursor.transform.position = worldPos;

            // 커서 활성화
            if(!cursor.gameObject.activeSelf)
                cursor.gameObject.SetActive(true);

            // Any movement restarts the idle timer.
            fCursorTime = 0.0f;
        }
        else // 마우스 이동이 없는 경우
        {
            // This branch assumes cursor is set; it is reached without a cursor only if the mouse
            // never moved.
            fCursorTime += Time.deltaTime;
            if (fCursorTime >= HideThreshold)
            {
                // 마우스 이동이 2초 이상 없으면 마우스 커서 이미지 비활성화
                if (cursor.gameObject.activeSelf)
                {
                    cursor.gameObject.SetActive(false);
                    // Clamping keeps the timer from growing while the cursor stays hidden.
                    fCursorTime = HideThreshold; // 계산 방지
                }
            }
        }
    }
}
