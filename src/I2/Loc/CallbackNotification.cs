using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
    public class CallbackNotification : MonoBehaviour
    {
        // This method will be called every time a localization is performed on a GameObject containing this script
        public void OnModifyLocalization()
        {
            // Skips objects with no translation, so Replace never runs on null.
            if (string.IsNullOrEmpty(Localize.MainTranslation)) return;

            // This replaces the keyword "{PLAYER_COLOR}" with the value of the term "Color/Red"
            // the resulting color depends on the current language
            string Color = LocalizationManager.GetTranslation("Color/Red");
            // Runs after every localization, so the placeholder follows the term's text in the
            // current language.
            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", Color);
        }
    }
}
