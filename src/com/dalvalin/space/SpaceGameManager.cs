/*
 * Extends GameManager with rendering helpers: lazily found cameras, bloom and light probe lookups,
 * an optional profiler, and a queued environment lighting update applied during Update.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace com.dalvalin.space {
public class SpaceGameManager : GameManager {

  public RenderDebugger mRenderDebugger;
  public SpaceProfiler mSpaceProfiler = new SpaceProfiler();
  public static bool profilerIsActive;
  LoadLightProbes mLightProbes;


  public bool mMayaLightTweakingMode;

  Camera mMainCamera;
  Camera mBlindCamera;
  Bloom mBloom;
  ImageEffectExporter mImageEffectsExporter;

  bool mEnvironmentUpdateQueued;

  public override void Update() {
    base.Update();
    if (profilerIsActive) mSpaceProfiler.Update();

    // Any number of QueueEnvironmentUpdate calls between frames result in one
    // DynamicGI.UpdateEnvironment call.
    if (mEnvironmentUpdateQueued) {
      mEnvironmentUpdateQueued = false;
      DynamicGI.UpdateEnvironment();
    }
  }

  public override void FixedUpdate() {
    base.FixedUpdate();
  }

  public override void Init() {
    base.Init();
    mRenderDebugger = new RenderDebugger();
    mRenderDebugger.init();

    // Init needs a camera tagged MainCamera in the scene; it turns on the exporter and then
    // disables that camera.
    mImageEffectsExporter = GetMainCamera().gameObject.GetComponent<ImageEffectExporter>();
    mImageEffectsExporter.enabled = true;
    mMainCamera.enabled = false;
    mBloom = GetMainCamera().GetComponent<Bloom>();
  }

  public override void Deinit() {
    base.Deinit();
  }

  public void SetMainCamera(Camera mainCam) {
    mMainCamera = mainCam;

    // The blind camera is the first camera under the main camera that is not tagged MainCamera; if
    // there is none, it stays null.
    foreach (Camera cam in mainCam.GetComponentsInChildren<Camera>()) {
      if (cam.tag != "MainCamera") {
        mBlindCamera = cam;
        break;
      }
    }
  }

  public Camera GetMainCamera() {
    if (mMainCamera == null) {
      mMainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
    }
    return mMainCamera;
  }

  public Camera GetBlindCamera() {
    // Runs the child search on the main camera when needed, so this can still return null.
    if (mBlindCamera == null) {
      SetMainCamera(GetMainCamera());
    }

    return mBlindCamera;
  }

  public void QueueEnvironmentUpdate() {
    mEnvironmentUpdateQueued = true;
  }
  public LoadLightProbes GetLightProbes() {
    // The lookup is repeated on each call until a Light Probe Group object is found.
    if (mLightProbes == null) {

      var lightProbeGroup = GameObject.Find("Light Probe Group");

      if (lightProbeGroup != null) {
        mLightProbes = lightProbeGroup.GetComponent<LoadLightProbes>();
      }
    }
    return mLightProbes;
  }

  public ImageEffectExporter GetImageEffectExporter() {
    return mImageEffectsExporter;
  }

  public Bloom GetBloomComponent() {
    if (mBloom == null) {
      mBloom = GetMainCamera().GetComponent<Bloom>();
    }

    return mBloom;
  }

  public bool IsScreenCaptureOn() {
    return mImageEffectsExporter.mUseScreenCapture;
  }
}
}
