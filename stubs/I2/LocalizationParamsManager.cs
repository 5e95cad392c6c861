// Stands in for I2 Localization's parameter managers: LocalizationParamsManager holds an object's
// {[PARAM]} values for its Localize; RegisterGlobalParameters lists itself in
// LocalizationManager.ParamManagers while enabled, so its values serve every Localize.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        /// <summary>The parameter's value, or null when this manager does not know it.</summary>
        string GetParameterValue(string Param);
    }

    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name, Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();

        public string GetParameterValue(string ParamName)
        {
            foreach (ParamValue param in _Params)
                if (param.Name == ParamName) return param.Value;
            return null;
        }

        /// <summary>With localize the Localize on this GameObject is refreshed.</summary>
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            int index = _Params.FindIndex(p => p.Name == ParamName);
            var param = new ParamValue { Name = ParamName, Value = ParamValue };
            if (index < 0) _Params.Add(param);
            else _Params[index] = param;

            Localize localizeComponent = localize ? GetComponent<Localize>() : null;
            if (localizeComponent != null) localizeComponent.OnLocalize();
        }
    }

    public class RegisterGlobalParameters : MonoBehaviour, ILocalizationParamsManager
    {
        public virtual void OnEnable()
        {
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }
        }

        public virtual void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }

        public virtual string GetParameterValue(string ParamName)
        {
            return null;
        }
    }
}
