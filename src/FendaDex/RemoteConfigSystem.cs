/*
 * Builds the default remote-config table once, from every TextAsset under the Resources folder
 * TPRemoteConfig. Each top-level JSON key is stored with its value serialized back to a JSON
 * string, and later calls return the same dictionary.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace FendaDex
{
  public static class RemoteConfigSystem
  {
    private static Dictionary<string, object> defaultValues;
    public static Dictionary<string, object> GetDefaultValues()
    {
      // Creating the dictionary before loading means the assets are read only on the first call,
      // even if that load finds nothing.
      if (defaultValues == null)
      {
        defaultValues = new Dictionary<string, object>();
      }
      else
      {
        return defaultValues;
      }

      var loadTextAssets = Resources.LoadAll("TPRemoteConfig", typeof(TextAsset));
      if (loadTextAssets == null)
      {
        return defaultValues;
      }

      foreach (var textAssets in loadTextAssets)
      {
        var txtAssets = (TextAsset) textAssets;
        var json = JSON.Parse(txtAssets.text);
        foreach (KeyValuePair<string, JSONNode> keyValuePair in json.AsObject)
        {
          // For a key duplicated across files, the first loaded value stays and the duplicate is
          // logged.
          if (!defaultValues.ContainsKey(keyValuePair.Key))
          {
            defaultValues.Add(keyValuePair.Key, keyValuePair.Value.ToString());
            FenleLix.Log(defaultValues[keyValuePair.Key]);
          }
          else
          {
            string error = "Remote config: key [{0}] is duplicated in default values!";
            FenleLix.LogError(string.Format(error, keyValuePair.Key));
          }
        }
      }

      return defaultValues;
    }
  }
}
