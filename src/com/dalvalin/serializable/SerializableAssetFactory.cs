/*
 * Converts Unity meshes, materials, game objects and textures into the serializable types of this
 * namespace. Each Create method copies the fields it needs into a new object and builds both its
 * name and its ID from the Unity object's name. Vectors and colors are copied by small private
 * helpers. Materials are read as a fixed list of Standard-shader properties. References to other
 * assets (textures, meshes, materials) become IDs through name lookups in the BinaryAssetDatabase
 * given at construction, which every such lookup shares.
 */
using com.dalvalin.covet.home.cms;
using System.IO;
using UnityEngine;
using com.dalvalin.serializable;

namespace com.dalvalin.serializable
{
public class SerializableAssetFactory
{
	/// <summary>
	/// Database used for every name-to-ID lookup of a referenced texture, mesh or material; it is
	/// set only by the public constructor.
	/// </summary>
	private BinaryAssetDatabase mAssetDatabase;

	public SerializableAssetFactory(BinaryAssetDatabase database)
	{
		mAssetDatabase = database;
	}

    /// <summary>
    /// Private parameterless constructor, so an instance can only be made with a database.
    /// </summary>
    private SerializableAssetFactory() { }

	/// <summary>
	/// Copies each per-vertex array of the mesh into a new serializable array of the same length,
	/// element by element, along with the submesh count, the readable flag and the vertex count. An
	/// empty source array yields an empty array, not null.
	/// </summary>
	public SerializableMesh CreateSerializableMesh(UnityEngine.Mesh mesh)
	{
        SerializableMesh serializableMesh = new SerializableMesh();
		serializableMesh.mName = new string_crc(mesh.name);
		serializableMesh.mId = new ID(mesh.name);
		int size = mesh.colors.Length;
		serializableMesh.mColors = new SerializableColor[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mColors[i] = CreateSerializableColor(mesh.colors[i]);
		}

		serializableMesh.mIsReadable = mesh.isReadable;

		size = mesh.normals.Length;
		serializableMesh.mNormals = new SerializableVector3[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mNormals[i] = CreateSerializableVector3(mesh.normals[i]);
		}

		serializableMesh.mSubMeshCount = mesh.subMeshCount;

		size = mesh.tangents.Length;
		serializableMesh.mTangents = new SerializableVector4[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mTangents[i] = CreateSerializableVector4(mesh.tangents[i]);
		}

		// Triangle indices are copied as plain ints, three per triangle, pointing into mVertices;
		// a quad made of two triangles gives six entries.
		size = mesh.triangles.Length;
		serializableMesh.mTriangles = new int[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mTriangles[i] = mesh.triangles[i];
		}

		size = mesh.uv.Length;
		serializableMesh.mUv = new SerializableVector2[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mUv[i] = CreateSerializableVector2(mesh.uv[i]);
		}

		size = mesh.uv2.Length;
		serializableMesh.mUv2 = new SerializableVector2[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mUv2[i] = CreateSerializableVector2(mesh.uv2[i]);
		}

		size = mesh.uv3.Length;
		serializableMesh.mUv3 = new SerializableVector2[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mUv3[i] = CreateSerializableVector2(mesh.uv3[i]);
		}

		size = mesh.uv4.Length;
		serializableMesh.mUv4 = new SerializableVector2[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mUv4[i] = CreateSerializableVector2(mesh.uv4[i]);
		}

		// mVertexCount is taken from mesh.vertexCount and stored on its own; the vertex array
		// length is then read again from mesh.vertices.
		size = mesh.vertexCount;
		serializableMesh.mVertexCount = size;

        size = mesh.vertices.Length;
		serializableMesh.mVertices = new SerializableVector3[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMesh.mVertices[i] = CreateSerializableVector3(mesh.vertices[i]);
		}

		return serializableMesh;
	}

