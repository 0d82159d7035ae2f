/*
 * Loads a challenge from three asset bundles: the challenge's own bundle and the first two bundles
 * in its dependency list. It starts an asynchronous load of every asset in each bundle and, once
 * all three loads finish, builds a LevelObject from them. SetID must run first, because it looks
 * up the challenge, derives the bundle name and fills m_Dependencies, which Update indexes
 * directly. Update is polled and stores each bundle's error in its own slot of mDownloadingErrors.
 * IsDone reports completion as soon as any slot holds an error, or once every request has
 * finished.
 */
using System;
using UnityEngine;

namespace com.dalvalin.space
{
	public class LoadChallengeOperation<T> : LoadOperation<T> where T : UnityEngine.Object
	{
		protected string mAssetBundleName;
		protected string mAssetName;
		/// <summary>
		/// Slot 0 is the challenge bundle, slots 1 and 2 the two dependencies; starting empty means
		/// IsDone sees no error before the first Update.
		/// </summary>
		protected string[] mDownloadingErrors = new string[]{ string.Empty, string.Empty, string.Empty};
		/// <summary>
		/// One request per bundle in the same slot order; Asset and IsDone both require all three
		/// to be non-null.
		/// </summary>
		protected AssetBundleRequest[] mRequests;
		public ChallengeData mChallenge;
		private string[] m_Dependencies;

		public LoadChallengeOperation()
		{
			mRequests = new AssetBundleRequest[3];
		}
		
		#region implemented abstract members of LoadOperation

		public override T Asset
		{
			get{
				// Only checks that the requests exist; IsDone additionally requires each one to be
				// finished.
				if(!AreAllRequestsCreated())
					return null;
				else
					return GetAsset() as T;
			}
		}

		public override void SetID (int id)
		{
			base.SetID (id);

			mChallenge = ChallengeManager.Instance.GetChallengeByID(id);
			mAssetBundleName = GetAssetBundleName ();
			mAssetName = GetAssetName ();
			SetDependencies ();
		}

		public override bool Update ()
		{
			// Once all three requests exist, later polls start nothing new and return false.
			if(AreAllRequestsCreated())
				return false;

			bool bundleFinished = false;
			bool texBundleFinished = false;
			LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(mAssetBundleName, GetAssetBundleDependencies(), out mDownloadingErrors[0]);
			if (bundle != null) {
				// Only the challenge bundle's reference count and its dependency counts are
				// raised; the requests in slots 1 and 2 add no count of their own.
				bundle.m_ReferencedCount++;
				AssetBundleManager.Instance.AddDependenciesCount(mAssetBundleName, GetAssetBundleDependencies());
				mRequests [0] = bundle.m_AssetBundle.LoadAllAssetsAsync<UnityEngine.Object> ();
			} else {
				bundleFinished = true;
			}

			// Needs at least two dependency entries; with fewer, this index throws
			// IndexOutOfRangeException.
			bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_Dependencies [0], null, out mDownloadingErrors[1]);
			if (bundle != null) {
				mRequests [1] = bundle.m_AssetBundle.LoadAllAssetsAsync<UnityEngine.Object> ();
			} else {
				bundleFinished = true;
			}

			bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(m_Dependencies [1], null, out mDownloadingErrors[2]);
			if (bundle != null) {
				mRequests [2] = bundle.m_AssetBundle.LoadAllAssetsAsync<UnityEngine.Object> ();
			} else {
				bundleFinished = true;
			}

			if (string.IsNullOrEmpty(mDownloadingErrors [0]) && string.IsNullOrEmpty(mDownloadingErrors [1]) && string.IsNullOrEmpty(mDownloadingErrors [2])) {
				texBundleFinished = true;
			}

			// True only when some bundle was not yet available and no slot holds an error; if all
			// three load in one call, the result is false.
			return bundleFinished && texBundleFinished;
		}

		public override string GetAssetBundleName ()
		{
			return ChallengeData.GetChallengeAssetBundleName(mChallenge);
		}

		public string GetAssetName ()
		{
			return string.Empty;
		}

		public override string[] GetAssetBundleDependencies ()
		{
			return m_Dependencies;
		}

		public void SetDependencies()
		{
			m_Dependencies = ChallengeData.GetDependencies (mChallenge);
		}

		public override bool IsDone ()
		{
			// Return if meeting downloading error.
			// The error might come from the dependency downloading.
			if (!string.IsNullOrEmpty (mDownloadingErrors [0]) || !string.IsNullOrEmpty (mDownloadingErrors [1]) || !string.IsNullOrEmpty (mDownloadingErrors [2])) {
				return true;
			}

			return AreAllRequestsCreated () && AreAllRequestsDone ();
		}

		#endregion

		private UnityEngine.Object GetAsset()
		{
			// Each read of Asset runs this and creates a new LevelObject.
			LevelObject result = ScriptableObject.CreateInstance<LevelObject>();
			UnityEngine.Object[] tmp_objList = null;
			tmp_objList = mRequests[0].allAssets;
			System.Collections.Generic.List<GameObject> geoList = new System.Collections.Generic.List<GameObject>();
			// Names are tested in this order, so a name containing both "_level" and "_sh" goes to
			// levelData; for single fields a later match overwrites an earlier one.
			foreach (UnityEngine.Object obj in tmp_objList) {
				if(obj.name.Contains("_level")) {
					result.levelData = obj as TextAsset;
				}else if(obj.name.Contains("_sh")) {
					result.shData = obj as TextAsset;
				}else if(obj.name.Contains("_ref")) {
					// An asset named "_ref" that is not a Cubemap is skipped, so reflectionMap
					// keeps any earlier match.
					if(obj as Cubemap == null) {
						continue;
					}
					result.reflectionMap = obj as Cubemap;
				}else if(obj.name.Contains("_mesh")) {
					geoList.Add(obj as GameObject);
				}
			}
			result.geometry = geoList.ToArray();

			tmp_objList = mRequests[1].allAssets;
			// Takes the first asset of the first dependency bundle; it becomes null if that asset
			// is not a Texture.
			result.background = tmp_objList[0] as Texture;
			tmp_objList = mRequests[2].allAssets;
			foreach (UnityEngine.Object obj in tmp_objList) {
				// Only the first Cubemap found in the second dependency bundle is used.
				if(obj as Cubemap != null) {
					result.cubemap = obj as Cubemap;
					break;
				}
			}
			return result;
		}

		bool AreAllRequestsCreated()
		{
			bool done = true;
			foreach (AssetBundleRequest request in mRequests) {
				// One null slot makes the result false.
				done &= request != null;
			}
			
			return done;
		}
		
		bool AreAllRequestsDone()
		{
			bool done = true;
			foreach (AssetBundleRequest request in mRequests) {
				// Reads isDone on each slot, so every request must be non-null; IsDone guarantees
				// this by checking AreAllRequestsCreated first.
				done &= request.isDone;
			}
			
			return done;
		}
	}
}
