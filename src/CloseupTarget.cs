/*
 * Draws a close-up view of a target in the UI. Each shot becomes a numbered marker under the
 * bullet parent, markers are tinted by age, and the two markers farthest apart are joined by a
 * line with a millimetre and inch label. Awake looks up the mask and bullet parent and builds the
 * line and label once. addBullet then refreshes the colors, pulses the optional indicator and,
 * when asked, recomputes the spread; clearBullet destroys the markers and hides the line, label
 * and indicator. Separate methods set the background tint, the profile name and scores, and
 * forward emotes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloseupTarget : MonoBehaviour {
    public GameObject mask;
    public Image BottomBg;
    public GameObject bulletParents;
    /// <summary>
    /// Markers in the order they were added; the last entry counts as the latest shot when colors
    /// are assigned.
    /// </summary>
    private List<GameObject> bullets = new List<GameObject>();

    public GameObject indicator;

    [SerializeField] private float lineThickness = 3f;
    /// <summary>
    /// Factor from the bullet parent's local units to millimetres, used by the spread label and
    /// changed through SetUnitToMM.
    /// </summary>
    private float unitToMM = 0.155263f;

    [SerializeField] private Color spreadLineColor = Color.green;
    [SerializeField] private Color bulletColorLatest = Color.green;
    [SerializeField] private Color bulletColorPrevious = Color.cyan;
    [SerializeField] private Color bulletColorOther = Color.yellow;

    public Text playerNickText;
    public Text curScoreText;
    public Text totalScoreText;

    [Header("Emote Display")]
    public EmoteDisplay emoteDisplay;

    private GameObject spreadLine;
    private GameObject spreadText;
    private Image spreadLineImage;
    private Text spreadDistanceText;

    private void Awake() {
        // These lookups overwrite anything assigned in the Inspector. If the Mask or BulletParent
        // child is not found these lines throw, and CreateSpreadUI needs bulletParents to be set.
        mask = transform.Find("Mask").gameObject;
        bulletParents = mask.transform.Find("BulletParent").gameObject;

        // If the BottomBg child is not found, the exception is caught and logged. If the child has
        // no Image, TryGetComponent leaves BottomBg null, which SetBgColor tolerates.
        try {
            transform.Find("BottomBg").gameObject.TryGetComponent<Image>(out BottomBg);
        } catch {
            Debug.LogWarning("[CloseupTargets] failed to load BottomBg");
        }
        
        CreateSpreadUI();
    }

    public void SetBgColor(Color color) {
        if (BottomBg != null) {
            BottomBg.color = color;
        }
    }

    public void OnlineProfileActive(string playerNick) {
        // Nothing happens unless all three text fields are assigned; both score labels stay blank
        // until the first ScoreUpdate.
        if (playerNickText != null && curScoreText != null && totalScoreText != null) {
            playerNickText.text = playerNick;
            curScoreText.text = "";
            totalScoreText.text = "";
        }
    }

    public void ScoreUpdate(float curScore, float totalScore) {
        if (playerNickText != null && curScoreText != null && totalScoreText != null) {
            // N1 gives one decimal with the current culture's group separators, so 1234.56 shows
            // as 1,234.6 in an English culture.
            curScoreText.text = curScore.ToString("N1");
            totalScoreText.text = totalScore.ToString("N1");
        }
    }

    private void CreateSpreadUI() {
        // Create spread line
        spreadLine = new GameObject("SpreadLine");
        spreadLine.transform.SetParent(bulletParents.transform, false);
        spreadLineImage = spreadLine.AddComponent<Image>();
        spreadLineImage.color = spreadLineColor;

        RectTransform lineRectTransform = spreadLine.GetComponent<RectTransform>();
        // With the pivot on the left edge, the rect grows from its position along its local x
        // axis. DrawLine can therefore place it at one marker, set its width to the distance and
        // rotate it toward the other marker.
        lineRectTransform.pivot = new Vector2(0, 0.5f);
        lineRectTransform.anchoredPosition = Vector2.zero;
        lineRectTransform.sizeDelta = new Vector2(0, lineThickness);
        spreadLine.SetActive(false);

        // Create spread distance text
        spreadText = new GameObject("SpreadText");
        spreadText.transform.SetParent(bulletParents.transform, false);
        spreadDistanceText = spreadText.AddComponent<Text>();
        spreadDistanceText.font = Resources.Load<Font>("Font/sui generis rg");
        spreadDistanceText.fontSize = 35;
        spreadDistanceText.color = spreadLineColor;
        spreadDistanceText.alignment = TextAnchor.MiddleCenter;
        spreadDistanceText.horizontalOverflow = HorizontalWrapMode.Overflow;
        spreadDistanceText.verticalOverflow = VerticalWrapMode.Overflow;
        
        // Add the Outline component
        Outline outline = spreadText.AddComponent<Outline>();
        outline.effectColor = Color.black;  // Set the outline color
        outline.effectDistance = new Vector2(1, -1);  // Set the distance for the outline effect
        
        RectTransform textRectTransform = spreadText.GetComponent<RectTransform>();
        textRectTransform.sizeDelta = new Vector2(100, 50);
        // The line and label start hidden until two markers exist.
        spreadText.SetActive(false);
        
        if (indicator != null) {
            indicator.SetActive(false);
        }
    }
    
    public void Active(bool b) {
        mask.SetActive(b);
    }
    
    public void clearBullet() {
        foreach (GameObject bul in bullets) {
            Destroy(bul);
        }
        bullets.Clear();
        
        if (spreadLine != null) {
            spreadLine.SetActive(false);
        }
        
        if (spreadText != null) {
            spreadText.SetActive(false);
        }
        
        if (indicator != null) {
            indicator.SetActive(false);
        }
    }
    public void addBullet(Vector3 pos, int count, bool line = true) {
        // Z is dropped so markers stay on the UI plane whatever depth the hit position carries.
        pos.z = 0;
        GameObject bullet = Instantiate(Define.targetBullet, bulletParents.transform);
        // The Define.targetBullet prefab needs a Count child with a Text, and UpdateBulletColors
        // needs a BulletEffect child with an Image.
        bullet.transform.Find("Count").GetComponent<Text>().text = count.ToString();
        bullet.transform.localPosition = pos;
        bullets.Add(bullet);
        
        UpdateBulletColors();
        ActiveIndicator();
        
        // With line false, the spread from an earlier call stays as it was.
        if (line) {
            UpdateSpreadGroup();
        }
        // Later UI siblings render on top, so moving the line and label to the end of the sibling
        // list draws them over the marker just instantiated.
        spreadLine.transform.SetAsLastSibling();
        spreadText.transform.SetAsLastSibling();
    }
    private void ActiveIndicator() {
        if (indicator != null) {
            // Switching the indicator off and on again makes its components get OnDisable and
            // OnEnable even when it was already active, so whatever starts on enable runs once per
            // shot.
            indicator.SetActive(false);
            indicator.SetActive(true);
        }
    }

    private void UpdateBulletColors() {
        int count = bullets.Count;

        // Every marker is recolored because each new shot demotes the others. With four markers,
        // index 3 gets the latest color, index 2 the previous color, and indexes 0 and 1 the other
        // color.
        for (int i = 0; i < count; i++) {
            Color color;
            if (i == count - 1) {
                color = bulletColorLatest;
            } else if (i == count - 2) {
                color = bulletColorPrevious;
            } else {
                color = bulletColorOther;
            }
            
            Image effect = bullets[i].transform.Find("BulletEffect").GetComponent<Image>();

            if (effect != null) {
                effect.color = color;
            }
        }
    }

    private void UpdateSpreadGroup() {
        if (bullets.Count < 2) {
            spreadLine.SetActive(false);
            spreadText.SetActive(false);
            return;
        }

        Vector3 maxStart = Vector3.zero, maxEnd = Vector3.zero;
        float maxDistance = 0f;

        // Checks every pair once in the x-y plane and keeps the farthest; the strict comparison
        // keeps the first pair on ties. For markers at (0,0), (30,40) and (10,0) the distances are
        // 50, 10 and about 41.2, so the line runs from (0,0) to (30,40) with length 50.
        for (int i = 0; i < bullets.Count; i++) {
            for (int j = i + 1; j < bullets.Count; j++) {
                Vector3 start = bullets[i].transform.localPosition;
                Vector3 end = bullets[j].transform.localPosition;
                float distance = Vector2.Distance(new Vector2(start.x, start.y), new Vector2(end.x, end.y));

                if (distance > maxDistance) {
                    maxDistance = distance;
                    maxStart = start;
                    maxEnd = end;
                }
            }
        }

        DrawLine(maxStart, maxEnd, maxDistance);
        DisplayDistance(maxStart, maxEnd, maxDistance);
    }

    private void DrawLine(Vector3 start, Vector3 end, float distance) {
        spreadLine.SetActive(true);
        Vector3 direction = end - start;
        // Angle of the line in degrees, from Atan2; a direction of (30,40) gives about 53.1
        // degrees.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        RectTransform lineRect = spreadLine.GetComponent<RectTransform>();
        lineRect.localPosition = new Vector3(start.x, start.y, 0);
        lineRect.sizeDelta = new Vector2(distance, lineThickness);
        lineRect.localRotation = Quaternion.Euler(0, 0, angle);
    }

    private void DisplayDistance(Vector3 start, Vector3 end, float distance) {
        spreadText.SetActive(true);
        
        Vector3 midpoint = (start + end) / 2;
        Vector3 direction = end - start;
        Vector3 perpendicular = new Vector3(-direction.y, direction.x, 0).normalized;
        Vector3 textPos = midpoint + perpendicular * 20;
        RectTransform textRect = spreadText.GetComponent<RectTransform>();
        textRect.localPosition = new Vector3(314f, 230f);

        // The label shows millimetres to one decimal and inches to two, at 0.0393701 inch per
        // millimetre. With unitToMM unchanged, a distance of 100 units reads 15.5 mm and 0.61
        // inch.
        float mmDistance = distance * unitToMM;
        spreadDistanceText.text = $"{mmDistance:F1} mm\n{(mmDistance * 0.0393701f):F2} inch";
    }

    public void SetSpreadColor(Color color) {
        // The stored color is used for later reads; the line and label already built are recolored
        // right away.
        spreadLineColor = color;
        if (spreadLineImage != null) {
            spreadLineImage.color = color;
        }
        if (spreadDistanceText != null) {
            spreadDistanceText.color = color;
        }
    }
    
    public void SetBulletColors(Color latest, Color previous, Color other) {
        bulletColorLatest = latest;
        bulletColorPrevious = previous;
        bulletColorOther = other;
        UpdateBulletColors();
    }
    
    public void SetUnitToMM(float value) {
        unitToMM = value;
        // Redraws the spread from the current markers, so the line and label appear whenever two
        // or more markers exist.
        UpdateSpreadGroup();
    }
    
    public void ShowEmote(int emoteId) {
        if (emoteDisplay == null) {
            Debug.LogWarning("[CloseupTarget] EmoteDisplay not set");
            return;
        }
        emoteDisplay.ShowEmote(emoteId);
    }
}
