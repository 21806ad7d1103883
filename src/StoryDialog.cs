// CrusaderWars
// StoryDialog.cs
//

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using DarkTonic.MasterAudio;

/// <summary>
/// Shows a story as a sequence of localized dialog lines, each in a left, center or right portrait
/// slot or as full-screen recap text, voiced through MasterAudio sound groups named after each
/// term. The static startStoryDialog entry points fetch the story screen and call
/// startStoryDialogInner, which collects every localization term under "Story/&lt;id&gt;/", filters
/// them by player race, and reads each element's placement and sprite from its term name.
/// showStoryElement and updateTextField display the current element and may start the autoAdvance
/// coroutine, while taps go through onCloseButton. storyFinished clears the shared index and list,
/// hides the screen and raises OnStoryFinished.
/// </summary>
public class StoryDialog : CWScreen,IOnCWScreenEnable
{
    public enum SkipMode
    {
        None,  // only the story dialog host script can dismiss the story dialog
        TyperAndDismiss, // if the text is still typing - then complete it, otherwise switch to the next story element
        DismissOnly, // just switch to the next story element, running typer tweens mess coroutines up
        DismissAllTerms // close the story dialog instantly
    }
    /// <summary>
    /// Static and shared by all instances; startStoryDialogInner resets it to DismissOnly on every
    /// start, so any other mode has to be set after the story has started.
    /// </summary>
    public static SkipMode m_skipMode = SkipMode.DismissOnly;

    // delegates
    public delegate void StoryFinished(GameData.StoryInfo storyInfo);
    /// <summary>
    /// Raised from storyFinished with the queue's storyInfo, also for soundOnly stories and for
    /// stories stopped through instantStop.
    /// </summary>
    public static StoryFinished OnStoryFinished;

    public delegate void StoryAboutToShow(string term);
    /// <summary>
    /// Raised with the next element's full term just before showNextStoryElementIfExists switches
    /// to it; it is not raised for the first element of a story.
    /// </summary>
    public static StoryAboutToShow OnStoryAboutToShow;

    public GameObject m_leftHolder;
    public GameObject m_centerHolder;
    public GameObject m_rightHolder;
    public GameObject m_recapHolder;
    public Image m_leftImage;
    public Image m_centerImage;
    public Image m_rightImage;
    public SlowTyper m_leftText;
    public SlowTyper m_centerText;
    public SlowTyper m_rightText;
    public SlowTyper m_recapText;
    public GameObject m_tapToSkipHolder;
    public CanvasGroup m_darkeningCanvasGroup;

    private PlaySoundResult m_playSoundResult;

    /// <summary>
    /// Seconds an element must have existed, measured from its m_birthTime, before onCloseButton
    /// accepts a tap.
    /// </summary>
    public float m_unskippableTime = 0.5f;

    public Animator m_recapAnimator = null;

    /// <summary>
    /// Index into m_storyElements of the element on screen; -1 means no story is running and makes
    /// showStoryElement and showNextStoryElementIfExists return early.
    /// </summary>
    private int m_currentIndex = -1;

    /// <summary>
    /// The queue being shown; after startStoryDialogInner its storyID has the form
    /// "Story/&lt;id&gt;" with no trailing slash, and it keys the sound group, the build
    /// requirement and the finish callback.
    /// </summary>
    private StoryController.StoryQueue m_storyQueue;
    private enum Placement
    {
        Left,
        Center,
        Right,
        BackgroundRecap
    }
    private class StoryElement
    {
        public StoryElement()
        {
            // Birth time is taken at construction, and all elements of a story are constructed in
            // one pass when the story starts.
            m_birthTime = Time.timeSinceLevelLoad;
            

        }

        public string m_term;
        public string m_spriteName;
        public Placement m_placement = Placement.Center;

        public System.Func<string, string> m_fillparams; //fills params for the dialog string

        /// <summary>
        /// Seconds to wait after typing and voice have ended before advancing; -1 when the queue
        /// gives no times, and any value of 0 or less starts no autoAdvance coroutine.
        /// </summary>
        public float m_autoAdvanceTime;
        public bool m_unskippable;

