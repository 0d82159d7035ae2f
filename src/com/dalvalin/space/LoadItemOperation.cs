/*
 * Loads one asset of type T for a furniture item and, when the load starts, attaches textures from
 * the item's per-texture dependency bundles to the materials in its bundle. SetID looks up the
 * FurnitureData, derives the names and dependencies, and sets a 30-second timeout. Update is
 * polled and, while the bundle is unavailable, counts that timeout down. Once the bundle arrives,
 * it checks that the asset exists, starts LoadAssetAsync and calls RelinkTextures. IsDone becomes
 * true on an error, on a finished request, or when the timeout runs out.
 */
using System;
using UnityEngine;

namespace com.dalvalin.space
{
	public class LoadItemOperation<T> : LoadOperation<T> where T : UnityEngine.Object
	{
		protected string mAssetBundleName;
		protected string mAssetName;
		private string[] m_Dependencies;

		protected AssetBundleRequest mRequest;
		protected T mAssetRequest;

		protected bool mTryLoaded;
		/// <summary>
		/// Seconds left; it is only reduced on polls made before a request has started.
		/// </summary>
		protected float mTimeout;
		public FurnitureData mFurnitureData;
		/// <summary>
		/// Starts empty and is passed to GetTextureToMaterialMap; GetTempTextureData replaces it
		/// with this item's entry.
		/// </summary>
		private string mTempFurnitureTexData;

		/// <summary>
		/// Entries are "texID,matID,propertyIndex" strings, parsed in RelinkTextures.
		/// </summary>
		public System.Collections.Generic.List<string> m_TexToMatMap;

		/// <summary>
		/// Keyed by the three-digit ID from GetMaterialID; the texture dictionary uses the
		/// four-digit ID from GetTextureID.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, Material> m_MatDictionary;
		private System.Collections.Generic.Dictionary<int, Texture> m_TexDictionary;

		public LoadItemOperation() {
			m_TexToMatMap = new System.Collections.Generic.List<string> ();
			m_MatDictionary = new System.Collections.Generic.Dictionary<int, 
				Material> ();
			m_TexDictionary = new System.Collections.Generic.Dictionary<int, 
				Texture> ();
			mTempFurnitureTexData = string.Empty;
		}

		#region implemented abstract members of LoadOperation

		public override T Asset {
			get {
				if (mRequest == null)
					return null;
				else
					return mRequest.asset as T;
			}
		}

		public override void SetID (int id)
		{
			base.SetID (id);

			mTryLoaded = false;
			mFurnitureData = ItemManager.GetByItemID (id);
			mAssetBundleName = GetAssetBundleName ();
			mAssetName = GetAssetName ();
			SetDependencies ();
			mTimeout = 30.0f;
		}

		public override bool Update ()
		{
			if (mRequest != null || mAssetRequest != null)
				return false;
			mTimeout -= Time.deltaTime;
			LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle (mAssetBundleName, GetAssetBundleDependencies (), out mDownloadingError);
			if (bundle != null) {
				// Setting an error while mRequest is still null makes IsDone return true on the
				// next check.
				if (!bundle.m_AssetBundle.Contains (mAssetName)) {
					mDownloadingError = "Assetbundle : " + mAssetBundleName + " doesn't contain asset : " + mAssetName;
					return false;
				}
				bundle.m_ReferencedCount++;
				AssetBundleManager.Instance.AddDependenciesCount (
					mAssetBundleName, GetAssetBundleDependencies ());
				mRequest = bundle.m_AssetBundle.LoadAssetAsync<T> (mAssetName);
				// Runs synchronously right after the async load starts; materials and textures are
				// loaded here with blocking LoadAsset calls.
				RelinkTextures (bundle.m_AssetBundle);
				return false;
			} else {
				if (mDownloadingError != null) {
					return false;
				}
				// Keeps returning true while waiting; after the timeout it returns false, and
				// IsDone reports true.
				return mTimeout > 0.0f;
			}
		}

		public override string GetAssetBundleName ()
		{
			return mFurnitureData == null ? "empty" : mFurnitureData.GetAssetBundleName ();
		}

		public string GetAssetName ()
		{
			return mFurnitureData == null ? "empty" : mFurnitureData.GetAssetName ();
		}

		public override string[] GetAssetBundleDependencies ()
		{
			return m_Dependencies;
		}

		public void SetDependencies ()
		{
			// With no item data the list is empty, so the texture loop in RelinkTextures runs zero
			// times.
			m_Dependencies = mFurnitureData == null? new string[0] : mFurnitureData.GetDependencies ();
		}

