/*
 * Serializable two-float vector; the constructor copies x and y exactly as given.
 */
using System;

namespace com.dalvalin.serializable{
    [Serializable]
    public class SerializableVector2 : ICovetSerializable
    {
        public float x;
        public float y;
        public SerializableVector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }
    }
}