	/// <summary>
	/// Records the render queue, 22 Standard-shader properties, the global illumination flags, the
	/// shader name and the material's keywords. Each slot is read by property name whatever shader
	/// the material uses, so every property has a fixed index: 0 is _Color and 21 is _ZWrite.
	/// </summary>
	public SerializableMaterial CreateSerializableMaterial(UnityEngine.Material mat)
	{
		SerializableMaterial serializableMat = new SerializableMaterial();
		serializableMat.mName = new string_crc(mat.name);
		serializableMat.mId = new ID(mat.name);
		serializableMat.mRenderQueue = mat.renderQueue;

        //any shader variables we need are filled in below
		serializableMat.mShaderVariables = new IShaderVariable[22];

		//operating directly on StandardShader so we know the name of the shader variables
		//in order of Albedo (Transparent), Metallic Gloss, Normal Map, Parallax Gloss, Occlusion, Emission,
		//			  	     Detail, UV1/UV2, Render setup, Advanced settings, and asset bundle secondary assets
		serializableMat.mShaderVariables[0] = CreateColorShaderVariable(new string_crc("_Color"), mat);
		serializableMat.mShaderVariables[1] = CreateTextureShaderVariable(new string_crc("_MainTex"), mat);
        serializableMat.mShaderVariables[2] = CreateFloatShaderVariable(new string_crc("_Cutoff"), mat);
		serializableMat.mShaderVariables[3] = CreateFloatShaderVariable(new string_crc("_Glossiness"), mat);
        serializableMat.mShaderVariables[4] = CreateColorShaderVariable(new string_crc("_SpecColor"), mat);
        serializableMat.mShaderVariables[5] = CreateTextureShaderVariable(new string_crc("_SpecGlossMap"), mat);
        serializableMat.mShaderVariables[6] = CreateFloatShaderVariable(new string_crc("_BumpScale"), mat);
        // Only the two normal-map slots, _BumpMap here and _DetailNormalMap at index 17, pass true
        // for isNormalMap.
        serializableMat.mShaderVariables[7] = CreateTextureShaderVariable(new string_crc("_BumpMap"), mat, true);
        serializableMat.mShaderVariables[8] = CreateFloatShaderVariable(new string_crc("_Parallax"), mat);
        serializableMat.mShaderVariables[9] = CreateTextureShaderVariable(new string_crc("_ParallaxMap"), mat);
        serializableMat.mShaderVariables[10] = CreateFloatShaderVariable(new string_crc("_OcclusionStrength"), mat);
        serializableMat.mShaderVariables[11] = CreateTextureShaderVariable(new string_crc("_OcclusionMap"), mat);
        serializableMat.mShaderVariables[12] = CreateColorShaderVariable(new string_crc("_EmissionColor"), mat);
        serializableMat.mShaderVariables[13] = CreateTextureShaderVariable(new string_crc("_EmissionMap"), mat);
        serializableMat.mShaderVariables[14] = CreateTextureShaderVariable(new string_crc("_DetailMask"), mat);
        serializableMat.mShaderVariables[15] = CreateTextureShaderVariable(new string_crc("_DetailAlbedoMap"), mat);
        serializableMat.mShaderVariables[16] = CreateFloatShaderVariable(new string_crc("_DetailNormalMapScale"), mat);
        serializableMat.mShaderVariables[17] = CreateTextureShaderVariable(new string_crc("_DetailNormalMap"), mat, true);
		serializableMat.mShaderVariables[18] = CreateFloatShaderVariable(new string_crc("_Mode"), mat);
		// The blend and depth-write settings are read as ints, while _Mode just before them is
		// read as a float.
		serializableMat.mShaderVariables[19] = CreateIntShaderVariable(new string_crc("_SrcBlend"), mat);
		serializableMat.mShaderVariables[20] = CreateIntShaderVariable(new string_crc("_DstBlend"), mat);
		serializableMat.mShaderVariables[21] = CreateIntShaderVariable(new string_crc("_ZWrite"), mat);

		//Lighting settings
		serializableMat.mGlobalIlluminationFlags = mat.globalIlluminationFlags;

		//shaders
		serializableMat.mShader = new string_crc(mat.shader.name);

		// An empty keyword list yields an empty array.
		int size = mat.shaderKeywords.Length;
		serializableMat.mShaderKeywords = new string_crc[size];

		for (int i = 0; i < size; ++i)
		{
			serializableMat.mShaderKeywords[i] = new string_crc(mat.shaderKeywords[i]);
		}

		return serializableMat;
	}

	/// <summary>
	/// Builds mesh/material ID pairs. A childless object yields one pair from its own components.
	/// Otherwise each direct child yields one pair at its child index and the parent's own
	/// components are not read. For example, a parent with three children gives three pairs, and
	/// grandchildren are not visited.
	/// </summary>
	public SerializableObjectData CreateSerializableObjectData(GameObject obj)
	{
		SerializableObjectData retObj = new SerializableObjectData();
		retObj.mName = new string_crc(obj.name);
		retObj.mId = new ID(obj.name);
		int count = obj.transform.childCount;

		//if there are no children under this game object than we are creating the data
		//for a mesh without children
		if(count == 0)
		{
			retObj.mMeshMaterialPairs = new MeshMaterialPair[1];
			retObj.mMeshMaterialPairs[0] = new MeshMaterialPair(GetMeshIDFromObject(obj), GetMaterialIDFromObject(obj));
		}
		else
		{
			retObj.mMeshMaterialPairs = new MeshMaterialPair[count];

			for(int i = 0; i < count; ++i)
			{
				retObj.mMeshMaterialPairs[i] = new MeshMaterialPair(GetMeshIDFromObject(obj.transform.GetChild(i).gameObject), GetMaterialIDFromObject(obj.transform.GetChild(i).gameObject));
			}
		}

		return retObj;
	}

