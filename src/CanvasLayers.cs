/*
 * Holds the UI canvas's layer transforms, prefab lists and fonts behind a static Instance, and
 * maps screen pixels onto a fixed 1334-unit reference height. Awake registers the instance, sets
 * the main camera viewport and loads the panel list. Rect, ConvertSize and BlockInput read shared
 * static state, and the ratio is recomputed whenever the canvas dimensions change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using com.dalvalin.space;

public class CanvasLayers : MonoBehaviour
{

  public static CanvasLayers Instance;

  public Canvas canvas;
  public RectTransform canvasTransform;
  public RectTransform root;
  public RectTransform screens;
  public RectTransform overlay;
  public GameObject scrim;
  public RectTransform popups;
  public RectTransform effects;
  public RectTransform tutorial;

  public GameObject inputBlocker;

  public PrefabList screenList;
  public PrefabList overlayList;
  public PrefabList popupList;
  public PrefabList panelList;

  public Font covetRegular;
  public Font covetBold;

  public Text timeOffestTextbox;

  static public float referenceHeight = 1334f;
  /// <summary>
  /// Pixels-to-reference scale: a 667-pixel-tall screen gives 1334 / 667 = 2.
  /// </summary>
  static public float ratio = referenceHeight / Screen.height;

	static public float imageRatio = 13.0f / 15.0f;
  /// <summary>
  /// Evaluated once at class load from Rect's width and not recomputed afterwards; a 375-pixel-wide
  /// screen at ratio 2 gives width 750 and a crop of 100.
  /// </summary>
  static public float imageCrop = Rect.width * (2.0f / 15.0f);

  private bool overlayIsVisible = true;

  void Awake ()
  {
    // A second instance logs and returns without replacing Instance or running the setup below.
    if (Instance != null)
    {
      Debug.LogError ("DUPLICATE CANVAS ERROR");
      return;
    }

    Instance = this;

    UpdateCameraViewport ();

    //case MOBSP-1466
    TouchScreenKeyboard.hideInput = true;

    panelList.LoadListToDictionary();

  }

  void Start ()
  {
  }

  void OnEnable ()
  {
  }

  void OnDestroy ()
  {
    // Clears the static only when it still points here, so destroying a duplicate keeps the
    // registered instance.
    if (Instance == this)
      Instance = null;
  }

  public GameObject AddScreen (GameObject prefab, bool setActive = true)
  {
    GameObject scr = Util.AddChild (screens, prefab);
    scr.GetComponent<UIScreen> ().init ();
    return scr;
  }

  public static Rect Rect
  {
    get
    {
      // Reference-space rect centred on the origin: at 375x667 pixels and ratio 2 it spans x
      // -375..375 and y -667..667.
      return new Rect (-Screen.width * ratio / 2, -referenceHeight / 2, Screen.width * ratio, referenceHeight);
    }
  }

  System.Collections.Generic.IEnumerator<float> _DisplayTimingOffset()
  {
    // Waits for loading to pass 85 percent, then rebuilds the debug line each frame: offsets under
    // one day show seconds, longer ones show days, and a disabled item filter is appended.
    yield return MovementEffects.Timing.WaitUntilTrue(() => LoadingManager.Instance != null && LoadingManager.Instance.CalculateProgress() > 0.85f);
    yield return 0f; // allow screen transition to finish before overwriting the text

    if (timeOffestTextbox != null)
    {
      timeOffestTextbox.transform.SetAsLastSibling();

      while (timeOffestTextbox.gameObject != null)
      {
        string infoText = null;

        if (CSTime.TimeOffset != 0)
        {
          if (CSTime.TimeOffset < 86400L && CSTime.TimeOffset > -86400L)
          {
            infoText = "Time offset: " + CSTime.TimeOffset + " seconds";
          }
          else
          {
            infoText = "Time offset: " + CSTime.DaysOffset + " days";
          }
        }

        if (!Engine.FilterItems)
        {
          infoText += (infoText == null ? "Not filtering items" : ", not filtering");
        }

        if (string.IsNullOrEmpty(infoText))
        {
          timeOffestTextbox.gameObject.SetActive(false);
        }
        else
        {
          timeOffestTextbox.gameObject.SetActive(true);
          timeOffestTextbox.text = infoText;
        }

        yield return 0f;
      }
    }
  }

  public void UpdateCameraViewport ()
  {
    //restore magic camera code MOBSP-2004
    float screenRatio = Engine.game.GetMainCamera().aspect;

    float canvasHeight = GetComponent<CanvasScaler>().referenceResolution.y;
    float menuBarHeight = 90.0f;
    float menuRatio = menuBarHeight / canvasHeight;

    // Viewport height is the camera aspect, and a band of 90 / reference height is left at the
    // top: for reference height 1334 and aspect 0.5625, y = 1 - 0.5625 - 0.0675 = 0.37.
    Engine.game.GetMainCamera().rect = new Rect(0.0f, 1.0f - screenRatio - menuRatio, 1.0f, screenRatio);
  }

  public static Vector2 ConvertSize (Vector2 size)
  {
    return size = size * ratio;
  }
  
  public static void BlockInput(bool b)
  {
    if (Instance != null)
    {
      Instance.inputBlocker.SetActive(b);
    }
  }
  
  protected virtual void OnRectTransformDimensionsChange ()
  {
    ratio = referenceHeight / Screen.height;
  }

  public void ShowOverlay (bool b, float duration = 0.3f)
  {
    // The flag starts true, so a first ShowOverlay(true) does nothing; only a change of state
    // starts a fade.
    if (b != overlayIsVisible)
    {

      if (b == true)
      {
        overlayIsVisible = true;
        overlay.GetComponent<CanvasGroupFade> ().FadeIn (duration);
      }
      else
      {
        overlayIsVisible = false;
        overlay.GetComponent<CanvasGroupFade> ().FadeOut (duration);
      }
    }
  }
}
