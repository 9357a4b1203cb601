/*
 * Declares the serializable shapes of course entries, their types and their tags. Keeps one shared
 * kejianJson list with two static index fields, and provides helpers that build a file URL and
 * nested folders under Application.persistentDataPath.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[Serializable]
public class usLoadkejian : MonoBehaviour
{
    [Serializable]
    public class json
    {
        public int id;
        public string name;
        public string devType;
        public string type;
        public string packageName;
        public string pic;
        public string scene;
        public string describe;
        public List<Tag> tags;
        public string programname;
        public string ver;
        public string versionContent;
        public string isupdate;
        public int status = -1;
    }
    [Serializable]
    public class Type
    {
        public string title;
        public string pic;
        public int sort;
    }
    [Serializable]
    public class Tag
    {
        public string title;
        public string type;
    }


    public class kejianJson
    {
        public Type[] type;
        public List<json> data = new List<json>();
    }
    /// <summary>
    /// Static, so every instance and caller shares the same loaded list.
    /// </summary>
    public static kejianJson jsonList = new kejianJson();
    public static int currentKejianIndex = 0;
    public static int currentItemIndex = 0;

    public static string getSourcePath()
    {
        return "file://" + Application.persistentDataPath + "/resource";
    }

    public static string CreateDirectoryRecursive(string relativePath)
    {
        // The last segment is treated as a file name and never created, and empty segments from
        // doubled or leading slashes are skipped. For "a/b/c.txt" it creates persistentDataPath/a
        // and persistentDataPath/a/b and returns the latter. An empty string returns
        // persistentDataPath itself.
        string[] path = relativePath.Split('/');

        string fullPath = Application.persistentDataPath;

        for (int i = 0; i < path.Length - 1; i++)
        {

            string folderPath = path[i];

            if (!string.IsNullOrEmpty(folderPath))
            {

                fullPath += "/" + folderPath;

                if (!Directory.Exists(fullPath))
                {

                    Directory.CreateDirectory(fullPath);

                }

            }

        }

        return fullPath;

    }
}
