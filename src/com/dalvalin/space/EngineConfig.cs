using UnityEngine;

namespace com.dalvalin.space {
    /// <summary>
    /// Asset mode. Used to set which assets we grab from FullReader.
    /// For native, use AssetBundle.
    /// For editor mode, use AssetDatabase.
    /// For debug: can choose Asset bundle or asset database
    /// For canFly: use a reference to the prefab in the scene.
    /// </summary>
    public enum AssetMode {
        /// <summary>
        /// Editor Mode runs using emulated API calls in Unity Editor with test json reponse data
        /// </summary>
        EditorMode,
        /// <summary>
        /// Debug mode actually runs the game loading data& gamedata from File.ReadAllBytes
        /// which works for Unity Editor for both local api and production like the publish build.
        /// Warning: this options does hit hierarchy manager's convention manager, 
        /// so it will fetch from appropriate environment depending on the platform's api configuration
        /// </summary>
        DebugMode,
        /// <summary>
        /// Production mode does NOT allow editor mode. Call API manager but will get an error
        /// expecting it to be fetching from the locally stored data file
        /// </summary>
        ProductionMode,
        /// <summary>
        /// All body parts are used directly from scene objects in a mimic of selecting 
        /// and dragging a body part into the scene, but it is done 'automatically' without
        /// actually dragging it into the scene
        /// </summary>
        CanFlyMode,
        Local

    }

    /// <summary>
    /// Must be on the same GameObject as Engine, which reads it with GetComponent in Bootstrap.
    /// assetMode backs Engine.AssetMode. filterItems is the starting value for Engine.FilterItems,
    /// whose setter also saves it to PlayerPrefs.
    /// </summary>
    public class EngineConfig : MonoBehaviour {

        public AssetMode assetMode;
        public Texture2D watermarkImage;
		public bool filterItems;
    }
}