        public float m_birthTime;

        public float LifeTime { get { return Time.timeSinceLevelLoad - m_birthTime; } }
    }
    private List<StoryElement> m_storyElements;
    private const string m_storyPrefabDirectory = "Prefabs/GUI/Story/";
    private const string m_playerPrefsKey = "StoryShown";

    /// <summary>
    /// Trigger and bool names on m_recapAnimator; they have to match the parameter names in its
    /// animator controller.
    /// </summary>
    private const string m_recapStayVisibleTrigger = "Stay visible";
    private const string m_recapFadeInTrigger = "Fade in";
    private const string m_recapAutoAdvanceBool = "Auto advance";
    private const string m_recapFadeOutTrigger = "Fade out";

    void Start()
    {
    }

    void OnDestroy()
    {
        // The delegates are static, so clearing them here drops handlers that would otherwise
        // outlive this screen.
        OnStoryFinished = null;
        OnStoryAboutToShow = null;
    }


    void OnEnable()
    {
        OnCWScreenEnable();
    }


    public void OnCWScreenEnable()
    {

    }

    public override void onCleanUp()
    {
        base.onCleanUp();
        // Clears the Huge center portrait when the screen is cleaned up.
        Singleton<GameData>.instance.setSpriteIfDifferent(m_centerImage, null, -1, eSpriteSize.Huge);
    }



    public static void startStoryDialog(string storyId, bool forceShowAgain = false, List<float> autoAdvanceTimes = null, bool soundOnly = false, bool unskippable = false)
    {
      // Wraps the plain id and options in a StoryQueue and hands it to the queue overload.
      startStoryDialog(new StoryController.StoryQueue(null)
        {
            storyID = storyId, 
            soundOnly = soundOnly,
            autoAdvanceTimes = autoAdvanceTimes,
        },
        forceShowAgain,
        unskippable);
    }

    public static void startStoryDialog(StoryController.StoryQueue storyId, bool forceShowAgain = false, bool unskippable = false)
    {
        // An empty id returns before the story screen is even requested.
        if (string.IsNullOrEmpty(storyId.storyID))
            return;

        // The story is started inside the callback given to getScreenByType; if the returned
        // screen is not a StoryDialog, nothing is shown.
        GUIController.instance.getScreenByType(ScreenType.story, 
        delegate(CWScreen screen)
        {
            StoryDialog dlg = screen as StoryDialog;
            if (dlg == null)
            {
                return;
            }
            dlg.startStoryDialogInner(storyId,unskippable);

        });
    }

