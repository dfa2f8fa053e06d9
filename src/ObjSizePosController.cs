/*
 * Moves one serialized object between preset local positions and resizes its RectTransform between
 * preset sizes, each picked by array index and either applied at once or animated per frame by a
 * coroutine. Position and size keep separate running coroutines, so both can animate together,
 * while a new request of one kind stops the earlier one of that kind.
 */
using System.Collections;
using UnityEngine;

public class ObjSizePosController : MonoBehaviour {
  [SerializeField]
  GameObject obj;
  public Vector3[] objPos;
  public Vector3[] objSize;
  // The running move and size change; a new call stops the one before it.
  Coroutine moving, sizing;
  public void SetPos (int index, bool immediate = false) {
    // An index past the last preset is ignored, as is any call while obj is inactive in the
    // hierarchy.
    if (objPos.Length-1 < index)
      return;

    if (!obj.activeInHierarchy)
      return;

    var target = objPos [index];

    if (moving != null)
      StopCoroutine (moving);
    if (!immediate) {
      moving = StartCoroutine (Move (obj, target));

    } else
      obj.transform.localPosition = target;
  }

  public void SetSize (int index, bool immediate = false) {
    if (objSize.Length-1 < index)
      return;
    if (!obj.activeInHierarchy)
      return;
    var tf = obj.GetComponent<RectTransform>();
    var target = objSize [index];

    if (sizing != null)
      StopCoroutine (sizing);
    if (!immediate) {
      sizing = StartCoroutine (SizeChange (tf, target));

    } else
      tf.sizeDelta = target;
  }
  
  IEnumerator Move (GameObject obj, Vector3 pos) {
    while (true) {
      // At 880 units per second a 440-unit trip takes about 0.5 s, ending with a snap once within
      // 0.1.
      obj.transform.localPosition = Vector3.MoveTowards (obj.transform.localPosition, pos, 880 * Time.deltaTime);
      if (Vector3.Distance (obj.transform.localPosition, pos) <= 0.1f) {
        obj.transform.localPosition = pos; //And in final position.
        break;
      }
      yield return null;
    }
  }
  /// <summary>
  /// Animates sizeDelta at the same speed as Move.
  /// </summary>
  IEnumerator SizeChange (RectTransform obj, Vector3 size) {
    while (true) {
      obj.sizeDelta = Vector3.MoveTowards (obj.sizeDelta, size, 880 * Time.deltaTime);
      if (Vector3.Distance (obj.sizeDelta, size) <= 0.1f) {
        obj.sizeDelta = size; 
        break;
      }
      yield return null;
    }
  }
}
