/*
 * Passes the confirmation dialog's confirm and cancel presses to the race selection screen,
 * fetched by type from GUIController; that screen fills the two texts with the chosen race.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceConfirmScreen : CWScreen
{
    public Text m_confirmDescriptionText;
    public Text m_confirmButtonText;


    public void onRaceConfirmedButton()
    {
        GUIController.instance.getScreenByType(ScreenType.tutorialRaceSelect, delegate(CWScreen screen)
        {
            (screen as RaceChooseScreen).onRaceConfirmedButton();
        });
    }

    public void onRaceCanceledButton()
    {
        GUIController.instance.getScreenByType(ScreenType.tutorialRaceSelect, delegate (CWScreen screen)
        {
            (screen as RaceChooseScreen).onRaceCanceledButton();
        });
    }
}