    void startStoryDialogInner(StoryController.StoryQueue storyQueue, bool unskippable)
    {
        // Each start resets the skip mode and hides any element left from a previous story.
        m_skipMode = SkipMode.DismissOnly;
        hideStoryElement();

        m_storyQueue = storyQueue;


        // The id is normalized for the prefix search: "Intro" becomes "Story/Intro/", so the match
        // finds terms inside that folder but not ones such as "Story/Intro2/...".
        if (!m_storyQueue.storyID.StartsWith("Story/"))
        {
            m_storyQueue.storyID = "Story/" + m_storyQueue.storyID;
        }

        if (!m_storyQueue.storyID.EndsWith("/"))
        {
            m_storyQueue.storyID += "/";
        }

        List<string> storyTerms =
            LocalizationManager.GetTermsList().FindAll(s => s.StartsWith(m_storyQueue.storyID));

        // The trailing slash is removed again; later code relies on storyID being "Story/Intro",
        // so that term.Substring(storyID.Length + 1) also skips the slash.
        if (m_storyQueue.storyID.EndsWith("/"))
        {
            m_storyQueue.storyID = m_storyQueue.storyID.Substring(0, m_storyQueue.storyID.Length - 1);
        }

        // Sound-only stories just play the voice group named after the story id. storyFinished
        // runs first because it fades out and nulls m_playSoundResult; calling it afterwards would
        // drop the new result.
        if (m_storyQueue.soundOnly)
        {
            storyFinished();

            MasterAudio.StopBus("voice");
            m_playSoundResult = CWUtil.playSoundGroup(m_storyQueue.storyID);

            return;
        }

        // Terms are sorted as strings, so the element order follows the names, e.g. "1L-..." comes
        // before "2R-...".
        storyTerms.Sort();

        if (m_darkeningCanvasGroup)
        {
            // A transparent background leaves the darkening overlay fully clear; otherwise the
            // overlay is opaque.
            m_darkeningCanvasGroup.alpha =  m_storyQueue.transparentBackground ? 0.0f :  1.0f;
        }

        m_storyElements = new List<StoryElement>();

        // Logs each fill-parameter key that has no matching term; keys are the last path segment
        // of a term, such as "1L-P_Hero".
        foreach (var v in m_storyQueue.fillParams.Where(fp=> !storyTerms.Contains(m_storyQueue.storyID+"/"+fp.Key)))
        {
            Debug.LogError("String parameter filler cannot find dialog "+v.Key+ " in "+m_storyQueue.storyID);
        }

        // With no terms at all, a fallback term is shown so the dialog still opens.
        if (storyTerms.Count == 0)
        {
            storyTerms.Add("Story/DialogNotFound/1L-P_Hero_Story");
            Debug.LogWarningFormat("Story id {0} not found!", m_storyQueue.storyID);
        }
        
        // Race filtering: for each term containing "-P_", every term that shares the text before
        // "-P_" is dropped unless it contains the player's "-X_" race marker. With race letter K
        // and the terms "Story/Intro/1L-P_Hero", "Story/Intro/1L-K_Hero" and
        // "Story/Intro/1L-C_Hero", the prefix "Story/Intro/1L" matches all three and only the
        // "-K_" term remains. Nothing is filtered when there is no player profile.
        var isHeroTermOrDontEndWithX = storyTerms.FindAll(x => x.Contains("-P_"));
        if (isHeroTermOrDontEndWithX!=null && isHeroTermOrDontEndWithX.Count >0 &&  PrefabSingleton<CWPlayer>.instance.m_playerProfile != null)
        {
            int playerRace = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
            string raceValue = string.Format("-{0}_",CWUtil.getRaceName(playerRace)[0]); // -C_ -K_ -W_ -I_

            List<string> termsToExclude = new List<string>(); 
            foreach (var sterms in isHeroTermOrDontEndWithX)
            {
                int splitIdx = sterms.IndexOf("-P_");
                if (splitIdx == -1)
                    continue; 
                var prefix = sterms.Substring(0,splitIdx); //get the prefix to find all terms with the same prefix
                var toCheckTerms = storyTerms.FindAll(x => x.StartsWith(prefix));
                foreach (var tttc in toCheckTerms)
                {
                    if (!tttc.Contains(raceValue)) //contains our -X_ value
                    {
                        termsToExclude.Add(tttc);
                    }
                }
            }
            // A term can be listed here more than once; the first Remove deletes it, and later
            // calls for the same term return false.
            foreach (var tterm in termsToExclude)
            {
                storyTerms.Remove(tterm);
            }
        }

        for (int i = 0; i < storyTerms.Count; ++i)
        {
            string term = storyTerms[i];

            // Terms shorter than the id plus four characters are skipped. With id "Story/Intro"
            // (11 characters) the limit is 15, so "Story/Intro/1L" (14) is skipped while
            // "Story/Intro/1L-P_Hero" is kept.
            if (term.Length < m_storyQueue.storyID.Length + 4)
                continue; // Id%L-terminated terms are terminators

            // termID is the part after the id and its slash, e.g. "1L-P_Hero".
            string termID = term.Substring(m_storyQueue.storyID.Length + 1);

            var storyElement = new StoryElement();
            storyElement.m_term = term;

            // Times are indexed by the count of elements kept so far, so skipped terms use no
            // entry; elements beyond the list get 1 second each.
            var extractedIndex = m_storyElements.Count;
            if (m_storyQueue.autoAdvanceTimes != null)
            {
                if (extractedIndex < m_storyQueue.autoAdvanceTimes.Count)
                {
                    storyElement.m_autoAdvanceTime = m_storyQueue.autoAdvanceTimes[extractedIndex];
                }
                else
                {
                    storyElement.m_autoAdvanceTime = 1.0f;
                }
            }
            else
            {
                storyElement.m_autoAdvanceTime = -1;
            }

            // The fill-parameter function is looked up by the term's last path segment; with no
            // match, m_fillparams stays null.
            m_storyQueue.fillParams.TryGetValue(term.Substring(term.LastIndexOf('/') + 1),
                out storyElement.m_fillparams);

            // The second character of termID picks the slot: "1L-P_Hero" gives 'L' and Left, and
            // any other letter keeps the default Center.
            switch (termID.ToUpper()[1]) // Story/ID/DLG-LuncoT-actor
            {
                case 'L': storyElement.m_placement = Placement.Left; break;
                case 'C': storyElement.m_placement = Placement.Center; break;
                case 'R': storyElement.m_placement = Placement.Right; break;
                case 'B': storyElement.m_placement = Placement.BackgroundRecap; break;
                default: break;
            }

            if (storyElement.m_placement == Placement.BackgroundRecap)
            {
                storyElement.m_unskippable = false; // makes no sense.
            }
            else
            {
                storyElement.m_unskippable = unskippable;
            }

            // dot is the index of the first '-', which separates the slot code from the sprite
            // name; for "1L-P_Hero" it is 2.
            int dot = termID.IndexOf('-');

            // Non-recap elements need a '-' at index 2 or later and a termID of at least four
            // characters; otherwise the term is logged and skipped.
            if (storyElement.m_placement != Placement.BackgroundRecap)
            {
                // there has to be an actor if the element placement is not BacgkroundRecap
                if (dot < 2 || termID.Length < 4)
                {
                    Debug.LogErrorFormat(
                        "Story term {0} has no actor specified. This is allowed only with BackgroundRecap displays.",
                        storyElement.m_term);
                    continue; // skip this one
                }
            }

            // The sprite name is everything after the '-', e.g. "P_Hero"; a recap term with no '-'
            // gets its whole termID because dot is -1.
            storyElement.m_spriteName = termID.Substring(dot + 1);

            m_storyElements.Add(storyElement);
        }

        // Starts at the first element; if every term was skipped, showStoryElement finishes the
        // story at once.
        m_currentIndex = 0;
        show();
        showStoryElement();
    }

