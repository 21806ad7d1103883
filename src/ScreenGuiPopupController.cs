/*
 * Hides every registered popup when a finger is lifted, with a short lockout after a request to
 * disable hiding. The state moves from Disabled to Preparing on the next Update. That Update
 * starts a coroutine which sets Enabled after the end of the frame plus 0.1 seconds. Only Enabled
 * lets onFingerUp hide popups. The field starts as Disabled, so the same lockout also applies
 * right after the controller is created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenGuiPopupController : BasicSingleton<ScreenGuiPopupController>
{
    private enum HidingState
    {
        Disabled,
        Preparing,
        Enabled
    }

    private HashSet<ScreenGuiPopup> m_popups = new HashSet<ScreenGuiPopup>();

    private HidingState m_hidingState;

    void OnEnable()
    {
        // OnDisable removes this handler again, but only while the InputManager instance exists.
        InputManager.m_onFingerUpCB += onFingerUp;
    }

    void OnDisable()
    {
        if (BasicSingleton<InputManager>.instance)
        {
            InputManager.m_onFingerUpCB -= onFingerUp;
        }
    }

    void onFingerUp(FingerInput fingerInput)
    {
        if (m_hidingState == HidingState.Enabled)
        {
            hideAllPopups();
        }
    }

    private void Update()
    {
        if (m_hidingState == HidingState.Disabled)
        {
            m_hidingState = HidingState.Preparing;
            // Stopping earlier coroutines means a new lockout restarts the delay instead of
            // running alongside an older one.
            StopAllCoroutines();
            StartCoroutine(resetHidingEnabled());
        }
    }

    IEnumerator resetHidingEnabled(float additionalDelay = 0.1f)
    {
        yield return new WaitForEndOfFrame();
        // Mathf.Abs makes a negative delay wait as long as its positive value, and zero skips the
        // timed wait entirely.
        if (additionalDelay != 0) yield return new WaitForSeconds(Mathf.Abs(additionalDelay));
        m_hidingState = HidingState.Enabled;
    }

    public void hideAllPopupsForGui()
    {
        hideAllPopups();
    }

    public void hideAllPopups(bool disableHidingForSomeTime = false)
    {
        foreach (ScreenGuiPopup popup in m_popups)
        {
            if (popup != null)
            {
                popup.hideScreenGuiPopup();
            }
        }

        if (disableHidingForSomeTime)
        {
            m_hidingState = HidingState.Disabled;
        }
        
        // GUIController is told about every hide request, whether or not hiding is being disabled,
        // and receives the flag.
        GUIController.instance.OnPopupActivity(disableHidingForSomeTime);
    }

    public void disableHidingForSomeTime()
    {
        m_hidingState = HidingState.Disabled;
    }

    public void registerPopup(ScreenGuiPopup popup)
    {
        m_popups.Add(popup);
    }

    public void unregisterPopup(ScreenGuiPopup popup)
    {
        m_popups.Remove(popup);
    }
}
