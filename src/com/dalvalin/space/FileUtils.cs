/*
 * Collects the full paths of every file under a folder, by default the app's persistent data
 * folder, by walking its subfolders recursively.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace com.dalvalin.space
{
    public static class FileUtils
    {
        public static List<string> ListAllDataFiles()
        {
            return ListAllDataFiles(Application.persistentDataPath);
        }

        /// <summary>
        /// A folder's own files come before those of its subfolders, depth first. A null or empty
        /// path falls back to persistentDataPath, and a missing folder makes Directory.GetFiles
        /// throw.
        /// </summary>
        public static List<string> ListAllDataFiles(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Application.persistentDataPath;
            }

            List<string> result = new List<string>();

            string[] fileEntries = Directory.GetFiles(path);
            foreach (string fileName in fileEntries)
            {
                result.Add(fileName);
            }

            string[] subPaths = Directory.GetDirectories(path);
            foreach (string subp in subPaths)
            {
                result.AddRange(ListAllDataFiles(subp));
            }

            return result;
        }
    }
}
