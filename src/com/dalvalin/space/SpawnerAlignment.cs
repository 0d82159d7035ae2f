using System;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// A spawner's placement against other spawners, from the level data. A spawner stacked on
    /// another rides on top of the furniture there; one aligned to another keeps to the side of it
    /// that mOtherPivot points at as that furniture's footprint differs from its box. Either way it
    /// also follows the other spawner when that one moves.
    /// </summary>
    public class SpawnerAlignment : MonoBehaviour
    {
        public bool mAlignToOther;
        public GameObject mOtherObj;
        public Vector3 mPivot;
        public Vector3 mOtherPivot;
        public Vector3 mSelfPivot;
        public Vector3 mPadding;

        private bool mPlaced;
        private Vector3 mOrigin;

        /// <summary>
        /// The size of the spawner's box.
        /// </summary>
        public Vector3 BoundingSize
        {
            get { return transform.lossyScale; }
        }

        /// <summary>
        /// Where the level data put the spawner, before any alignment moved it.
        /// </summary>
        private Vector3 Origin
        {
            get { return mPlaced ? mOrigin : transform.position; }
        }

        public Vector3 GetAlignedPosition(ObjectSpawnerBehavior spawner)
        {
            mOrigin = Origin;
            mPlaced = true;

            Vector3 position = mOrigin;
            ObjectSpawnerBehavior other = spawner.baseSpawner;
            if (other != null)
            {
                position.y += other.OccupiedSize.y - other.Spawnersize.y;
            }
            else if (mAlignToOther && mOtherObj != null)
            {
                other = mOtherObj.GetComponent<ObjectSpawnerBehavior>();
                Vector3 growth = (other.OccupiedSize - other.Spawnersize) / 2;
                position += other.transform.rotation * new Vector3(Math.Sign(mOtherPivot.x) * growth.x, 0f, Math.Sign(mOtherPivot.z) * growth.z);
            }

            if (other != null)
            {
                position += other.transform.position - other.GetComponent<SpawnerAlignment>().Origin;
            }
            return position;
        }
    }
}
