/*
 * Stores a quaternion's x, y, z and w in the inherited vector fields and adds no state of its own.
 */
using System;

namespace com.dalvalin.serializable{
    [Serializable]
    public class SerializableQuaternion : SerializableVector4
    {
        public SerializableQuaternion(float _x, float _y, float _z, float _w) : base(_x, _y, _z, _w)
        {
        }
    }
}