    void showNextStoryElementIfExists()
    {
        if (m_currentIndex < 0 || m_storyElements == null)
            return;

        // Advances only while a next element exists; after the last element the story finishes.
        if (m_currentIndex + 1 < m_storyElements.Count)
        {
            var current = m_storyElements[m_currentIndex];
            var next =  m_storyElements[m_currentIndex + 1];

            if (OnStoryAboutToShow != null)
            {
                OnStoryAboutToShow(next.m_term);
            }
            // Avoid tweenin if the next element is exactly the same as the current one
            bool soft = current.m_placement == next.m_placement
                        && current.m_spriteName == next.m_spriteName
                        && current.m_placement != Placement.BackgroundRecap; // unless it is the recap screen where it feels correct to overwrite it;

            if (soft)
            {
                current.m_birthTime = Time.timeSinceLevelLoad;
            }
            hideStoryElement();

            ++m_currentIndex;
            showStoryElement();
        }
        else
        {
            storyFinished();
        }
    }

    void hideStoryElement()
    {
        // Completes any running typing on the three portrait texts before their holders are
        // hidden; the recap typer is left as it is.
        m_leftText.skipTyping();
        m_centerText.skipTyping();
        m_rightText.skipTyping();
        m_leftHolder.gameObject.SetActive(false);
        m_centerHolder.gameObject.SetActive(false);
        m_rightHolder.gameObject.SetActive(false);
        m_recapHolder.gameObject.SetActive(false);
    }

