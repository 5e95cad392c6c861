/*
 * Button-friendly wrappers that switch the localization language by name; SetLanguage changes
 * CurrentLanguage only when LocalizationManager reports the language exists, otherwise the current
 * one stays.
 */
using UnityEngine;

namespace I2.Loc
{
    public class Example_ChangeLanguage : MonoBehaviour
    {
        //--[ Methods ]---------------------------------------------------------

        public void SetLanguage_English() { SetLanguage("English"); }
        public void SetLanguage_French() { SetLanguage("French"); }
        public void SetLanguage_Spanish() { SetLanguage("Spanish"); }

        public void SetLanguage(string LangName)
        {
            if (LocalizationManager.HasLanguage(LangName, true, true, true))
                LocalizationManager.CurrentLanguage = LangName;
        }
    }
}
