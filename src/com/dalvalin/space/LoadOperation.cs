using System.Collections;

namespace com.dalvalin.space
{
    /// <summary>
    /// One asset load from an asset bundle. AssetBundleManager calls Update every frame while it
    /// returns true; a coroutine can yield the operation itself until IsDone.
    /// </summary>
    public abstract class LoadOperation<T> : IEnumerator where T : UnityEngine.Object
    {
        protected int mID;
        protected bool mInitialized;
        protected string mDownloadingError;

        public abstract T Asset { get; }

        public virtual void SetID(int id)
        {
            mID = id;
            mInitialized = true;
        }

        public abstract bool Update();

        public abstract bool IsDone();

        public abstract string GetAssetBundleName();

        public abstract string[] GetAssetBundleDependencies();

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }
    }
}
