// Stands in for I2 Localization's Localize component and TermsPopup attribute: shows its term's text
// in the current language on the Text beside it, after the callback has had a go at it and the
// {[PARAM]} parameters are filled; refreshed when enabled, when its term is set and when the language
// changes.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty, mTermSecondary = string.Empty;
        /// <summary>The component the text goes to: the Text on this GameObject unless set.</summary>
        public UnityEngine.Object mTarget;
        public EventCallback LocalizeCallBack = new EventCallback();

        /// <summary>The texts being applied, open to the callback and OnLocalizeEvent listeners.</summary>
        public static string MainTranslation, SecondaryTranslation;
        public static Localize CurrentLocalizeComponent;
        public static event Action OnLocalizeEvent;

        static Localize()
        {
            EngineLoop.Resetting += () => { MainTranslation = SecondaryTranslation = null; CurrentLocalizeComponent = null; OnLocalizeEvent = null; };
        }

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        void OnEnable()
        {
            OnLocalize();
        }

        public void SetTerm(string primary)
        {
            SetTerm(primary, null);
        }

        /// <summary>A null term keeps the one set before.</summary>
        public void SetTerm(string primary, string secondary)
        {
            if (primary != null) mTerm = primary;
            if (secondary != null) mTermSecondary = secondary;
            OnLocalize(true);
        }

        /// <summary>Without Force nothing happens while the component is disabled or inactive.</summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
            if (mTarget == null) mTarget = GetComponent<Text>();

            MainTranslation = LocalizationManager.GetTranslation(mTerm);
            SecondaryTranslation = LocalizationManager.GetTranslation(mTermSecondary);
            CurrentLocalizeComponent = this;
            LocalizeCallBack.Execute();
            MainTranslation = LocalizationManager.ApplyLocalizationParams(MainTranslation, gameObject);

            // A missing term leaves the text as it is.
            Text text = mTarget as Text;
            if (text != null && MainTranslation != null) text.text = MainTranslation;
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        /// <summary>
        /// The message sent after the translation is read, by name, to the Target's GameObject. The plug-in's
        /// own EventCallback sits among the project's files (src/I2/Loc), out of this assembly's reach.
        /// </summary>
        [Serializable]
        public class EventCallback
        {
            public MonoBehaviour Target;
            public string MethodName = string.Empty;

            public bool HasCallback()
            {
                return Target != null && !string.IsNullOrEmpty(MethodName);
            }

            public void Execute()
            {
                if (HasCallback()) Target.gameObject.SendMessage(MethodName, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>Marks a string field that holds a term key (an editor popup in the plug-in).</summary>
    public class TermsPopup : PropertyAttribute
    {
        public string Filter { get; private set; }

        public TermsPopup(string filter = "")
        {
            Filter = filter;
        }
    }
}
