/*
 * Confirm step for switching the interface language. prepareScreenAndShow stores the chosen
 * language in a static field, replaces the settings screen with the confirm screen, and renders
 * the confirm texts in the new language. languageConfirmed then applies that language. Because the
 * field is static, the pending choice is shared by every instance until it is confirmed or
 * rejected as unknown.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ShowLanguageConfirm : MonoBehaviour
{
    public Text[] confirmWindowElements;

    private static string newLanguage = string.Empty;

    public void prepareScreenAndShow(string newLanguage)
    {
        ShowLanguageConfirm.newLanguage = newLanguage;

        // An unknown language clears the choice and returns before any screen changes, so a later
        // confirm does nothing.
        if (!LocalizationManager.HasLanguage(ShowLanguageConfirm.newLanguage))
        {
            Debug.Log("Language " + ShowLanguageConfirm.newLanguage + " does not exist");
            ShowLanguageConfirm.newLanguage = string.Empty;
            return;
        }

        if (GUIController.instance)
        {
            GUIController.instance.hideScreen(ScreenType.settings);
            GUIController.instance.showScreen(ScreenType.languageConfirm);
        }

        foreach (Text textComponent in confirmWindowElements)
        {
            if (!textComponent) continue;

            Localize locComponent = textComponent.GetComponent<Localize>();
            if (!locComponent) continue;

            // Each text that has a Localize component is shown in the pending language rather than
            // the current one, looked up by its term.
            textComponent.text = getTermInSpecificLanguage(locComponent.Term, ShowLanguageConfirm.newLanguage);            
        }
    }

    //Event of confirm button
    public void languageConfirmed()
    {
        // An empty string means no pending choice; the choice is cleared after every confirm.
        if (newLanguage.Length != 0) LocalizationManager.CurrentLanguage = newLanguage;
        newLanguage = string.Empty;
    }

    // Gets the term's translation in the given language
    public static string getTermInSpecificLanguage(string term, string language)
    {
        // Sources are searched in order, and the first one that has both the language and the term
        // supplies the text; a source missing either is skipped. If nothing matches, the result is
        // an empty string.
        foreach (var source in LocalizationManager.Sources)
        {
            int saveLangId = source.GetLanguageIndex(language);
            if (saveLangId >= 0)
            {
                var termData = source.GetTermData(term, false);
                if (termData != null) return termData.Languages[saveLangId];
            }
        }
        return string.Empty;
    }
}
