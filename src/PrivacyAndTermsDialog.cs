/*
 * Shows a one-time consent dialog: showIfNecessary opens it until acceptance has been stored, and
 * otherwise runs the shared done callback at once.
 */
using UnityEngine;
using System;

public class PrivacyAndTermsDialog : MonoBehaviour
{
    public static Action sm_doneAction = null;
    string key = "PrivacyAndTerms";

    public void onOkClick()
    {
        UserProfile.SetInt(key, 1);
        gameObject.SetActive(false);

        if (sm_doneAction != null)
        {
            sm_doneAction();
        }
    }

    public void onTermsOfServicesClick()
    {
        // Opening the page counts as accepting the terms.
        onOkClick();

        Application.OpenURL("http://www.game-site.example/privacy");
    }

    public void showIfNecessary()
    {
        if (UserProfile.GetInt(key, 0) == 0)
        {
            gameObject.SetActive(true);
        }
        else if (sm_doneAction != null)
        {
            sm_doneAction();
        }
    }
}
