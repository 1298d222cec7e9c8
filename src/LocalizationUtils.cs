/*
 * Joins a pronoun and a name in the order the current I2 language needs.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class LocalizationUtils {

    private static List<string> _knownOrientalLanguages = new List<string> {
        "Korean",
        "Chinese (Traditional)",
    };

	public static string LocalizedConcatenatePronoun(string pronoun, string name) {

        string currentLanguage = LocalizationManager.CurrentLanguage;

        if(_knownOrientalLanguages.Contains(currentLanguage)) {
            // For languages in the list, the name comes first with no space, as in name + pronoun.
            return string.Format("{0}{1}", name, pronoun);
        }

        // In every other language, the pronoun comes first, then a space, then the name.
        return string.Format("{0} {1}", pronoun, name);
    }
}
