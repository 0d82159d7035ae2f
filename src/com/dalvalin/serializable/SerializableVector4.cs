/*
 * Serializable four-float vector, which is also the base of SerializableQuaternion.
 */
using System;
using com.dalvalin.generic;

namespace com.dalvalin.serializable
{
    [Serializable]
    public class SerializableVector4 : ICovetSerializable
    {
        public float w;
        public float x;
        public float y;
        public float z;
        /// <summary>
        /// Arguments come in x, y, z, w order, whatever the order of the fields above.
        /// </summary>
        public SerializableVector4(float _x, float _y, float _z, float _w)
        {
            w = _w;
            x = _x;
            y = _y;
            z = _z;
        }
    }
}