	/// <summary>
	/// Size, format and mipmap count come from the loaded texture, but the stored bytes are the
	/// whole file at assetPath as it is on disk, not pixels read from tex. File.ReadAllBytes throws
	/// if the path cannot be read.
	/// </summary>
	public SerializableTexture2D CreateSerializableTexture2D(Texture2D tex, string assetPath)
	{
		SerializableTexture2D retObj = new SerializableTexture2D();
		retObj.mName = new string_crc(tex.name);
		retObj.mId = new ID(tex.name);
		retObj.mHeight = tex.height;
		retObj.mWidth = tex.width;
		retObj.mFormat = tex.format;
		retObj.mMipmapCount = tex.mipmapCount;

		byte[] bytes = File.ReadAllBytes(assetPath);
		retObj.mTextureData = bytes;
		return retObj;
	}

	/// <summary>
	/// These helpers copy components one to one, with no conversion.
	/// </summary>
	private SerializableColor CreateSerializableColor(UnityEngine.Color color)
	{
		return new SerializableColor(color.r, color.g, color.b, color.a);
	}

	private SerializableQuaternion CreateSerializableQuaternion(UnityEngine.Quaternion quaternion)
	{
		return new SerializableQuaternion(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
	}

	private SerializableVector2 CreateSerializableVector2(UnityEngine.Vector2 vec)
	{
        return new SerializableVector2(vec.x, vec.y);
	}

	private SerializableVector3 CreateSerializableVector3(UnityEngine.Vector3 vec)
	{
		return new SerializableVector3(vec.x, vec.y, vec.z);
	}

	private SerializableVector4 CreateSerializableVector4(UnityEngine.Vector4 vec)
	{
		return new SerializableVector4(vec.x, vec.y, vec.z, vec.w);
	}

	/// <summary>
	/// Looks up the property with valName.mStringCRC and stores valName itself as the variable's
	/// name.
	/// </summary>
	private FloatShaderVariable CreateFloatShaderVariable(string_crc valName, UnityEngine.Material mat)
	{
		return new FloatShaderVariable(valName, mat.GetFloat(valName.mStringCRC));
	}

	private ColorShaderVariable CreateColorShaderVariable(string_crc valName, UnityEngine.Material mat)
	{
		return new ColorShaderVariable(valName, CreateSerializableColor(mat.GetColor(valName.mStringCRC)));
	}

	private IntShaderVariable CreateIntShaderVariable(string_crc valName, UnityEngine.Material mat)
	{
		return new IntShaderVariable(valName, mat.GetInt(valName.mStringCRC));
	}

	/// <summary>
	/// A property with no texture assigned gives the invalid placeholder variable. Otherwise the
	/// texture's name is turned into an ID through the asset database, and the material's tiling
	/// scale and offset for that property are copied.
	/// </summary>
	private TextureShaderVariable CreateTextureShaderVariable(string_crc valName, UnityEngine.Material mat, bool isNormalMap = false)
	{
		if(mat.GetTexture(valName.mStringCRC) == null)
		{
			return new TextureShaderVariable(valName, false);
		}

		string assetName;
		assetName = mat.GetTexture(valName.mStringCRC).name;
		SerializableVector2 scale = CreateSerializableVector2(mat.GetTextureScale(valName.mStringCRC));
		SerializableVector2 offset = CreateSerializableVector2(mat.GetTextureOffset(valName.mStringCRC));
		return new TextureShaderVariable(valName, mAssetDatabase.GetTextureIDFromName(assetName), scale, offset, isNormalMap);
	}

	/// <summary>
	/// The object must carry a MeshRenderer with a shared material; the ID is looked up by that
	/// material's name only.
	/// </summary>
	private ID GetMaterialIDFromObject(GameObject obj)
	{
		MeshRenderer renderer = obj.GetComponent<MeshRenderer>();
		Material mat = renderer.sharedMaterial;
		return mAssetDatabase.GetMaterialIDFromName(mat.name);
	}

	/// <summary>
	/// Works like the material lookup, using the MeshFilter's shared mesh and its name.
	/// </summary>
	private ID GetMeshIDFromObject(GameObject obj)
	{
		MeshFilter mesh = obj.GetComponent<MeshFilter>();
		UnityEngine.Mesh unityMesh = mesh.sharedMesh;
		return mAssetDatabase.GetMeshIDFromName(unityMesh.name);
	}
}
}
