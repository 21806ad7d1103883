/*
 * Drives the opening sequence: an optional background recap story, then a situation intro of
 * animation, sound and three dialogs, then a hand-off to GameController. m_situationState tracks
 * progress through the situation intro. The public onDialogNShouldShow and fade-in methods move it
 * forward, and each finished story restarts nudgeSituationIntroAfterTime, which acts on that
 * state. Story event handlers are added when a phase starts and removed when it ends or the player
 * skips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class IntroController : Singleton<IntroController> 
{
	[Header("Situation intro")]
	public Animation m_situationIntroAnimation;
	/// <summary>
	/// Start is set on entry, each DialogN by the matching onDialogNShouldShow, and Finish by the
	/// nudge that follows dialog 3.
	/// </summary>
	private enum SituationState{
		None,
		Start,
		Dialog1,
		Dialog2,
		Part2,
		Dialog3,
		Finish
	}
	private SituationState m_situationState;

	[Header("Debug (default: all on)")]
	public bool m_startIntroNow = true;
	public bool m_enableBackgroundRecap = true;
	public bool m_enableSituationIntro = true;
	public bool m_goToPlanetWhenFinished = true;

	void Update () 
	{
		if (m_startIntroNow)
		{
			// The flag is cleared before starting so the intro runs once; setting it true again in
			// the inspector restarts it.
			m_startIntroNow = false;
			startIntro();
		}
	}
	
	public void startIntro()
	{
		PSLog.Game.N("Starting Intro.");
		if (GUIController.instance) GUIController.instance.hideAllScreens();

		// The recap takes priority, and its end always chains into the situation intro, even when
		// m_enableSituationIntro is off. If both flags are off, nothing plays but the tutorial is
		// still initialised.
		if (m_enableBackgroundRecap) startBackgroundRecap();
		else if (m_enableSituationIntro) startSituationIntro();

        GameStats.instance.InitTutorial();
	}

	void startBackgroundRecap()
	{
		PSLog.Game.N("Starting Background Recap.");
        StoryDialog.startStoryDialog("BackgroundRecap", true, new List<float> { 5f, 5f }, false, false);
        StoryDialog.m_skipMode = StoryDialog.SkipMode.DismissOnly;
        // Both handlers are removed again in onBackgroundRecapEnded or skipButtonClicked.
        StoryDialog.OnStoryFinished += onBackgroundRecapEnded;
		StoryDialog.OnStoryAboutToShow += onBackgroundRecapStoryWillShow;
	}

	public void onBackgroundRecapStoryWillShow (string term) {
		// Starts the rumble when a recap line whose term contains 3B- is about to show.
		// startSituationIntro checks for this so the rumble is not doubled.
		if (term.Contains("3B-"))
		{
			CWUtil.playSoundGroup("Intro/Galaxy rumble");
		}
	}

	public void onBackgroundRecapEnded(GameData.StoryInfo storyId)
	{
		StoryDialog.OnStoryFinished -= onBackgroundRecapEnded;
		StoryDialog.OnStoryAboutToShow -= onBackgroundRecapStoryWillShow;
		PSLog.Game.N("Finished Recap.");

		// Invoke finds the method by name, so renaming startSituationIntro breaks this chain
		// without a compile error.
		Invoke("startSituationIntro", 0.01f);
	}

	void startSituationIntro()
	{
		PSLog.Game.N("Starting Situation Intro.");
        StoryDialog.OnStoryFinished += onSituationIntroStoryFinished; 
		
		m_situationState = SituationState.Start;
		if (m_situationIntroAnimation) m_situationIntroAnimation.Play("fade_in");

		MasterAudioGroup soundGroup = MasterAudio.GrabGroup("Intro/Galaxy rumble");
		// The rumble starts only if the group exists and has no active voices. If the recap's 3B-
		// line already started it, this step is skipped.
		if (soundGroup != null && soundGroup.ActiveVoices == 0)
		{
			CWUtil.playSoundGroup("Intro/Galaxy rumble");
		}

		// In Start state this first nudge only logs; later nudges come from
		// onSituationIntroStoryFinished.
		StartCoroutine(nudgeSituationIntroAfterTime());

        if (TrackingManager.instance)
            TrackingManager.instance.TutorialStepCompleted(new TrackingManager.GameStepParams
            {
                Action = "02_cinematic_space",
            });
	}

	public void onSituationIntroFadeinFinsihed()
	{
		if (m_situationIntroAnimation) m_situationIntroAnimation.Play("Intro_ship_flyin");
	}

	public void onSituationIntroStoryFinished(GameData.StoryInfo storyId)
	{
		// Stops any nudge still waiting from an earlier finish, so only one acts on the current
		// state.
		StopAllCoroutines();
		StartCoroutine(nudgeSituationIntroAfterTime());
	}

	IEnumerator nudgeSituationIntroAfterTime()
	{
		PSLog.Game.N("Situation Intro nudge called at {0} while state is {1}", Time.time, m_situationState.ToString());
		StoryController.StoryQueue storyQueue = new StoryController.StoryQueue();
		storyQueue.transparentBackground = true;

		// Only Dialog2 and Dialog3 act. After dialog 2 ends, dialog 3 shows 0.8 s later. After
		// dialog 3 ends, the scene fades out 0.7 s later and the state becomes Finish. Other
		// states only log.
		switch(m_situationState)
		{
		case SituationState.Start:
			break;
		case SituationState.Dialog1:
			break;
		case SituationState.Dialog2:
			yield return new WaitForSeconds(0.8f);
		    onDialog3ShouldShow();
			break;
		case SituationState.Dialog3:
			yield return new WaitForSeconds(0.7f);
			
			if (m_situationIntroAnimation) m_situationIntroAnimation.Play("fade_out");
			// Both sound loops fade over 2 seconds alongside the fade_out animation.
			MasterAudio.FadeOutAllOfSound("Intro/Galaxy rumble", 2f);
			MasterAudio.FadeOutAllOfSound("Intro/layers/loop", 2f);
			m_situationState = SituationState.Finish;
			break;
		case SituationState.Finish:
			break;
		}

		PSLog.Game.N("Situation Intro nudge ended at {0} while state became {1}", Time.time, m_situationState.ToString());
    }

    public void onDialog1ShouldShow()
    {
        PSLog.Game.N("Situation Intro showing dialog 1 at {0}", Time.time);
        var storyQueue = new StoryController.StoryQueue
        {
            transparentBackground = true,
            storyID = "DLG 3.1",
            autoAdvanceTimes = new List<float>(new[] { 1f })
        };

        StoryDialog.startStoryDialog(storyQueue, false, false);
		StoryDialog.m_skipMode = StoryDialog.SkipMode.DismissOnly;
		// State is set after showing, so the nudge that runs when this dialog finishes sees
		// Dialog1 and does nothing.
		m_situationState = SituationState.Dialog1;
    }

    public void onDialog2ShouldShow()
    {
        PSLog.Game.N("Situation Intro showing dialog 2 at {0}", Time.time);
		// Cross-fades to the ship loop at full weight over 0.2 seconds.
		if (m_situationIntroAnimation) m_situationIntroAnimation.Blend("Intro_ship_loop", 1, 0.2f);
        var storyQueue = new StoryController.StoryQueue
        {
            transparentBackground = true,
            storyID = "DLG 3.2",
            autoAdvanceTimes = new List<float>(new [] {1f})
        };
        StoryDialog.startStoryDialog(storyQueue, false, false);
        StoryDialog.m_skipMode = StoryDialog.SkipMode.DismissOnly; 
        // Dialog2 makes the next story finish schedule dialog 3.
        m_situationState = SituationState.Dialog2;
    }


    public void onDialog3ShouldShow()
    {
        PSLog.Game.N("Situation Intro showing dialog 3 at {0}", Time.time);
        var storyQueue = new StoryController.StoryQueue
        {
            transparentBackground = true,
            storyID = "DLG 3.3",
            autoAdvanceTimes = new List<float>(new[] { 1f })
        };

        StoryDialog.startStoryDialog(storyQueue, false, false);
        StoryDialog.m_skipMode = StoryDialog.SkipMode.DismissOnly;
        // Dialog3 makes the next story finish fade out the scene.
        m_situationState = SituationState.Dialog3;
    }

    public void onSituationIntroEnded()
    {
        PSLog.Game.N("Situation Intro ended at {0}", Time.time);
        // Removes the situation handler before finishing; skipButtonClicked does this removal
        // itself.
        StoryDialog.OnStoryFinished -= onSituationIntroStoryFinished;
        finishIntro();
    }

	public void finishIntro()
	{
        PSLog.Game.N("Finished intro, loading home base.");
        // With m_goToPlanetWhenFinished off, the intro ends without notifying GameController.
        if (m_goToPlanetWhenFinished) Singleton<GameController>.instance.introFinished();
    }

	public void skipButtonClicked()
	{
        if (TrackingManager.instance)
            TrackingManager.instance.TutorialStepCompleted(new TrackingManager.GameStepParams
            {
                Action = "00_skip_intro",
            });

        MasterAudio.StopAllOfSound("Intro/Galaxy rumble");
		MasterAudio.StopAllOfSound("Intro/layers/loop");

		// Removing a handler that was never added has no effect, so all three are removed
		// whichever phase is running.
		StoryDialog.OnStoryFinished -= onBackgroundRecapEnded;
		StoryDialog.OnStoryAboutToShow -= onBackgroundRecapStoryWillShow;
		StoryDialog.OnStoryFinished -= onSituationIntroStoryFinished;

		// finishIntro is passed to instantStop as a callback rather than called directly.
		StoryDialog.instantStop(finishIntro);
	}
}
