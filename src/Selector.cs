/*
 * Moves a tab indicator under a row of text tabs and highlights the selected tab's text. Init
 * highlights the first tab and starts CalculatePos. That coroutine waits for the end of the frame,
 * records each tab's position (the parent RectTransform of each text), and snaps the indicator to
 * the first tab. MoveIndicator returns early until this is done, then either snaps the indicator
 * or slides it with SmoothMove, which raises OnIndicatorMoveDone at the end. Clear drops the
 * cached positions and marks the selector as not ready.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class Selector : MonoBehaviour {
    public List<Text> tabTexts = new List<Text>();
    public RectTransform indicator;
    public bool ignoreTextHighlight;
    public float movingTime;

    private List<RectTransform> tabs = new List<RectTransform>();
    /// <summary>
    /// Maps each tab to the x position the indicator should take under it, including the offset for
    /// right-aligned text.
    /// </summary>
    private Dictionary<RectTransform, Vector3> tabPosDict = new Dictionary<RectTransform, Vector3>();

    private Coroutine moveCoroutine;

    private Color notSelectedColor = new Color(173f / 255f, 173f / 255f, 173f / 255f);
    private Color selectedColor = Color.black;

    /// <summary>
    /// Raised only at the end of SmoothMove. Snapping with a speed of zero or less does not raise
    /// it.
    /// </summary>
    public event System.Action OnIndicatorMoveDone;
    private void RaiseOnIndicatorMoveDone()
    {
        if (OnIndicatorMoveDone != null) {
            OnIndicatorMoveDone();
        }
    }

    private void Start() {
        Init();
    }

    public void Init() {
        // Overwrites any movingTime set in the inspector with 0.25 each time Init runs.
        movingTime = 0.25f;

        if(!ignoreTextHighlight) {
            HighlightText(0);
        }

        // StartCoroutine cannot run on an inactive object, so on an inactive object the positions
        // are not computed and MoveIndicator keeps returning early.
        if (gameObject != null && gameObject.activeInHierarchy) {
            StartCoroutine(CalculatePos());
        }
    }

    private bool doneInitializing = false;

    private IEnumerator CalculatePos() {
        doneInitializing = false;
        // Waits for the end of the frame so layout has placed the tabs before their localPosition
        // is read.
        yield return new WaitForEndOfFrame();

        tabPosDict.Clear();
        foreach (Text text in tabTexts) {
            RectTransform tab = text.transform.parent.gameObject.GetComponent<RectTransform>();
            tabs.Add(tab);

            Vector3 tabPos = tab.localPosition;
            // Right-aligned tab text moves the indicator target 30 units to the right.
            if (text.alignment == TextAnchor.MiddleRight) {
                tabPos.x += 30;
            }

            tabPosDict.Add(tab, tabPos);
        }

        if (tabs.Count > 0) {
            Vector2 newPos = new Vector2(tabPosDict[tabs[0]].x, indicator.anchoredPosition.y);
            indicator.anchoredPosition = newPos;
        }

        doneInitializing = true;
    }

    public void Clear() {
        tabs.Clear();
        tabPosDict.Clear();

        doneInitializing = false;
    }

    public void MoveIndicator(int tabIndex, float speed = 700, bool moveOnSnap = false) {
        // Calls made before CalculatePos has finished, or after Clear, are ignored.
        if(!doneInitializing) {
            return;
        }

        if (tabIndex < 0 || tabIndex >= tabs.Count) {
            return;
        }

        if (moveCoroutine != null) {
            StopCoroutine(moveCoroutine);
        }

        Vector2 destPos = new Vector2(tabPosDict[tabs[tabIndex]].x, indicator.anchoredPosition.y);
        float newSpeed = speed;

        // Snap mode swaps the speed for one that covers the distance in movingTime. For example,
        // 200 units at 0.25 s gives 800 units per second.
        if(moveOnSnap) {
            float distance = Mathf.Abs(indicator.anchoredPosition.x - destPos.x);
            newSpeed = distance / movingTime;
        }

        // This tests the speed passed in, not the snap speed, so a zero or negative argument
        // always jumps straight to the tab.
        if (speed > 0) {
            moveCoroutine = StartCoroutine(SmoothMove(destPos, tabIndex, newSpeed));
        } else {
            indicator.anchoredPosition = destPos;
        }

        if (!ignoreTextHighlight) {
            HighlightText(tabIndex);
        }
    }

    private IEnumerator SmoothMove(Vector2 dest, int tabIndex, float speed = 700) {
        float timer = 0f;
        // The loop ends when the whole-number x values match. It also stops after movingTime plus
        // one second (1.25 s by default), and the target is then set exactly.
        while ((int)indicator.anchoredPosition.x != (int)dest.x) {
            indicator.anchoredPosition = Vector2.MoveTowards(indicator.anchoredPosition, dest, speed*Time.deltaTime);

            //to workaround the issue that anchoredPosition never reach target
            timer += Time.deltaTime;
            if(timer >= movingTime + 1) {
                break;
            }

            yield return null;
        }

        //final correction
        indicator.anchoredPosition = dest;

        RaiseOnIndicatorMoveDone();
    }

    private void HighlightText(int tabIndex) {
        for (int i = 0; i < tabTexts.Count; ++i) {
            tabTexts[i].color = notSelectedColor;
            tabTexts[i].fontStyle = FontStyle.Normal;
        }

        // All tabs are reset to the unselected style first, so an index out of range leaves no tab
        // highlighted.
        if (tabIndex < 0 || tabIndex >= tabTexts.Count) {
            return;
        }

        tabTexts[tabIndex].color = selectedColor;
        tabTexts[tabIndex].fontStyle = FontStyle.Bold;
    }
}
