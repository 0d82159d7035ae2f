/*
 * Serializable records of material property values. The base type holds the property name and each
 * subclass adds one float, int, color or texture value. Texture entries also carry an asset ID, a
 * tiling scale and offset, a normal-map flag and a validity flag.
 */
using System;
using UnityEngine;

namespace com.dalvalin.serializable
{
    [Serializable]
    public class IShaderVariable : ICovetSerializable
    {
        public string_crc mValueName;
        public IShaderVariable()
        {

        }
    }

    [Serializable]
    public class FloatShaderVariable : IShaderVariable
    {
        public float mFloatValue;

        public FloatShaderVariable(string_crc valueName, float val)
        {
            mFloatValue = val;
            mValueName = valueName;
        }
    }
    [Serializable]
    public class IntShaderVariable : IShaderVariable
    {
        public int mIntValue;

        public IntShaderVariable(string_crc valueName, int val)
        {
            mIntValue = val;
            mValueName = valueName;
        }
    }
    [Serializable]
    public class ColorShaderVariable : IShaderVariable
    {
        public SerializableColor mColor;

        public ColorShaderVariable(string_crc valueName, SerializableColor color)
        {
            mColor = color;
            mValueName = valueName;
        }
    }
    [Serializable]
    public class TextureShaderVariable : IShaderVariable
    {
        public ID mTextureId;
        public SerializableVector2 mScale;
        public SerializableVector2 mOffset;
        public bool mNormalMap;
        public bool mValid;

        /// <summary>
        /// Used when a texture is assigned; this constructor always marks the entry valid.
        /// </summary>
        public TextureShaderVariable(string_crc valueName, ID texID, SerializableVector2 scale, SerializableVector2 offset, bool normalMap = false)
        {
			mTextureId = texID;
            mScale = scale;
            mOffset = offset;
            mValueName = valueName;
            mValid = true;
            mNormalMap = normalMap;
        }

        /// <summary>
        /// Placeholder for a property with no texture. mValid is false, the ID is built from an
        /// empty string, mScale and mOffset stay null, and mNormalMap stays false.
        /// </summary>
        public TextureShaderVariable(string_crc valueName, bool valid)
        {
            mValueName = valueName;
			mTextureId = new ID(string.Empty);
            mValid = false;
        }
    }
}