		public void RelinkTextures (AssetBundle mainBundle)
		{
			string[] matNames = mainBundle.GetAllAssetNames ();
			for (int i = 0; i < matNames.Length; ++i) {
				if (matNames [i].EndsWith (".mat")) {
					int id = GetMaterialID (matNames [i]);
					Material mat = (Material)mainBundle.LoadAsset (matNames [i]);

					// The first material with a given ID wins; duplicates and failed loads are
					// only logged.
					if (!m_MatDictionary.ContainsKey (id) && mat != null) {
						m_MatDictionary.Add (id, mat);
					} else {
						Debug.LogError ("Material name is wrong : " + matNames [i] 
							+ " or material can't be loaded!");
					}
				}
			}

			for (int i = 0; i < m_Dependencies.Length; ++i) {
				string dummy = string.Empty;
				int id = GetTextureID (m_Dependencies [i]);
				LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle (
					m_Dependencies [i], null, out dummy);
				// A missing texture bundle is stored as null under its ID, so the mapping step
				// below still finds the key and assigns a null texture.
				if (bundle == null) {
					Debug.LogError ("Texture bundle is not found : " + m_Dependencies [i]);
					if (!m_TexDictionary.ContainsKey (id)) {
						m_TexDictionary.Add (id, null);
					}
				} else {
					string[] texNames = bundle.m_AssetBundle.GetAllAssetNames ();
					// Uses only the bundle's first asset, so each texture bundle is expected to
					// hold one texture.
					Texture tex = bundle.m_AssetBundle.LoadAsset<Texture> (texNames [0]);
					if (!m_TexDictionary.ContainsKey (id)) {
						m_TexDictionary.Add (id, tex);
					}
				}

			}

			m_TexToMatMap = mFurnitureData.GetTextureToMaterialMap (mTempFurnitureTexData);

			foreach (string texIDToMatID in m_TexToMatMap) {
				// For example, "12,3,0" gives texID 12, matID 3 and property index 0. The texID
				// must match a dependency's ID, or the dictionary lookup throws
				// KeyNotFoundException.
				int texID = Convert.ToInt32 (texIDToMatID.Split (new char[]{ ',' }) [0]);
				int matID = Convert.ToInt32 (texIDToMatID.Split (new char[]{ ',' }) [1]);
				int buildInIndex = Convert.ToInt32 (texIDToMatID.Split (new char[]{ ',' }) [2]);
				if (!m_MatDictionary.ContainsKey (matID)) {
					Debug.LogWarning ("item : " + mID 
						+ ", Material id: " + matID + " doesn't exist in this bundle!");
				} else {
					// The third field selects the shader property name from
					// TextureBuildInfo.propertyNames.
					m_MatDictionary [matID].SetTexture (TextureBuildInfo.propertyNames [buildInIndex],
						m_TexDictionary [texID]);
				}
			}
		}

		/// <summary>
		/// Gets the temporary texture data of this item, if the texture data asset belongs to 
		/// the same item group and version as the item.
		/// </summary>
		/// <param name="mainBundle">Main bundle.</param>
		/// <param name="texDataAsset">Name of the texture data asset.</param>
		private void GetTempTextureData (AssetBundle mainBundle, string texDataAsset)
		{
			ItemGroupTexData itemGroupTexData = Util.Deserialize<ItemGroupTexData> (
				((TextAsset)(mainBundle.LoadAsset (texDataAsset))).text);
			// Texture data is used only when the item's group and version both match.
			if (itemGroupTexData.item_group_id == mFurnitureData.groupID 
				&& itemGroupTexData.version == mFurnitureData.version) {
				for (int i = 0; i < itemGroupTexData.tex_data_list.Count; ++i) {
					// There is no break, so the last entry matching the item ID wins.
					if (mFurnitureData.id == itemGroupTexData.tex_data_list [i].item_id) {
						mTempFurnitureTexData = itemGroupTexData.tex_data_list [i].item_tex_data;
						Debug.Log ("Furniture : " + mFurnitureData.id + " use old tex_data!");
					}
				}
			}
		}

		private int GetMaterialID (string name)
		{
			// Reads the three characters after the first "_m". For example, "chair_m012.mat" gives
			// "012", which becomes 12. A name with too few characters after "_m", or with
			// non-digits there, throws an exception.
			string idString = name.Substring (name.IndexOf ("_m") + 2, 3);
			return Convert.ToInt32 (idString);
		}

		private int GetTextureID (string name)
		{
			// Reads the four characters after the first "_t". For example, "chair_t0042" gives 42.
			string idString = name.Substring (name.IndexOf ("_t") + 2, 4);
			return Convert.ToInt32 (idString);
		}

		public override bool IsDone ()
		{
			if (mRequest == null && mDownloadingError != null) {
				Debug.LogError (mDownloadingError);
				return true;
			}

			// && binds tighter than ||, so this means either the request has finished or the
			// timeout has expired.
			return mRequest != null && mRequest.isDone || mTimeout <= 0.0f;
		}

		#endregion
	}
}
