// Stand-in for I2 Localization's Localize component (I2.Loc.Localize): shows its term's translation in the Text
// on the same object when first enabled and whenever the language changes.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;
        public string FinalTerm;
        public string FinalSecondaryTerm;
        public string LastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public string SecondaryTerm
        {
            get { return mTermSecondary; }
            set { SetTerm(null, value); }
        }

        void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += onLocalizeEvent;
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= onLocalizeEvent;
        }

        void onLocalizeEvent()
        {
            OnLocalize(false);
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
                FinalTerm = mTerm = primary;
            OnLocalize(true);
        }

        public void SetTerm(string primary, string secondary)
        {
            if (!string.IsNullOrEmpty(primary))
                FinalTerm = mTerm = primary;
            if (!string.IsNullOrEmpty(secondary))
                FinalSecondaryTerm = mTermSecondary = secondary;
            OnLocalize(true);
        }

        // An empty term takes the Text's current text as the term, as the editor does when a component is added.
        public void OnLocalize(bool Force = false)
        {
            if (!Force && !isActiveAndEnabled)
                return;
            if (!Force && LastLocalizedLanguage == LocalizationManager.CurrentLanguage)
                return;
            LastLocalizedLanguage = LocalizationManager.CurrentLanguage;
            Text text = GetComponent<Text>();
            if (string.IsNullOrEmpty(mTerm) && text != null)
                FinalTerm = mTerm = text.text;
            if (string.IsNullOrEmpty(mTerm))
                return;
            FinalTerm = mTerm;
            if (text != null)
                text.text = LocalizationManager.GetTermTranslation(mTerm);
        }
    }
}
