/*
 * Loads a single asset from one asset bundle. When the ID equals MANIFEST_ID, that asset is the
 * platform's AssetBundleManifest; otherwise it is a furniture item's asset, read from the item's
 * "_p" bundle. SetID derives the bundle and asset names. Update is polled until the bundle is
 * available, starts one LoadAssetAsync and then stops. IsDone is true once that request finishes,
 * or when an error arrived before any request was made.
 */
using UnityEngine;

namespace com.dalvalin.space
{
	public class LoadFromManifestOperation<T> : LoadOperation<T> where T : UnityEngine.Object
	{
		protected string mAssetBundleName;
		protected string mAssetName;
		protected string[] mDependencies;

		protected AssetBundleRequest mRequest;
		protected T mAssetRequest;

		public LoadFromManifestOperation() {

		}
		
		#region implemented abstract members of LoadOperation
		public override T Asset
		{
			get{
				if(mRequest == null)
					return null;
				else
					return mRequest.asset as T;
			}
		}

		public override void SetID (int id)
		{
			base.SetID (id);

			mAssetBundleName = GetAssetBundleName ();
			mAssetName = GetAssetName ();
		}

		public override bool Update ()
		{
			// Before initialization, Update returns true and IsDone returns false.
			if (!mInitialized)
				return true;
		
			// Once a request exists, polls start nothing more.
			if (mRequest != null || mAssetRequest != null)
				return false;

			LoadedAssetBundle bundle = AssetBundleManager.Instance.GetLoadedAssetBundle(mAssetBundleName, GetAssetBundleDependencies(), out mDownloadingError);
			if (bundle != null) {
				bundle.m_ReferencedCount++;
				AssetBundleManager.Instance.AddDependenciesCount(mAssetBundleName, GetAssetBundleDependencies());
				mRequest = bundle.m_AssetBundle.LoadAssetAsync<T> (mAssetName);
				return false;
			} 
			else
			{
				// No bundle yet and no error returns true; an error returns false.
				if (mDownloadingError != null)
				{
					return false;
				}
				return true;
			}
		}
		
		public override bool IsDone ()
		{
			// Return if meeting downloading error.
			// m_DownloadingError might come from the dependency downloading.
			if (!mInitialized) return false;
		
			if (mRequest == null && mDownloadingError != null)
			{
				Debug.LogError(mDownloadingError);
				return true;
			}
			
			return mRequest != null && mRequest.isDone;
		}

		#endregion

		#region implemented abstract members of LoadOperation

		public override string GetAssetBundleName ()
		{
			if (mID == AssetBundleManager.Instance.MANIFEST_ID) {
				return Util.GetPlatformNameForCMS ();
			}

			FurnitureData furniture = ItemManager.GetByItemID (mID);
			// For example, fileName "Chair" gives the bundle "chair_p", which GetAssetName also
			// uses as the asset name.
			return (furniture.fileName + "_p").ToLower ();
		}

		public override string[] GetAssetBundleDependencies ()
		{
			return mDependencies;
		}

		#endregion

		private string GetAssetName ()
		{
			if (mID == AssetBundleManager.Instance.MANIFEST_ID) {
				return "AssetBundleManifest";
			}
			return mAssetBundleName;
		}
	}
}