    void showStoryElement()
    {
        if (m_currentIndex < 0 || m_storyElements == null)
            return;

        // An index past the end finishes the story, which also covers an empty element list.
        if (m_currentIndex >= m_storyElements.Count)
        {
            storyFinished();
            return;
        }

        var element = m_storyElements[m_currentIndex];

        // An element without a sprite name or term ends the whole story instead of showing a
        // broken entry.
        if (string.IsNullOrEmpty(element.m_spriteName) || string.IsNullOrEmpty(element.m_term ))
        {
            Debug.LogErrorFormat("Story fatal error: element #{1} of id {0} prefab or term is empty!", m_storyQueue, m_currentIndex);
            storyFinished();
            return;
        }

        // Only the holder that matches the element's placement is active.
        m_leftHolder.gameObject.SetActive(element.m_placement == Placement.Left);
        m_centerHolder.gameObject.SetActive(element.m_placement == Placement.Center);
        m_rightHolder.gameObject.SetActive(element.m_placement == Placement.Right);
        m_recapHolder.gameObject.SetActive(element.m_placement == Placement.BackgroundRecap);

        // The tap-to-skip hint appears only for terms in the "DLG 3.1" or "DLG 3.4" folders.
        m_tapToSkipHolder.SetActive(element.m_term.Contains("/DLG 3.1/") || element.m_term.Contains("/DLG 3.4/"));
        // The animator's auto-advance bool is set only for recap elements whose time is exactly 0;
        // updateTextField starts no coroutine for those.
        m_recapAnimator.SetBool(m_recapAutoAdvanceBool, element.m_placement == Placement.BackgroundRecap &&
                                                        element.m_autoAdvanceTime == 0.0f);
        // Fade-out and hide triggers left from the previous element are reset so they do not fire
        // for this one.
        m_recapAnimator.ResetTrigger(m_recapFadeOutTrigger);
        m_recapAnimator.ResetTrigger("Hide Dialog");

        // Recap elements fade the recap layer in, while other elements keep it visible and show
        // the dialog.
        if(element.m_placement == Placement.BackgroundRecap)
        {
          m_recapAnimator.ResetTrigger(m_recapStayVisibleTrigger);
          m_recapAnimator.SetTrigger(m_recapFadeInTrigger);
        }
        else
        {
          m_recapAnimator.ResetTrigger(m_recapFadeInTrigger);
          m_recapAnimator.SetTrigger(m_recapStayVisibleTrigger);
          m_recapAnimator.SetTrigger("Show Dialog");
        }
           

        // Recap elements have no portrait; the left and right slots use Big sprites and the center
        // slot uses Huge.
        switch (element.m_placement)
        {
            case Placement.Left: Singleton<GameData>.instance.setSpriteIfDifferent(m_leftImage, element.m_spriteName, -1, eSpriteSize.Big); break;
            case Placement.Center: Singleton<GameData>.instance.setSpriteIfDifferent(m_centerImage, element.m_spriteName, -1, eSpriteSize.Huge); break;
            case Placement.Right: Singleton<GameData>.instance.setSpriteIfDifferent(m_rightImage, element.m_spriteName, -1, eSpriteSize.Big); break;
            default: break;
        }

        updateTextField(element);
    }
    System.Collections.IEnumerator autoAdvance(float autoAdvanceTime)
    {
        // Waits 0.1 s, then until no typer is typing, then until the voice line stops, then
        // autoAdvanceTime seconds. With a time of 2, advancing starts 2 s after both typing and
        // voice have ended, and never sooner than 2.1 s after the coroutine starts.
        yield return new WaitForSeconds(0.1f);
        
        yield return new WaitUntil(() => !(m_leftText.isTypingInProgress() || m_centerText.isTypingInProgress() || m_rightText.isTypingInProgress() || m_recapText.isTypingInProgress()));

        if (m_playSoundResult != null && m_playSoundResult.ActingVariation != null)
        {
            yield return new WaitWhile( () => m_playSoundResult.ActingVariation.IsPlaying);
        }

        yield return new WaitForSeconds(autoAdvanceTime);

        // With an animator present, the coroutine only sets the fade-out or hide trigger and
        // leaves the advance to the end of the animation; only without m_recapAnimator does it
        // advance directly.
        if (m_storyElements[m_currentIndex].m_placement == Placement.BackgroundRecap && m_recapAnimator)
        {
          m_recapAnimator.SetTrigger(m_recapFadeOutTrigger);
        }else if(m_storyElements[m_currentIndex].m_placement != Placement.BackgroundRecap && m_recapAnimator)
        {
          m_recapAnimator.SetTrigger("Hide Dialog");
        }
        else
        {
          showNextStoryElementIfExists();
        }
    }


