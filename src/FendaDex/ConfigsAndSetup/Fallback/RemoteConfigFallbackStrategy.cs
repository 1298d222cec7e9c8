/*
 * Fills gaps in a remote config value with its default. Complement picks the remote string, the
 * default or null from the null, empty and JSON-parse outcomes. For two parsed JSON values it
 * hands off to ComplementObjects, which recursively copies in default keys the remote object
 * lacks. Type mismatches are logged through ThrowTypeMismatch, which only logs, and the default
 * wins.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace FendaDex.ConfigsAndSetup.Fallback
{
  internal static class RemoteConfigFallbackStrategy
  {
    public static string Complement(string remoteValue, string defaultValue)
    {
      if (remoteValue == null)
      {
        return defaultValue;
      }

      // An explicitly empty remote string is returned as is and is not replaced by the default.
      if (remoteValue.Equals(string.Empty))
      {
        return remoteValue;
      }
      
      if (string.IsNullOrEmpty(defaultValue))
      {
        return remoteValue;
      }

      var remoteIsNotJson = false;
      var defaultIsNotJson = false;

      JSONNode defaultNode = null;
      JSONNode remoteNode = null;

      try
      {
        defaultNode = JSONNode.Parse(defaultValue);
      }
      catch
      {
        defaultIsNotJson = true;
      }
      
      try
      {
        remoteNode = JSONNode.Parse(remoteValue);
      }
      catch
      {
        remoteIsNotJson = true;
      }

      if (remoteIsNotJson)
      {
        // Unparseable remote text falls back to the default only if the default itself parses; if
        // neither parses, the result is null.
        return defaultIsNotJson ? null : defaultValue;
      }

      if (defaultIsNotJson)
      {
        return remoteValue;
      }

      var remoteNodeIsNull = remoteNode == null;
      var defaultNodeIsNull = defaultNode == null;

      if (remoteNodeIsNull && defaultNodeIsNull)
      {
        return remoteValue;
      }

      // Exactly one side parsed to null, so this is logged as a mismatch and the default is
      // returned.
      if (remoteNodeIsNull != defaultNodeIsNull)
      {
        ThrowTypeMismatch(remoteValue, defaultValue);

        return defaultValue;
      }

      var complementJson = ComplementObjects(remoteNode, defaultNode);
      
      return complementJson.ToString();
    }

    private static JSONNode ComplementObjects(JSONNode remoteJson, JSONNode defaultJson)
    {
      // Differing node types, e.g. remote "x" against default 5, make the default win for this
      // whole subtree.
      if (remoteJson.GetType() != defaultJson.GetType())
      {
        ThrowTypeMismatch(remoteJson, defaultJson);
        
        return defaultJson;
      }

      var targetNode = remoteJson.AsObject;

      // Non-object nodes of matching type, such as scalars or arrays, are not merged; the remote
      // node is kept whole.
      if (targetNode == null)
      {
        return remoteJson;
      }

      var defaultObject = defaultJson.AsObject;

      var defaultChilds = defaultObject.GetKeys();

      var remoteKeys = new HashSet<string>(targetNode.GetKeys().Cast<string>());
      foreach (string key in defaultChilds)
      {
        // Example: remote {"a":1} with default {"a":2,"b":3} yields {"a":1,"b":3}. "b" is copied
        // in, while "a" recurses and keeps 1.
        if (!remoteKeys.Contains(key))
        {
          targetNode.Add(key, defaultObject[key]);
          continue;
        }

        var targetChildNode = targetNode[key];
        var value = defaultObject[key];

        targetNode[key] = ComplementObjects(targetChildNode, value);
      }

      return targetNode;
    }

    private static void ThrowTypeMismatch(string remoteValue, string defaultValue)
    {
      FenleLix.LogError($"[RemoteConfig] Type mismatch between remote ({remoteValue}) and default ({defaultValue}) values. Using default value.");
    }
  }
}
