// The game's scene, as the start program and the tests create it: the objects the scene holds that
// the code finds by name or reaches through their Instance. The Engine object carries EngineConfig
// (its watermark is art: a blank placeholder) and Engine, whose Awake boots the game; beside it the
// Light Probe Group (LoadLightProbes), NanigansAPI (the native bridge) and KochavaManager.
using com.dalvalin.space;
using UnityEngine;

public static class GameScene
{
    /// <summary>Creates the scene's objects and returns the Engine object.</summary>
    public static GameObject Create()
    {
        var engineObject = new GameObject("Engine");
        engineObject.SetActive(false);
        var config = engineObject.AddComponent<EngineConfig>();
        config.assetMode = AssetMode.ProductionMode;
        config.filterItems = true;
        config.watermarkImage = new Texture2D(2, 2);
        engineObject.AddComponent<Engine>();
        engineObject.SetActive(true);

        new GameObject("Light Probe Group").AddComponent<LoadLightProbes>();
        new GameObject("NanigansAPI").AddComponent<NanigansAPI>();
        new GameObject("KochavaManager").AddComponent<KochavaManager>();
        return engineObject;
    }
}
