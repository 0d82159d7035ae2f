using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MiniJSON;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers. The Dictionary readers take what MiniJSON gives (long, double, string, bool,
/// Dictionary, List) and return the default for a null dictionary, a missing key or a value that
/// does not convert.
/// </summary>
public static class Util
{
	const string CMS_URL = "http://cms.example:8888/index.php/";

	public static int GetInt(this Dictionary<string, object> dict, string key, int def = 0)
	{
		return Read(dict, key, def);
	}

	public static long GetLong(this Dictionary<string, object> dict, string key, long def = 0)
	{
		return Read(dict, key, def);
	}

	public static float GetFloat(this Dictionary<string, object> dict, string key, float def = 0f)
	{
		return Read(dict, key, def);
	}

	public static bool GetBool(this Dictionary<string, object> dict, string key, bool def = false)
	{
		return Read(dict, key, def);
	}

	public static string GetString(this Dictionary<string, object> dict, string key, string def = null)
	{
		return Read(dict, key, def);
	}

	public static Dictionary<string, object> GetDict(this Dictionary<string, object> dict, string key)
	{
		return Read<Dictionary<string, object>>(dict, key, null);
	}

	public static List<object> GetList(this Dictionary<string, object> dict, string key)
	{
		return Read<List<object>>(dict, key, null);
	}

	/// <summary>
	/// Each element is converted, e.g. MiniJSON's longs to int. Null when the key holds no list.
	/// </summary>
	public static List<T> GetList<T>(this Dictionary<string, object> dict, string key)
	{
		List<object> list = GetList(dict, key);
		return list == null ? null : list.Select(o => To<T>(o)).ToList();
	}

	public static T[] GetArray<T>(this Dictionary<string, object> dict, string key)
	{
		List<T> list = GetList<T>(dict, key);
		return list == null ? null : list.ToArray();
	}

	public static T GetValue<T>(this Dictionary<string, object> dict, string key)
	{
		return Read(dict, key, default(T));
	}

	/// <summary>
	/// Reads a name, ignoring case, or a number.
	/// </summary>
	public static T GetEnum<T>(this Dictionary<string, object> dict, string key)
	{
		return Read(dict, key, default(T));
	}

	static T Read<T>(Dictionary<string, object> dict, string key, T def)
	{
		object value;
		if (dict == null || !dict.TryGetValue(key, out value) || value == null)
		{
			return def;
		}
		try
		{
			return To<T>(value);
		}
		catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
		{
			return def;
		}
	}

	static T To<T>(object value)
	{
		return (T)ConvertTo(value, typeof(T));
	}

	static object ConvertTo(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value))
		{
			return value;
		}
		if (type.IsEnum)
		{
			return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value));
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// An id and a size given as "x,y,z" under "size_v3".
	/// </summary>
	public class SizeData
	{
		public int Id;
		public Vector3 Size;

		public SizeData(Dictionary<string, object> data)
		{
			Id = GetInt(data, "id");
			float[] xyz = (GetString(data, "size_v3") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
			Size = xyz.Length == 3 ? new Vector3(xyz[0], xyz[1], xyz[2]) : Vector3.zero;
		}
	}

	/// <summary>
	/// Instantiates prefab under parent, keeping the prefab's local layout and name. An index of 0
	/// or more sets the sibling position; -1 leaves it last.
	/// </summary>
	public static GameObject AddChild(this Transform parent, GameObject prefab, int index = -1)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab, parent, false);
		go.name = prefab.name;
		if (index >= 0)
		{
			go.transform.SetSiblingIndex(index);
		}
		return go;
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		return AddChild(parent.transform, prefab);
	}

	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Vector3 scale)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		go.transform.localScale = scale;
		return go;
	}

	/// <summary>
	/// Searches go and then each parent in turn, active or not.
	/// </summary>
	public static T FindComponentInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// The smallest size that is at least width, else the largest. Sizes run in ascending order.
	/// </summary>
	public static int GetImageHeight(int width, int[] sizes)
	{
		foreach (int size in sizes)
		{
			if (size >= width)
			{
				return size;
			}
		}
		return sizes[sizes.Length - 1];
	}

	/// <summary>
	/// The height text takes in label's font settings when wrapped at width.
	/// </summary>
	public static float GetTextHeight(string text, Text label, float width)
	{
		return label.cachedTextGenerator.GetPreferredHeight(text, label.GetGenerationSettings(new Vector2(width, 0f)));
	}

	public static bool IsCircleOverlapped(Vector3 center1, float radius1, Vector3 center2, float radius2)
	{
		return Vector3.Distance(center1, center2) < radius1 + radius2;
	}

	public static bool Is32BitArchitecture()
	{
		return IntPtr.Size == 4;
	}

	/// <summary>
	/// The platform name the CMS and the asset bundle folders use.
	/// </summary>
	public static string GetPlatformNameForCMS()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
	}

	/// <summary>
	/// Reads a link parameter as MiniJSON would: "3" gives a long, "true" a bool; text that is not
	/// JSON stays a string.
	/// </summary>
	public static object ParseParam(string param)
	{
		return Json.Deserialize(param) ?? param;
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static string CapitalizeFirstLetter(string s)
	{
		return string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);
	}

	/// <summary>
	/// Writes the public fields of obj as JSON.
	/// </summary>
	public static string Serialize<T>(T obj, bool pretty)
	{
		string json = Json.Serialize(obj);
		return pretty ? System.Text.Json.Nodes.JsonNode.Parse(json).ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }) : json;
	}

	/// <summary>
	/// Fills the public fields of a new T, its lists and arrays from JSON; null for text that is not
	/// JSON.
	/// </summary>
	public static T Deserialize<T>(string json)
	{
		return (T)FromJson(Json.Deserialize(json), typeof(T));
	}

	static object FromJson(object value, Type type)
	{
		List<object> list = value as List<object>;
		if (list != null && type != typeof(object))
		{
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			IList result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
			foreach (object item in list)
			{
				result.Add(FromJson(item, element));
			}
			if (!type.IsArray)
			{
				return result;
			}
			Array array = Array.CreateInstance(element, result.Count);
			result.CopyTo(array, 0);
			return array;
		}
		Dictionary<string, object> dict = value as Dictionary<string, object>;
		if (dict != null && !type.IsInstanceOfType(dict))
		{
			// Types without a parameterless constructor are made the way Unity's serializer does.
			object obj = type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				object fieldValue;
				if (dict.TryGetValue(field.Name, out fieldValue))
				{
					field.SetValue(obj, FromJson(fieldValue, field.FieldType));
				}
			}
			return obj;
		}
		return value == null && type.IsValueType ? Activator.CreateInstance(type) : ConvertTo(value, type);
	}

	/// <summary>
	/// A GET URL on the CMS: action, then each parameter escaped into the query.
	/// </summary>
	public static string GetCMSURL(string action, Dictionary<string, string> parameters)
	{
		return CMS_URL + action + "?" + string.Join("&", parameters.Select(p => p.Key + "=" + WWW.EscapeURL(p.Value)).ToArray());
	}

	/// <summary>
	/// Requests url and then calls onDone with the url and the error, which is null on success.
	/// </summary>
	public static void SendCMSResponse(string url, Action<string, string> onDone)
	{
		Timing.RunCoroutine(_SendCMSResponse(url, onDone));
	}

	static IEnumerator<float> _SendCMSResponse(string url, Action<string, string> onDone)
	{
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			yield return Timing.WaitForOneFrame;
		}
		onDone(url, string.IsNullOrEmpty(www.error) ? null : www.error);
	}

	/// <summary>
	/// Posts post to url; onSuccess gets the url and the reply text, onFail the url and the error.
	/// </summary>
	public static IEnumerator SendToCMS(string url, string post, Dictionary<string, string> headers, Action<string, string> onSuccess, Action<string, string> onFail)
	{
		WWW www = new WWW(url, Encoding.UTF8.GetBytes(post), headers);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			onSuccess(url, www.text);
		}
		else
		{
			onFail(url, www.error);
		}
	}
}
