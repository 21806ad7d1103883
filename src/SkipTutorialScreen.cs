/*
 * Confirming hides the screen, stops any story dialog and jumps the story to faction selection.
 */
using UnityEngine;

/// <summary>
/// Controller to handle the four quadrants skip tutorial screen
/// </summary>
public class SkipTutorialScreen : CWScreen {

    public void onSkipTutorialConfirm() {
        hide();
        // The tracking step and skip stat are both recorded only if a tracking manager exists.
        if(TrackingManager.instance != null) {
            TrackingManager.instance.TutorialStepCompleted(new TrackingManager.GameStepParams()
            {
                Action = "00_skip_tutorial"
            });
            Singleton<GameStats>.instance.TutorialSkipped();
        }
        StoryDialog.instantStop(null);
        Singleton<StoryController>.instance.SkipToFactionSelect();
    }
}
