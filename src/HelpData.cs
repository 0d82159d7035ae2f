/*
 * Holds one help-screen entry read from a dictionary. Missing keys give a non-header entry with
 * empty strings, and isOpen is not read from data, so it starts false.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpData
{
	public bool isOpen;

	public bool isHeader;
	public string section;
	public string title;
	public string body;

	public HelpData(Dictionary<string, object> dict)
	{
		isHeader = Util.GetBool(dict, "isHeader", false);
		title = Util.GetString(dict, "title", string.Empty);
		body = Util.GetString( dict, "body", string.Empty );

		section = Util.GetString(dict, "section", string.Empty);
	}
}
