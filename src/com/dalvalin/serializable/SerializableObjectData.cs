/*
 * Holds a game object's mesh/material ID pairs and loads them back from a Resources TextAsset with
 * BinaryFormatter, using the .object file extension.
 */
using com.dalvalin.covet.blackjack;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace com.dalvalin.serializable
{
[Serializable]
public class SerializableObjectData : ISerializableObject
{
	protected const string fileNameExtension = ".object";

	public MeshMaterialPair[] mMeshMaterialPairs;

	public SerializableObjectData()
	{

	}

	public override string GetFileNameExtension()
	{
		return fileNameExtension;
	}

	/// <summary>
	/// filename must name a TextAsset that Resources.Load can find. A SerializationException is
	/// written to the console and rethrown, and the stream is closed either way.
	/// </summary>
	protected override ISerializableObject ReadFromFile(string filename)
	{
		SerializableObjectData obj = null;
		TextAsset asset = Resources.Load<TextAsset> (filename);
		MemoryStream stream = new MemoryStream(asset.bytes);

		try
		{
			BinaryFormatter bf = new BinaryFormatter();
            obj = (SerializableObjectData)bf.Deserialize(stream);
		}
		catch(System.Runtime.Serialization.SerializationException e)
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