    void updateTextField(StoryElement element)
    {
        // Fades out the previous voice line, stops anything left on the voice bus, then plays the
        // sound group named after the term; the typer receives the result.
        if (m_playSoundResult != null && m_playSoundResult.ActingVariation != null)
        {
            m_playSoundResult.ActingVariation.FadeOutNow(0.1f);
        }

        MasterAudio.StopBus("voice");
        m_playSoundResult = CWUtil.playSoundGroup(element.m_term);
                
        

        // The shown text is the term's translation, passed through the element's fill-parameter
        // function when it has one.
        string textToSet = LocalizationManager.GetTermTranslation(element.m_term);

        if (element.m_fillparams!=null)
        {
            textToSet = element.m_fillparams(textToSet);
        }

        switch (element.m_placement)
        {
            case Placement.Left: m_leftText.setText(textToSet, m_playSoundResult); break;
            case Placement.Center: m_centerText.setText(textToSet, m_playSoundResult); break;
            case Placement.Right: m_rightText.setText(textToSet, m_playSoundResult); break;
            // The recap text gets false as its third argument; onFadeInFinished later calls resume
            // on it.
            case Placement.BackgroundRecap: m_recapText.setText(textToSet, m_playSoundResult, false); break;
            default: break;
        }

        // Stops the previous element's autoAdvance so that it cannot advance this element; a new
        // one starts only for a positive time.
        StopAllCoroutines();
        if (element.m_autoAdvanceTime > 0.0f)
        {
            StartCoroutine(autoAdvance(element.m_autoAdvanceTime));
        }
    }

    void storyFinished()
    {
        // Do the purchase of this story (most of times it will be that the user aren't able to use the item/quest)
        var buildingAvailability = Singleton<GameData>.instance.getBuildRequirement(m_storyQueue.storyID, 1);

        // A build requirement keyed by the story id is purchased with -1 only when it is not null
        // or zero.
        if (!EconomyData.isNullOrZero(buildingAvailability))
        {
            buildingAvailability.purchase(-1, CWPlayer.Resource_Origination.DoNotReport);
        }

        // With the index at -1 and the list null, isStoryInProgress is false and showStoryElement
        // and showNextStoryElementIfExists return early.
        m_currentIndex = -1;
        m_storyElements = null;

        if (m_playSoundResult != null)
        {
            if (m_playSoundResult.ActingVariation != null)
                m_playSoundResult.ActingVariation.FadeOutNow(0.1f);
            m_playSoundResult = null;
        }

        hide();
        if (OnStoryFinished != null)
        {
            OnStoryFinished(m_storyQueue.storyInfo);
        }
    }

    bool isPlaying(string name)
    {
        // Returns true when the current state on any animator layer has the given name.
        for(int i = 0;i < m_recapAnimator.layerCount;i++)
        {
          if(m_recapAnimator.GetCurrentAnimatorStateInfo(i).IsName(name))
          {
            return true;
          }
        }
        return false;
    }



    ////////////////////////////////////////
    // Button Callbacks
    ////////////////////////////////////////

