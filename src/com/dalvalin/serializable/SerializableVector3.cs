/*
 * Serializable three-float vector; the constructor copies x, y and z exactly as given, with no
 * conversion.
 */
using System;
using com.dalvalin.generic;

namespace com.dalvalin.serializable{
    [Serializable]
    public class SerializableVector3 : ICovetSerializable
    {
        public float x;
        public float y;
        public float z;
        public SerializableVector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }
}
