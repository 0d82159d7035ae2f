using System;

namespace com.dalvalin.serializable
{
    /// <summary>
    /// Mesh material pair. Used in SerializableObjectData
    /// </summary>
[Serializable]
    public class MeshMaterialPair {
        /// <summary>
        /// Both IDs come from asset database lookups by name; one pair stands for one renderable
        /// object or one direct child.
        /// </summary>
        public ID mMeshID;
        public ID mMaterialID;
        /// <summary>
        /// Default constructor.  needed for serialization
        /// </summary>
        public MeshMaterialPair() {

		}
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="meshID">mesh ID</param>
        /// <param name="materialID">material ID</param>
        public MeshMaterialPair(ID meshID, ID materialID) {
            mMeshID = meshID;
            mMaterialID = materialID;
        }
    }
}
