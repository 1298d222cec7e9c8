// Stand-in for I2 Localization's parameters (I2.Loc): ILocalizationParamsManager and the LocalizationParamsManager component filling {[NAME]} in translations.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);

        void SetParameterValue(string Param, string Value, bool localize = true);
    }

    [AddComponentMenu("I2/Localization/Localization Param Manager")]
    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        [SerializeField] public List<ParamValue> _Params = new List<ParamValue>();

        public string GetParameterValue(string ParamName)
        {
            if (_Params != null)
            {
                foreach (var param in _Params)
                {
                    if (param.Name == ParamName)
                    {
                        return param.Value;
                    }
                }
            }
            return null;
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            if (_Params == null)
            {
                _Params = new List<ParamValue>();
            }
            bool found = false;
            for (int i = 0; i < _Params.Count; i++)
            {
                if (_Params[i].Name == ParamName)
                {
                    var param = _Params[i];
                    param.Value = ParamValue;
                    _Params[i] = param;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
            }
            if (localize)
            {
                OnLocalize();
            }
        }

        public void OnLocalize()
        {
            var localize = GetComponent<Localize>();
            if (localize != null)
            {
                localize.OnLocalize(true);
            }
        }
    }
}
