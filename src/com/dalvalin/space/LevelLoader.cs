/*
 * Loads a level asset into the running scene and writes the scene back out as serialized level
 * text. LoadLevel takes one of two paths. The Maya path deserializes TemporaryLevelData and builds
 * lights from Maya coordinates. The plain path deserializes LevelData and restores Unity lights
 * and render, bloom and lens settings. Both paths share LoadBaseLevel, which builds the spawners,
 * camera, invisible shadow meshes, light probes, background and skybox. SerializeLevelToString
 * reads the live scene back into mLevelData, so saving a Maya level needs a Maya load first. On
 * both load and save, positions are mirrored by negating x and y rotations by negating y.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityStandardAssets.ImageEffects;
using System;

namespace com.dalvalin.space {
    public class LevelLoader {
		/// <summary>
		/// With a value of 1, every multiplication by this on load and the division on light range
		/// when saving leave values unchanged.
		/// </summary>
		private const float mScale = 1f;
        /// <summary>
        /// A fresh instance is made on each LoadInvisibles call, and every invisible mesh of that
        /// load shares it, so a property set on it reaches all of them.
        /// </summary>
        public Material mTransparent;
        /// <summary>
        /// Replaced by a plain load. Filled in place by SerializeLevelToString, which creates it
        /// when a Maya level is saved first.
        /// </summary>
        public LevelData mLevelData;
        /// <summary>
        /// Set only by LoadMayaLevel. Saving a Maya level fails with an empty string until it is
        /// set.
        /// </summary>
        private TemporaryLevelData mTempLevelData;
        public bool mLevelLoaded = false;
        /// <summary>
        /// Every created spawner with an ObjectSpawnerBehavior is appended here on each load. This
        /// class does not clear it.
        /// </summary>
        public List<ObjectSpawnerBehavior> mSpawners = new List<ObjectSpawnerBehavior>();

        /// <summary>
        /// Only lights created on the plain load path are recorded here. Lights built from Maya
        /// data are added to the world but not to this list.
        /// </summary>
        public List<GameObject> mLights = new List<GameObject>();

        public LevelLoader ()
        { 


        }

        /// <summary>
        /// Returns an empty string when the required data is absent: mTempLevelData for a Maya
        /// level, mLevelData otherwise. Scene lights, spawner state, render settings and shadow
        /// values are copied into mLevelData before it is serialized.
        /// </summary>
        public string SerializeLevelToString (bool isMayaLevel)
        {
            if (isMayaLevel && mTempLevelData == null) {
                Engine.log.Log ("You have to load the temporary level first", LogLevel.ERROR, LogModule.PIPELINE);
                return string.Empty;
            }

	        if (mLevelData == null) {
                if (!isMayaLevel)
                {
                    Engine.log.Log("You have to load the level first", LogLevel.ERROR, LogModule.PIPELINE);
                    return string.Empty;
                }
                // A Maya level saved before any plain load starts from an empty LevelData, which
                // the rest of this method fills.
                mLevelData = new LevelData();
	        }
            if (isMayaLevel) {
				// These are reference assignments, so mLevelData and mTempLevelData then share the
				// same spawner and invisible lists, and the spawner updates below touch both.
				mLevelData.camera = mTempLevelData.camera;
				mLevelData.spawners = mTempLevelData.spawners;
				mLevelData.invisibles = mTempLevelData.invisibles;	            
            }

            // The light list is rebuilt from the scene on every call, so serializing twice does
            // not duplicate entries.
            if (mLevelData.unityLights == null) {
                mLevelData.unityLights = new List<UnityLight>();
            } else {
                mLevelData.unityLights.Clear();
            }
            // Add all the lights from the scene
            List<UnityEngine.Light> worldLights = Engine.world.SceneData.lights;
            // Every light the world scene data lists is saved, including ones that were not
            // created by this loader.
            foreach (UnityEngine.Light light in worldLights) {
                mLevelData.unityLights.Add(ConvertToSerializableLight(light.gameObject));
            }

            if (mLevelData.lightInfo == null)
            {
                mLevelData.lightInfo = new UnitySceneLightingInfo();
            }

            // Convert the spawners
            foreach (MayaSpawner sp in mLevelData.spawners) {
                // A snapshot of the live scene object with the same name is built and handed to
                // the existing list entry through Initialize. The entry stays in the list, so the
                // serialized spawners reflect where the spawners now are.
                MayaSpawner newSp = ConvertToSerializableSpawner(sp);
                sp.Initialize(newSp);
            }

            // Current render settings are read live, not taken from the loaded file, so changes
            // made at runtime are what get saved.
            mLevelData.lightInfo.ambientIntensity = RenderSettings.ambientIntensity;
            mLevelData.lightInfo.reflectionBounces = RenderSettings.reflectionBounces;
            mLevelData.lightInfo.reflectionIntensity = RenderSettings.reflectionIntensity;
            mLevelData.lightInfo.shCoefficientScale = Engine.game.GetLightProbes().mCoefficientScale;


            // The bloom flag comes from the exporter, which LoadLightSettings sets from the level
            // alone. The device-dependent bloom.enabled is therefore not baked into the file.
            mLevelData.lightInfo.useBloom = Engine.game.GetImageEffectExporter().mUseBloom;
            mLevelData.lightInfo.bloomIntensity = Engine.game.GetBloomComponent().bloomIntensity;
            mLevelData.lightInfo.lenseTilt = Engine.game.GetImageEffectExporter().lenseTilt;

            // For a Maya level both choices point at the same list after the assignment above.
            List<MayaInvisibleObject> invisibles = isMayaLevel ? mTempLevelData.invisibles : mLevelData.invisibles;
            // Find shadow color data from the shadow material -- get first invisible is enough
            if (invisibles.Count > 0)
            {
                // The object is looked up by the saved name. LoadInvisibles gives every invisible
                // mesh the same shared material, so the first one is enough.
                GameObject g = GameObject.Find(invisibles[0].name);
                Material m = g.GetComponent<MeshRenderer>().sharedMaterial;
                if (m != null)
                {
                    mLevelData.lightInfo.mainShadowIntensity = m.GetFloat("_ShadowIntensity");
                    mLevelData.lightInfo.addShadowIntensities = m.GetFloat("_AddShadowIntensity");
                }
            }

            // then saving
            return Util.Serialize<LevelData>(mLevelData, true);
        }

        /// <summary>
        /// Returns false when the level text cannot be deserialized. The scene is only changed
        /// after deserialization succeeds.
        /// </summary>
        public bool LoadLevel (LevelObject levelObject, bool loadMayaLevel = false) {
			string levelText = levelObject.levelData.text;

			if (loadMayaLevel) {
				return LoadMayaLevel (levelText, levelObject);
			}
			return LoadLevel(levelText, levelObject);
        }
        /// <summary>
        /// The order here is: base level, then Maya lights, then a fixed reflection intensity. Maya
        /// data carries no lighting info, so LoadLightSettings is not used on this path.
        /// </summary>
        private bool LoadMayaLevel(string levelText, LevelObject levelObject)
        {
            mTempLevelData = Util.Deserialize<TemporaryLevelData>(levelText);
            if (mTempLevelData == null)
            {
                Debug.LogError ("Enter level failed! Check maya level json data");
                return false;
            }
            LoadBaseLevel (mTempLevelData, levelObject);

            LoadMayaLights(mTempLevelData.lights);

            // This fixed value overrides whatever reflection intensity was set before. Maya levels
            // have no stored value to restore.
            RenderSettings.reflectionIntensity = 0.95f;
            return true;
        }

        /// <summary>
        /// Unlike the Maya path, lights are recorded in mLights and the stored render, bloom and
        /// lens settings are applied.
        /// </summary>
        private bool LoadLevel(string levelText, LevelObject levelObject)
        {
            // mLevelData is replaced before LoadBaseLevel runs. That way LoadInvisibles and the SH
            // scale read the new lighting info rather than the previous level's.
            mLevelData = Util.Deserialize<LevelData>(levelText);
            if (mLevelData == null)
            {
                Debug.LogError("Enter level failed! Check level json data");
                return false;
            }

            LoadBaseLevel(mLevelData, levelObject);

            LoadInGameLights(mLevelData.unityLights);

            LoadLightSettings(mLevelData.lightInfo);

            return true;
            
        }
        private void LoadBaseLevel(BaseLevel level, LevelObject levelObject)
        {
			// Spawners are created before the camera and scenery, and each step reads only its own
			// part of the data or the asset.
			LoadSpawners (level.spawners);
			LoadCamera (level.camera);

			LoadInvisibles (levelObject.geometry, levelObject.background);
			// Uses the scale of whatever LevelData is held at this point, or 0.2 when none is or
			// it has no lighting info. A Maya load does not replace mLevelData.
			LoadSHData (levelObject.shData.text, (mLevelData == null || mLevelData.lightInfo == null) ? 0.2f : mLevelData.lightInfo.shCoefficientScale);
            
			SetBackground (levelObject.background);
			SetCubemap (levelObject.cubemap, levelObject.reflectionMap);
        }

		/// <summary>
		/// Does nothing when the game has no light probe component.
		/// </summary>
		private void LoadSHData(string shText, float shCoefficientScale)
		{
			LoadLightProbes lightProbe = Engine.game.GetLightProbes();

			if (lightProbe != null)
			{
				lightProbe.SetLevelSHData(shText, shCoefficientScale);
			}
		}

        /// <summary>
        /// OnPreCull is called directly so the exporter's per-frame update runs now with the new
        /// texture, instead of waiting for the next cull.
        /// </summary>
        private void SetBackground (Texture tex)
        {
            Engine.game.GetImageEffectExporter().background = tex;
            Engine.game.GetImageEffectExporter().OnPreCull ();
        }

		private void SetCubemap(Cubemap cubemap, Cubemap reflectionMap)
		{
		
            Material mat = RenderSettings.skybox;
            // If we are modifying the prefab skybox, make a new instance
			if (RenderSettings.skybox.name == "skyBox") {
                mat = UnityEngine.Object.Instantiate(RenderSettings.skybox);
                mat.name = "newSkyBox";
			}

            mat.SetTexture("_Tex", cubemap);
            RenderSettings.skybox = mat;

            // Custom mode is needed for customReflection to be used instead of the skybox-derived
            // reflection.
            RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Custom;
            RenderSettings.customReflection = reflectionMap;

            // The environment refresh is queued, not run here, so the new skybox and reflection
            // take effect when the game processes the queue.
            Engine.game.QueueEnvironmentUpdate();
		}

		/// <summary>
		/// Each non-null mesh prefab is instantiated at the origin and given the shared transparent
		/// shadow material with the level's background texture.
		/// </summary>
		private void LoadInvisibles(GameObject[] meshes, Texture background)
		{
			// A missing background is only logged. Loading continues and a null texture is
			// assigned to the material.
			if (background == null) {
				Debug.LogError ("background was null!!");
			}

			/* load transparent material*/
			Material transparent = Resources.Load("World/Materials/Shadow/Transparent") as Material;
			// A copy is used so that setting shadow values and the background does not modify the
			// loaded resource itself.
			mTransparent = UnityEngine.Object.Instantiate(transparent);

			/*load invisible meshes*/
			foreach (GameObject mesh in meshes)
			{
				if (mesh == null)
					continue;

				// All offsets are zero, so pos is (0, 0, 0) and rot is the identity. The mirroring
				// formula has no effect here.
				float x = 0;
				float y = 0;
				float z = 0;
				float xr = 0;
				float yr = 0;
				float zr = 0;

				Vector3 pos = new Vector3(-x * mScale, y * mScale, z * mScale);
				Quaternion rot = Quaternion.Euler(xr, -yr, zr);

                GameObject mayaMesh = Util.Instantiate(mesh, pos, rot, Vector3.one);
                // This scale of 0.01 replaces the Vector3.one passed to Instantiate.
                mayaMesh.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

				// Only the first child's renderer is given the transparent material. Other
				// children keep their own materials.
				GameObject meshObj = mayaMesh.transform.GetChild(0).gameObject;
				MeshRenderer meshRenderer = meshObj.GetComponent<MeshRenderer>();

				if (meshRenderer != null) {

					meshRenderer.sharedMaterial = mTransparent;
					// Only non-negative intensities are applied, and only when LevelData with
					// lighting info is held. Otherwise the material keeps its defaults.
					if (mLevelData != null && mLevelData.lightInfo != null && mLevelData.lightInfo.mainShadowIntensity >= 0f && mLevelData.lightInfo.addShadowIntensities >= 0f)
					{
						mTransparent.SetFloat ("_ShadowIntensity", mLevelData.lightInfo.mainShadowIntensity);
						mTransparent.SetFloat ("_AddShadowIntensity", mLevelData.lightInfo.addShadowIntensities);
					}
				   
					// Every iteration sets the same texture on the same shared material.
					mTransparent.SetTexture ("_BackgroundGrab", background);
					// Invisible meshes cast no shadows of their own.
					meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}
				Engine.world.addGameObject (mayaMesh);
			}       
		}

        /// <summary>
        /// Works in two passes. The first creates every spawner and records its alignTo and stackTo
        /// names. The second links spawners by name once all exist, so a spawner may refer to one
        /// listed after it.
        /// </summary>
        private void LoadSpawners(List<MayaSpawner> spawners)
        {
			// Each dictionary maps a child spawner name to a target name. Dictionary.Add throws on
			// a duplicate key, so spawner names must be unique.
			Dictionary<string, string> alignList = new Dictionary<string, string>();
			Dictionary<string, string> stackList = new Dictionary<string, string>();
			Dictionary<string, GameObject> spawnerCache = new Dictionary<string, GameObject>();

			foreach (MayaSpawner spawner in spawners)
			{
				string name = spawner.name;
				string type = spawner.type;
			
				// float.Parse throws on text that is not a number. The load then stops with the
				// earlier spawners already in the scene.
				float x = float.Parse(spawner.xPos) * mScale;
				float y = float.Parse(spawner.yPos) * mScale;
				float z = float.Parse(spawner.zPos) * mScale;
				float xr = float.Parse(spawner.xRot);
				float yr = float.Parse(spawner.yRot);
				float zr = float.Parse(spawner.zRot);
				float xs = float.Parse(spawner.xSize) * mScale;
				float ys = float.Parse(spawner.ySize) * mScale;
				float zs = float.Parse(spawner.zSize) * mScale;

				string other = spawner.alignTo;
				string stackTo = spawner.stackTo;

				float pivotX = float.Parse(spawner.xLocalPivot) * mScale;
				float pivotY = float.Parse(spawner.yLocalPivot) * mScale;
				float pivotZ = float.Parse(spawner.zLocalPivot) * mScale;

                float selfPivotX = float.Parse(spawner.xSelfAlignPivot) * mScale;
                float selfPivotY = float.Parse(spawner.ySelfAlignPivot) * mScale;
                float selfPivotZ = float.Parse(spawner.zSelfAlignPivot) * mScale;

                float otherPivotX = float.Parse(spawner.xExtAlignPivot) * mScale;
                float otherPivotY = float.Parse(spawner.yExtAlignPivot) * mScale;
                float otherPivotZ = float.Parse(spawner.zExtAlignPivot) * mScale;

                float paddingX = float.Parse(spawner.xPadding) * mScale;
                float paddingY = float.Parse(spawner.yPadding) * mScale;
                float paddingZ = float.Parse(spawner.zPadding) * mScale;

				float btnX = float.Parse(spawner.xIconPos) * mScale;
				float btnY = float.Parse(spawner.yIconPos) * mScale;
				float btnZ = float.Parse(spawner.zIconPos) * mScale;

				// The file gives the bottom of the spawner, while the prefab is placed by its
				// center. For example, y = 0.2 and ys = 1 gives finalY = 0.7. Saving subtracts
				// half the bounding height to undo this.
				float finalY = y + ys / 2;

				// A rug placed below the floor is raised so its bottom sits at 0. For example, y =
				// -0.05 and ys = 0.02 gives finalY = 0.01. All its axes are also left
				// unconstrained.
				if (type == "floor_decor.rug") {
					finalY = y < 0.0f ? ys / 2 : finalY;
					spawner.xConstraint = spawner.yConstraint = spawner.zConstraint = false;
				}

				// x position and y rotation are negated to mirror the Maya coordinates. The size
				// is passed as the spawner's scale.
				var spawnerInScene = Engine.world.createPrefab ("CubeSpawner", new Vector3 (-x, finalY, z), Quaternion.Euler (xr, -yr, zr), true, new Vector3 (xs, ys, zs), "World/Prefabs/Environment/");
				spawnerInScene.name = name;

				ObjectSpawnerBehavior objBeh = spawnerInScene.GetComponent<ObjectSpawnerBehavior>();

				SpawnerAlignment align = spawnerInScene.GetComponent<SpawnerAlignment>();

				// The string "None" marks that there is no link. Any other value is recorded for
				// the second pass.
				if (stackTo != "None")
				{
					stackList.Add(name, stackTo);
				}
				if (other != "None")
				{
					alignList.Add(name, other);
					align.mAlignToOther = true;
				}

				spawnerCache.Add(name, spawnerInScene);

				if (align != null)
				{
					// Pivots and padding are mirrored on x like positions.
					// ConvertToSerializableSpawner negates them back when saving.
					align.mPivot = new Vector3(-pivotX, pivotY, pivotZ);
					align.mOtherPivot = new Vector3(-otherPivotX, otherPivotY, otherPivotZ);
                    align.mSelfPivot = new Vector3(-selfPivotX, selfPivotY, selfPivotZ);
					align.mPadding = new Vector3(-paddingX, paddingY, paddingZ);
				}
                
				objBeh.SetButtonAttachPosition(new Vector3(-btnX, btnY, btnZ));

                // A constrained axis gets 1 and a free axis gets infinity. When saving, an axis is
                // reported as constrained only if its value equals exactly 1.
                objBeh.SizeConstraint = new Vector3(spawner.xConstraint ? 1 : float.PositiveInfinity,
                                                    spawner.yConstraint ? 1 : float.PositiveInfinity,
                                                    spawner.zConstraint ? 1 : float.PositiveInfinity);

                // Both "None" and null mean no furniture is preloaded.
                if (spawner.autoLoad != "None" && spawner.autoLoad != null)
                {
                    PreloadFurniture(objBeh, spawner.autoLoad);
                }

                if (spawner.groupName != "None" && spawner.groupName != null)
                {
                    objBeh.GroupName = spawner.groupName;
                }

                objBeh.castShadows = spawner.castShadows;
				Engine.world.addGameObject (spawnerInScene);

                // The category is matched by icon name plus a type prefix, then by icon name plus
                // a type substring as a fallback. For example, type "floor_decor.rug" matches
                // category "floor_decor" in the first search.
                ItemCategory cat = ItemManager.GetAllValidSearchTerms(MaskData.Categories).FirstOrDefault<FilterValue>(term => spawner.categoryIcon == (term as ItemCategory).iconName && type.StartsWith((term as ItemCategory).category)) as ItemCategory;
                if (cat == null)
                {
                    cat = ItemManager.GetAllValidSearchTerms(MaskData.Categories).FirstOrDefault<FilterValue>(term => spawner.categoryIcon == (term as ItemCategory).iconName && type.Contains((term as ItemCategory).category)) as ItemCategory;
                }
                if (objBeh != null)
                {
                    objBeh.category = ItemManager.GetCategoryMask(type);
                    objBeh.IsRequired = ItemManager.IsCategoryRequired(objBeh.category);
                    objBeh.categoriesString = type;
                    objBeh.iconName = spawner.categoryIcon;
                    // With no match, the name stored in the file is kept.
                    objBeh.categoryName = (cat == null) ? spawner.categoryName : cat.name;
                    objBeh.CheckRugSpawnerSize(xs, ys, zs);
                    mSpawners.Add(objBeh);
                }

			}
			// An aligned child joins its target's children and gets the target as mOtherObj.
			// Unknown targets are warned about and skipped.
			foreach (string child in alignList.Keys)
			{
				if (!spawnerCache.ContainsKey(alignList[child]))
				{
					Engine.log.Log("Spawners don't contain : " + alignList[child] + ", check Maya file!", LogLevel.WARN, LogModule.PIPELINE);
					continue;
				}

				ObjectSpawnerBehavior parentObj = spawnerCache[alignList[child]].GetComponent<ObjectSpawnerBehavior>();
				parentObj.children.Add(spawnerCache[child].GetComponent<ObjectSpawnerBehavior>());
				spawnerCache[child].GetComponent<SpawnerAlignment>().mOtherObj = spawnerCache[alignList[child]];
			}

            // Stacking links both ways. If several spawners stack on one base, its stackSpawner
            // ends up as the last child iterated.
            foreach (string child in stackList.Keys)
            {
                if (!spawnerCache.ContainsKey(stackList[child]))
                {
					Engine.log.Log("Spawners don't contain : " + stackList[child] + ", check Maya file!", LogLevel.WARN, LogModule.PIPELINE);
					continue;
                }
                ObjectSpawnerBehavior parentObj = spawnerCache[stackList[child]].GetComponent<ObjectSpawnerBehavior>();
                parentObj.children.Add(spawnerCache[child].GetComponent<ObjectSpawnerBehavior>());
                spawnerCache[child].GetComponent<ObjectSpawnerBehavior>().baseSpawner = spawnerCache[stackList[child]].GetComponent<ObjectSpawnerBehavior>();
                spawnerCache[stackList[child]].GetComponent<ObjectSpawnerBehavior>().stackSpawner = spawnerCache[child].GetComponent<ObjectSpawnerBehavior>();
            }

			spawnerCache.Clear();
			alignList.Clear();
            stackList.Clear();
        }

        /// <summary>
        /// The first available item whose file name matches is queued. With no match an error is
        /// logged and nothing is queued.
        /// </summary>
        private void PreloadFurniture(ObjectSpawnerBehavior behavior, string furnitureName)
        {
            var result = ItemManager.availableItems.FindAll(delegate (FurnitureData furniture) {
                return furniture.fileName == furnitureName;
            });
            if (result.Count == 0)
            {
                Debug.LogError("Furniture : " + furnitureName + " not found in furniture list!");
                return;
            }

            behavior.queueObjectSpawn(result[0]);
            behavior.AutoLoaded = true;
        }

        /// <summary>
        /// Places the main camera from Maya values and sets its field of view, copying the view
        /// settings to the blind camera when one exists.
        /// </summary>
        private void LoadCamera(MayaCamera camera)
        {
            // x is negated to mirror the position, matching how spawners are placed.
            float x = -1f * float.Parse(camera.xPos) * mScale;
            float y = float.Parse(camera.yPos) * mScale;
            float z = float.Parse(camera.zPos) * mScale;
            float xr = float.Parse(camera.xRot);
            float yr = float.Parse(camera.yRot);
            float zr = float.Parse(camera.zRot);
            float fov = float.Parse(camera.fov);
            Camera cam = Engine.game.GetMainCamera();

            // y and z rotations are negated here; x is used as is.
            Vector3 camRot = new Vector3(xr, -yr, -zr);
            // Will have to flip z and x, because Maya is left-handed and its z-axis is flipped, and we have to mirror the position of camera on x-axis
            Quaternion xQ = Quaternion.AngleAxis(camRot.x, Vector3.right);
            Quaternion yQ = Quaternion.AngleAxis(camRot.y, Vector3.up);
            Quaternion zQ = Quaternion.AngleAxis(camRot.z, Vector3.forward);

            cam.transform.position = new Vector3(x, y, z);
            // With this product, the x rotation is applied first, then y, then z.
            cam.transform.rotation = zQ * yQ * xQ;
            // The extra half turn about the camera's own up axis reverses its facing after the
            // mirrored rotation.
            cam.transform.RotateAround(cam.transform.position, cam.transform.up, 180);

            cam.fieldOfView = fov;

            // The blind camera gets the same field of view and viewport so both render the same
            // framing.
            Camera blindCam = Engine.game.GetBlindCamera ();
			if (blindCam != null) {
				blindCam.fieldOfView = fov;
				blindCam.rect = cam.rect;
			}

            // Test new background plane rendering approach
            GameObject background = Engine.game.GetMainCamera().transform.GetChild(0).gameObject;
            // The plane is only resized when the camera's first child is named "BackgroundPlane".
            if (background != null && background.name == "BackgroundPlane")
            {
                float dis = (Engine.game.GetMainCamera().transform.position - background.transform.position).magnitude;
                // 2 · dis · tan(fov / 2) is the view height at the plane's distance, and the
                // division by 10 scales that for the plane mesh. For example, fov 60 and dis 10
                // give 2 · 10 · 0.577 / 10 ≈ 1.15. Both horizontal axes use this same value.
                float planeSize = Mathf.Tan(cam.fieldOfView / 2 * Mathf.Deg2Rad) * 2 * dis / 10;
                background.transform.localScale = new Vector3(planeSize, 1f, planeSize);
            }
        }

        /// <summary>
        /// A null list leaves the scene without file lights. Each created light is added to the
        /// world and recorded in mLights.
        /// </summary>
        private void LoadInGameLights(List<UnityLight> lights)
        {
            if (lights == null)
                return;

            foreach (UnityLight light in lights)
            {
                var armyLight = ConvertToInGameLight(light);
                Engine.world.addGameObject(armyLight);
                mLights.Add(armyLight);
            }
        }

        /// <summary>
        /// A null lightInfo leaves every current render, bloom and lens setting unchanged.
        /// </summary>
        private void LoadLightSettings(UnitySceneLightingInfo lightInfo)
        {
            if (lightInfo == null)
            {
                return;
            }

            RenderSettings.ambientIntensity = lightInfo.ambientIntensity;
            RenderSettings.reflectionBounces = lightInfo.reflectionBounces;
            RenderSettings.reflectionIntensity = lightInfo.reflectionIntensity ;

            Bloom bloom = Engine.game.GetBloomComponent();
            bloom.bloomIntensity = lightInfo.bloomIntensity;
            // Bloom runs only when both the level and the device allow it. The exporter keeps the
            // level's own flag, which is what gets saved.
            bloom.enabled = lightInfo.useBloom && Engine.device.mUseBloom;

            ImageEffectExporter postEffect = Engine.game.GetImageEffectExporter();
            postEffect.mUseBloom = lightInfo.useBloom;
            postEffect.lenseTilt = lightInfo.lenseTilt;
        }

		/// <summary>
		/// A null list is skipped. These lights are not recorded in mLights.
		/// </summary>
		private void LoadMayaLights(List<MayaLight> lights) {
			if (lights == null)
				return;

			foreach (MayaLight light in lights) {
				var armyLight = ConvertMayaLightToInGameLight (light);
				Engine.world.addGameObject (armyLight);
			}
		}

        /// <summary>
        /// Area and spot lights both become spot lights, pointLight becomes a point light, and any
        /// other type becomes directional. Positions and rotations are used as stored, with no
        /// mirroring.
        /// </summary>
        private GameObject ConvertToInGameLight(UnityLight uLight)
        {
			var lightObject = new GameObject (uLight.name);

            Light comp = lightObject.AddComponent<Light>();
            if (uLight.type == "areaLight" || uLight.type == "spotLight") {
				comp.type = LightType.Spot;
			} else if (uLight.type == "pointLight") {
				comp.type = LightType.Point;
			} else {
				// default is directional light
				comp.type = LightType.Directional;
			}
			// Every light loaded here is forced to per-pixel rendering.
			comp.renderMode = LightRenderMode.ForcePixel;
            lightObject.transform.position = new Vector3(uLight.xPos, uLight.yPos, uLight.zPos);
            lightObject.transform.eulerAngles = new Vector3(uLight.xRot, uLight.yRot, uLight.zRot);
			comp.range = uLight.range * mScale;
			comp.spotAngle = uLight.spotAngle;
			comp.intensity = uLight.intensity;
			comp.bounceIntensity = uLight.bounceIntensity;
			comp.color = new Color (uLight.color.r, uLight.color.g, uLight.color.b, uLight.color.a);

			// An unrecognized shadow type leaves the component's default shadow mode.
			if (uLight.shadowType == "None") {
				comp.shadows = LightShadows.None;
			} else if (uLight.shadowType == "Soft") {
				comp.shadows = LightShadows.Soft;
			} else if (uLight.shadowType == "Hard") {
				comp.shadows = LightShadows.Hard;
			}
			comp.shadowStrength = uLight.shadowStrength;
			comp.shadowBias = uLight.shadowBias;
			comp.shadowNormalBias = uLight.shadowNormalBias;
			comp.shadowNearPlane = uLight.shadowNearPlane;

            return lightObject;
        }

		/// <summary>
		/// Reverses ConvertToInGameLight. An area light was loaded as a spot light, so it is saved
		/// as "spotLight". Light types other than these three leave the type unset.
		/// </summary>
		private UnityLight ConvertToSerializableLight(GameObject lightObject) {
			UnityLight uLight = new UnityLight();

			uLight.name = lightObject.name;

			Light component = lightObject.GetComponent<Light>();
			if (component.type == LightType.Directional) {
				uLight.type = "directionalLight";
			} else if (component.type == LightType.Spot) {
				uLight.type = "spotLight";
			} else if (component.type == LightType.Point) {
				uLight.type = "pointLight";
			}
			
			uLight.xPos = lightObject.transform.position.x;
			uLight.yPos = lightObject.transform.position.y;
			uLight.zPos = lightObject.transform.position.z;
			uLight.xRot = lightObject.transform.rotation.eulerAngles.x;
			uLight.yRot = lightObject.transform.rotation.eulerAngles.y;
			uLight.zRot = lightObject.transform.rotation.eulerAngles.z;
			// Dividing by mScale undoes the multiplication on load.
			uLight.range = component.range / mScale;
			uLight.spotAngle = component.spotAngle;
			uLight.intensity = component.intensity;
			uLight.bounceIntensity = component.bounceIntensity;
			uLight.color = new UnityColor (component.color.r, component.color.g, component.color.b, component.color.a);

			if (component.shadows == LightShadows.None) {
				uLight.shadowType = "None"; 
			} else if (component.shadows == LightShadows.Soft) {
				uLight.shadowType = "Soft";
			} else if (component.shadows == LightShadows.Hard) {
				uLight.shadowType = "Hard";
			}

			uLight.shadowStrength = component.shadowStrength;
			uLight.shadowBias = component.shadowBias;
			uLight.shadowNormalBias = component.shadowNormalBias;
			uLight.shadowNearPlane = component.shadowNearPlane;

			return uLight;
		}

		/// <summary>
		/// Only the type, position and rotation come from Maya data. Intensity, color and shadows
		/// keep the component's defaults.
		/// </summary>
		private GameObject ConvertMayaLightToInGameLight(MayaLight uLight)
		{
			var lightObject = new GameObject (uLight.name);

			Light comp = lightObject.AddComponent<Light>();
			if (uLight.type == "areaLight" || uLight.type == "spotLight") {
				comp.type = LightType.Spot;
			} else if (uLight.type == "pointLight") {
				comp.type = LightType.Point;
			} else {
				// default is directional light
				comp.type = LightType.Directional;
			}
			comp.renderMode = LightRenderMode.ForcePixel;

			// Will have to flip z and x, because Maya is left-handed and its z-axis is flipped, and we have to mirror the position of the light on x-axis
			lightObject.transform.position = new Vector3(-1 * (float.Parse (uLight.xPos)), float.Parse (uLight.yPos), float.Parse (uLight.zPos));

			Quaternion xRotation = Quaternion.AngleAxis(float.Parse (uLight.xRot), Vector3.left);
			// The y angle is turned around, so a Maya yRot of 30 becomes 150 degrees about up. The
			// x and z angles are applied about the left and back axes.
			Quaternion yRotation = Quaternion.AngleAxis(180 - float.Parse (uLight.yRot), Vector3.up);
			Quaternion zRotation = Quaternion.AngleAxis(float.Parse (uLight.zRot), Vector3.back);
			lightObject.transform.rotation = zRotation * yRotation * xRotation;

			return lightObject;
		}

		/// <summary>
		/// Copies the given spawner, then overwrites its fields from the live scene object with the
		/// same name in the room's spawner list. If several share the name, the last one wins.
		/// </summary>
		private MayaSpawner ConvertToSerializableSpawner(MayaSpawner spawner) {
			MayaSpawner mayaSpawner = new MayaSpawner ();
			mayaSpawner.Initialize (spawner);

            mayaSpawner.name = spawner.name;

            GameObject go = null;
            for (int i = 0; i < ChallengeManager.Instance.RoomData.Spawners.Count; i++)
            {
                if (ChallengeManager.Instance.RoomData.Spawners[i].name == spawner.name)
                {
                    go = ChallengeManager.Instance.RoomData.Spawners[i].gameObject;
                }
            }

			if (go != null) {
				ObjectSpawnerBehavior behavior = go.GetComponent<ObjectSpawnerBehavior>();
				SpawnerAlignment align = go.GetComponent<SpawnerAlignment>();
				mayaSpawner.type = behavior.categoriesString;

				mayaSpawner.xPos = GetSafeFloat(-go.transform.position.x);
				// Half the bounding height is subtracted to turn the stored center back into the
				// bottom position used on load.
				mayaSpawner.yPos = GetSafeFloat(go.transform.position.y - align.BoundingSize.y / 2);
				mayaSpawner.zPos = GetSafeFloat(go.transform.position.z);
                
				mayaSpawner.xRot = GetSafeFloat(go.transform.rotation.eulerAngles.x);
				// Euler angles read back lie in 0–360. For example, a loaded yRot of 30 is placed
				// as -30, reads back as 330, and is saved as -330, which is the same angle as 30.
				mayaSpawner.yRot = GetSafeFloat(-go.transform.rotation.eulerAngles.y);
				mayaSpawner.zRot = GetSafeFloat(go.transform.rotation.eulerAngles.z);
				// lossyScale is the world scale, which is where load put the spawner's size.
				mayaSpawner.xSize = GetSafeFloat(go.transform.lossyScale.x);
				mayaSpawner.ySize = GetSafeFloat(go.transform.lossyScale.y);
				mayaSpawner.zSize = GetSafeFloat(go.transform.lossyScale.z);

				mayaSpawner.alignTo = align.mOtherObj == null ? "None" : align.mOtherObj.name;

				mayaSpawner.xLocalPivot = GetSafeFloat(-align.mPivot.x);
				mayaSpawner.yLocalPivot = GetSafeFloat(align.mPivot.y);
				mayaSpawner.zLocalPivot = GetSafeFloat(align.mPivot.z);

				mayaSpawner.xExtAlignPivot = GetSafeFloat(-align.mOtherPivot.x);
				mayaSpawner.yExtAlignPivot = GetSafeFloat(align.mOtherPivot.y);
				mayaSpawner.zExtAlignPivot = GetSafeFloat(align.mOtherPivot.z);

                mayaSpawner.xSelfAlignPivot = GetSafeFloat(-align.mSelfPivot.x);
                mayaSpawner.ySelfAlignPivot = GetSafeFloat(align.mSelfPivot.y);
                mayaSpawner.zSelfAlignPivot = GetSafeFloat(align.mSelfPivot.z);

                mayaSpawner.xPadding = GetSafeFloat(-align.mPadding.x);
                mayaSpawner.yPadding = GetSafeFloat(align.mPadding.y);
                mayaSpawner.zPadding = GetSafeFloat(align.mPadding.z);

				mayaSpawner.stackTo = behavior.baseSpawner == null ? "None" : behavior.baseSpawner.name;

				mayaSpawner.xIconPos = GetSafeFloat(- behavior.btnAttachmentPoint.x);
				mayaSpawner.yIconPos = GetSafeFloat(behavior.btnAttachmentPoint.y);
				mayaSpawner.zIconPos = GetSafeFloat(behavior.btnAttachmentPoint.z);

                // Only an exact 1 counts as constrained, matching the 1 or infinity set on load.
                mayaSpawner.xConstraint = (behavior.SizeConstraint.x == 1);
                mayaSpawner.yConstraint = (behavior.SizeConstraint.y == 1);
                mayaSpawner.zConstraint = (behavior.SizeConstraint.z == 1);

                mayaSpawner.castShadows = behavior.castShadows;
                mayaSpawner.categoryName = behavior.categoryName;
                mayaSpawner.categoryIcon = behavior.iconName;
                mayaSpawner.isRequired = ItemManager.IsCategoryRequired(behavior.category);

                // autoLoad is always written as "None", so a level saved this way preloads no
                // furniture on its next load.
                mayaSpawner.autoLoad = "None";
                // An empty group name is written as "None", the value load treats as no group.
                mayaSpawner.groupName = behavior.GroupName == string.Empty ? "None" : behavior.GroupName;
                
			} else {
				// When no live object matches, the copy made from the input is returned unchanged.
				Debug.LogError (spawner.name + " cannot be found! It will remain its setting.");
			}

			return mayaSpawner;
		}

		/// <summary>
		/// Values within 0.00001 of zero are written as "0". For example, -2.3E-07 becomes "0"
		/// while 0.5 stays "0.5". Other values use float.ToString.
		/// </summary>
		private string GetSafeFloat (float val) {
			if (val < 0.00001 && val > -0.00001) {
				return "0";
			}
			return val.ToString();
		}

        /// <summary>
        /// Sets world Euler angles directly, without the mirroring applied during loading.
        /// </summary>
        public void SetRotation(GameObject obj, float xRot, float yRot, float zRot) {
            obj.transform.eulerAngles = new Vector3(xRot, yRot, zRot);
        }
    }
}
