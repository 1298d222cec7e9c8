/*
 * Asset that holds a font list, a selected language and atlas languages.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class FontsConfig : ScriptableObject
{
	public List<Font> fonts;

	public string		 selectedLanguage;
	public List<string>	 atlasLanguages;
}
