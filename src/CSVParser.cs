/*
 * Turns a comma-separated text resource into a dictionary of objects. LoadDefinitions reads the
 * rows and treats the first non-blank row as field names. For every later row, LoadNew creates a
 * T, and CopyTable uses reflection to write each cell into the public field named by that column's
 * header. A value's type comes from the field type and from how the text parses, and an empty cell
 * leaves the field at its constructor value.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Reflection;

public class CSVParser
{
    public static Dictionary<string, T> LoadDefinitions<T> (string filename) where T : class
    {
        // Resources.Load looks the name up under a Resources folder. A missing asset logs an error
        // and returns null rather than an empty dictionary, so callers must check for null.
        var textAsset = (TextAsset)Resources.Load (filename);
        if (textAsset == null) {
            Debug.LogError ("no data file: " + filename + " found in Tables directory");
            return null;
        }

        var definitions = new Dictionary<string, T> ();
        // Lines are split only on '\n', and the Trim below also strips a trailing '\r'. Blank
        // lines are skipped, so j ends as the count of real rows packed at the front of columns.
        var lines = textAsset.text.Split (new char[]{ '\n' });
        var columns = new string[lines.Length][];
        var j = 0;
        for (var i = 0; i < lines.Length; ++i) {
            var data = lines [i].Trim ();
            if (string.IsNullOrEmpty (data)) {
                continue;
            }
            columns [j] = data.Split (new []{ ',' });
            for (var k = 0; k < columns [j].Length; ++k) {
                columns [j] [k] = columns [j] [k].Trim ();
            }
            ++j;
        }

        for (var i = 1; i < columns.Length && i < j; ++i) {
            var def = LoadNew<T> (columns [0], columns [i]);
            // The first cell of each row is its key, so a repeated key makes Dictionary.Add throw
            // an ArgumentException.
            definitions.Add (columns [i] [0], def);
        }

        return definitions;
    }

    public static T LoadNew<T> (string[] keys, string[] fields) where T : class
    {
        // Activator.CreateInstance needs T to have a public parameterless constructor.
        var t = Activator.CreateInstance(typeof(T)) as T;
        CopyTable (t, keys, fields);
        return t;
    }

    public static void CopyTable (object target, string[] keys, string[] values)
    {
        var type = target.GetType ();
        for (int i = 0; i < keys.Length && i < values.Length; ++i) {
			if( String.IsNullOrEmpty( values[i] ) ) { continue; }
            if (keys [i] [0] == '(' && keys [i] [keys [i].Length - 1] == ')') {
                // This is an "enum" field
                var enumFieldName = keys [i].Substring (1, keys [i].Length - 2);
                var enumFieldInfo = type.GetField (enumFieldName);
                // A header written as "(kind)" sets the field kind through Enum.Parse, which
                // throws if the cell is not a member name of that field's enum.
                enumFieldInfo.SetValue (target, Enum.Parse (enumFieldInfo.FieldType, values [i]));
            } else {
                //Normal field
                var fieldInfo = type.GetField (keys [i]);
                if (null != fieldInfo) {
					var intValue = 0;
					var floatValue = 1.1f;
                    // A string field takes the cell text as it is. Otherwise the value type comes
                    // from the text: "5" sets an int (or the float it equals), "5.5" a float.
                    if (fieldInfo.FieldType == typeof (string)) {
                        fieldInfo.SetValue (target, values [i]);
                    } else if (int.TryParse (values [i], NumberStyles.Any, CultureInfo.InvariantCulture, out intValue)) {
                        fieldInfo.SetValue (target, Convert.ChangeType (intValue, fieldInfo.FieldType, CultureInfo.InvariantCulture));
                    } else if (float.TryParse (values [i], NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue)) {
                        fieldInfo.SetValue (target, floatValue);
                    } else {
                        fieldInfo.SetValue (target, values [i]);
                    }
                }
            }
        }
    }
}
