/*
 * Holds a spawner's name with its disabled and required flags. It is built from values or from a
 * parsed JSON dictionary, where missing keys fall back to an empty name and false. Equals compares
 * all three fields, and CanSendDataToCMS relies on it to detect changes.
 */
using System.Collections.Generic;
using com.dalvalin.space;

namespace com.dalvalin.space
{
	public class SpawnerToolData
	{
		public string spawnerName;
		public bool isDisabled;
		public bool isRequired;

		public SpawnerToolData(string name, bool disabled, bool required)
		{
			spawnerName = name;
			isDisabled = disabled;
			isRequired = required;
		}

		public SpawnerToolData(Dictionary<string, object> dict)
		{
			spawnerName = Util.GetString(dict, "spawnerName", string.Empty);
			isDisabled = Util.GetBool(dict, "isDisabled", false);
			isRequired = Util.GetBool(dict, "isRequired", false);
		}

		public override bool Equals (object obj)
		{
			// The as-cast yields null for null or any other type, so those compare unequal.
			SpawnerToolData targetData = obj as SpawnerToolData;
			if(targetData == null)
				return false;
			else
				return spawnerName == targetData.spawnerName && isDisabled == targetData.isDisabled && isRequired == targetData.isRequired;
		}
	}
}
