/*
 * Keeps a static string dictionary in a fixed file of "key,value" lines. load reads lines up to
 * the first empty one or the end of the file, and if the file is missing it writes the current
 * entries instead. save rewrites the file with every entry, one per line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class vermanger {
	public static Dictionary<string, string> jsonList = new Dictionary<string, string>();
	public static void load() {
		string filePath = "/storage/emulated/0/json1.json";
		if (!File.Exists(filePath)){
			save();
		}
		else{
			StreamReader streamReader = File.OpenText(filePath);
			while (true){
				string text = streamReader.ReadLine();
				if (string.IsNullOrEmpty(text)){
					break;
				}
				string[] array = text.Split(',');
				if (array != null){
					if (array[0] != "" && array[1] != "") {
						jsonList.Add(array[0], array[1]);
					}
				}
			}
			streamReader.Close();
		}
	}

	public static void save() {
		string path = "/storage/emulated/0/json1.json";
		string text = "";
		foreach (KeyValuePair<string, string> keyValuePair in jsonList){
			text = text + keyValuePair.Key + "," + keyValuePair.Value + "\n";
		}
		File.WriteAllText(path, text);
		Debug.Log("save is over");
	}
}
