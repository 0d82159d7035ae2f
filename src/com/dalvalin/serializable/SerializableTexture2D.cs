/*
 * Holds a texture's size, format, mipmap count and raw file bytes, and reads them back from a
 * Resources TextAsset with BinaryFormatter, using the .texture extension.
 */
using com.dalvalin.covet.blackjack;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using com.dalvalin.serializable;

namespace com.dalvalin.serializable
{
[Serializable]
public class SerializableTexture2D : ISerializableObject 
{

	private const string fileNameExtension = ".texture";

	public int mHeight;

	public int mWidth;

	public TextureFormat mFormat;

	public int mMipmapCount;

	public byte[] mTextureData;

	public SerializableTexture2D()
	{

	}

	public override string GetFileNameExtension()
	{
		return fileNameExtension;
	}

	/// <summary>
	/// Follows the same loading path as the object data: a SerializationException is logged and
	/// rethrown, and the stream is always closed.
	/// </summary>
	protected override ISerializableObject ReadFromFile(string filename)
	{
		SerializableTexture2D obj = null;
		TextAsset asset = Resources.Load<TextAsset>(filename);
		MemoryStream stream = new MemoryStream(asset.bytes);

		try
		{
			BinaryFormatter bf = new BinaryFormatter();
			obj = (SerializableTexture2D)bf.Deserialize(stream);
		}
		catch (System.Runtime.Serialization.SerializationException e)
		{
			Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
			throw;
		}
		finally
		{
			stream.Close();
		}
		return obj;
	}
}
}
