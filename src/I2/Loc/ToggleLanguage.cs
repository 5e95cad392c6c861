/*
 * Three seconds after Start, and every three seconds after that, advances CurrentLanguage to the
 * next language in LocalizationManager's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class ToggleLanguage : MonoBehaviour
    {
        //--[ Methods ]---------------------------------------------------------

        void Start()
        {
            Invoke("test", 3f);
        }

        void test()
        {
            List<string> langs = LocalizationManager.GetAllLanguages(true);
            int CurLang = langs.IndexOf(LocalizationManager.CurrentLanguage);
            // An unlisted language restarts at index 0; with 3 languages at index 2, (2+1) % 3
            // wraps to 0. An empty list leaves the language unchanged.
            if (CurLang < 0) CurLang = 0;
            else CurLang = (CurLang + 1) % langs.Count;
            if (CurLang < langs.Count) LocalizationManager.CurrentLanguage = langs[CurLang];

            Invoke("test", 3f);
        }
    }
}
