/*
 * Holds one locale's translations and exposes them through a static instance set in Awake. On
 * Start they load from Strings/<locale>/Strings.json as a flat JSON object. GetText returns the
 * key itself when there is no instance, no table or no matching entry.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace FendaDex
{
	[ExecuteInEditMode]
	public class TPI18n : MonoBehaviour
	{
		public static TPI18n instance {get; private set;}

		public string locale;
		public Dictionary<string,string> strings;

		public static string GetText(System.String localeKey)
		{
			if(instance == null || instance.strings == null || !instance.strings.ContainsKey(localeKey)) return localeKey;
			return instance.strings[localeKey];
		}

		public string ReadTextFromStreamingAssets(string path, string filename)
		{
			string text = string.Empty;
			//Android bundle is in jar
			WWW reader = new WWW("jar:file://" + Application.dataPath + "!/assets/" + path + filename);
			// Busy-waits on the request, so loading holds up the frame until the file is read.
			while (!reader.isDone) { }
			text = reader.text;

			return text;
		}

		public void LoadStrings()
		{
			string textJSON = ReadTextFromStreamingAssets("Strings/" + locale+ "/", "Strings.json");
			JSONClass root = JSON.Parse(textJSON) as JSONClass;
			strings = new Dictionary<string,string>();
			if(root == null) return;
			foreach(string key in root.GetKeys()){
				strings[key] = root[key];
			}
		}

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			LoadStrings();
		}
	}
}
