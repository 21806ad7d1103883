/*
 * Base behaviour for popups that hide through an animator trigger. Each instance registers itself
 * with ScreenGuiPopupController in Awake and unregisters when destroyed, so the controller can
 * hide all of them at once.
 */
using UnityEngine;

public class ScreenGuiPopup : MonoBehaviour
{
    protected Animator m_screenGuiPopupAnimator;
    /// <summary>
    /// Hash of the Hide trigger, computed once and shared by every popup; -1 marks it as not yet
    /// computed.
    /// </summary>
    private static int m_hideId = -1;

    public virtual void Awake()
    {
        if (m_hideId == -1)
        {
            m_hideId = Animator.StringToHash("Hide");
        }

        if (m_screenGuiPopupAnimator == null)
        {
            m_screenGuiPopupAnimator = GetComponent<Animator>();
        }

        BasicSingleton<ScreenGuiPopupController>.instance.registerPopup(this);
    }

    public virtual void OnDestroy()
    {
        // Unregistering is skipped when the controller does not exist or the application is
        // quitting.
        if (BasicSingleton<ScreenGuiPopupController>.isCreated() && !Singleton<GameController>.m_appQuit)
        {
            BasicSingleton<ScreenGuiPopupController>.instance.unregisterPopup(this);
        }
    }

    public virtual void hideScreenGuiPopup()
    {
        // The trigger is set only on an active object with an initialized animator; in every other
        // case the call does nothing.
        if (gameObject.activeInHierarchy && m_screenGuiPopupAnimator && m_screenGuiPopupAnimator.isInitialized)
        {
            m_screenGuiPopupAnimator.SetTrigger(m_hideId);
        }
    }
}