    public void onCloseButton()
    {
        // the current element can't skipped
        var currentElement = m_storyElements[m_currentIndex];
        // Taps are ignored for unskippable elements, in skip mode None and during the first
        // m_unskippableTime seconds. With the default of 0.5 s, a tap at 0.3 s does nothing.
        if (m_storyElements[m_currentIndex].m_unskippable || m_skipMode == SkipMode.None || m_storyElements[m_currentIndex].LifeTime < m_unskippableTime)
            return;

        // After the guard above this condition always holds, so every accepted tap cancels a
        // pending autoAdvance.
        if (!currentElement.m_unskippable && m_skipMode != SkipMode.None)
        {
            StopAllCoroutines();
        }
        // For the same reason hide starts out true for every accepted tap, and the branches below
        // may clear it.
        bool hide = m_skipMode != SkipMode.None || currentElement.m_autoAdvanceTime > 0;

        // TyperAndDismiss first completes any typing that is still running and advances only when
        // nothing was typing.
        if (m_skipMode == SkipMode.TyperAndDismiss)
        {
            // complete typer 
            if (m_leftText.isTypingInProgress())
            {
                m_leftText.skipTyping();
                hide = false;
            }
            if (m_centerText.isTypingInProgress())
            {
                m_centerText.skipTyping();
                hide = false;
            }
            if (m_rightText.isTypingInProgress())
            {
                m_rightText.skipTyping();
                hide = false;
            }
            // A typing recap is completed, and its fade-out trigger is set, plus the hide trigger
            // unless the disappear animation is already playing.
            if (m_recapText.isTypingInProgress())
            {
                m_recapText.skipTyping();
                m_recapAnimator.SetTrigger(m_recapFadeOutTrigger);
                if(!isPlaying("Story_Dialog_Disappear")) // Only trigger HideDialog when the dialogue is not playing its disappearing animation
                {
                  m_recapAnimator.SetTrigger("Hide Dialog");
                }
                hide = false;
            }
        }
        else if (currentElement.m_placement == Placement.BackgroundRecap)
        {
            m_recapAnimator.SetTrigger(m_recapFadeOutTrigger);
            hide = false; // auto advance triggers when the animation ends
        }
        else
        {
            if(!isPlaying("Story_Dialog_Disappear")) // Only trigger HideDialog when the dialogue is not playing its disappearing animation
            {
              m_recapAnimator.SetTrigger("Hide Dialog");
            }

            hide = false; // auto advance triggers when the animation ends
        }

        // Only TyperAndDismiss with no running typing gets here with hide still true, and it then
        // shows the next element or finishes after the last one.
        if (hide)
        {
            if (m_skipMode == SkipMode.DismissAllTerms)
            {
                storyFinished();
            }
            else
            {
                showNextStoryElementIfExists();
            }
        }
    }

    public void onFadeInFinished()
    {
        // An index past the end finishes the story; otherwise a recap element's paused typer is
        // resumed.
        if (m_currentIndex >= m_storyElements.Count)
        {
            storyFinished();
            return;
        }

        var element = m_storyElements[m_currentIndex];
        if (element != null && element.m_placement == Placement.BackgroundRecap)
        {
            m_recapText.resume();
        }
    }

    public bool isStoryInProgress()
    {
        // A story counts as running while an element list with at least one entry exists;
        // storyFinished sets the list to null.
        return m_storyElements != null && m_storyElements.Count != 0;
    }

    /// <summary>
    /// Makes sure the the story will be finished instantly and the callbacks will be finished instantly.
    /// </summary>
    public static void instantStop(System.Action callback)
    {
        // When the story screen is not loaded, there is nothing to stop, and the callback runs
        // directly.
        if (GUIController.instance.isScreenLoaded(ScreenType.story))
        {
            GUIController.instance.getScreenByType(ScreenType.story, delegate (CWScreen screen) 
            {
                if ((screen as StoryDialog).isStoryInProgress())
                {
                    (screen as StoryDialog).StopAllCoroutines(); //prevents auto advance to check the element to continue
                    (screen as StoryDialog).storyFinished(); // avoids callback interaction from StoryComplete to avoid infinite loop
                }

                if (callback != null)
                {
                    callback();
                }
            });
        }
        else if (callback != null)
        {
            callback();
        }
    }
}
