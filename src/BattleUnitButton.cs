/*
 * Drives one battle bar button that stands for either a troop or a weaponry slot. refresh reads
 * costs, action points and readiness from BattleController, picks one of four display states and
 * assigns it through the state setter, which fires the matching animator trigger, shows the corner
 * image and sets canvas group interactivity. In tutorial mode a UIElementModifier on a child can
 * force the disabled look, both in refresh and in the state getter. onClick marks this button as
 * selected on BattleScreenController and passes the slot index to PlayfieldPlayerController. Awake
 * fills unassigned text and image fields from named children.
 */
using UnityEngine;
using UnityEngine.UI;
using Meta.Numerics;

public class BattleUnitButton : MonoBehaviour
{
    public Text amountText;
	public GameObject deployCostHolder;
    public Text deployCostText;
    public Image unitImage;
    public Image cornerImage;
    public Image backgroundImage;
    public Sprite heroWeaponrySprite;
    public Image enabledSelectedImage;
    public Sprite heroWeaponryHighlightedSprite;
    public CanvasGroup canvasGroup;

    /// <summary>
    /// refresh checks troop before weaponry, so a troop wins when both are set, while onClick
    /// notifies both.
    /// </summary>
    public BattleTroop troop;
    public Weaponry weaponry;

    public enum BattleButtonState
    {
        Invalid,
        DisabledNormal,
        DisabledSelected,
        EnabledNormal,
        EnabledSelected
    }
    /// <summary>
    /// Starting at Invalid makes the first real assignment differ, so the setter's animator, corner
    /// and canvas group updates always run once.
    /// </summary>
    private BattleButtonState m_state = BattleButtonState.Invalid;
    public BattleButtonState state
    {
        get
        {
            // Only the reported value is changed here; m_state keeps the enabled state, so the
            // tutorial override disappears when the modifier is re-enabled.
            if (StoryController.instance.isInTutorialMode())
            {
                UIElementModifier uiElementModifier = GetComponentInChildren<UIElementModifier>();
                if (uiElementModifier != null && !uiElementModifier.m_enable)
                {
                    if (m_state == BattleButtonState.EnabledNormal)
                    {
                        return BattleButtonState.DisabledNormal;
                    }
                    else if (m_state == BattleButtonState.EnabledSelected)
                    {
                        return BattleButtonState.DisabledSelected;
                    }
                }
            }
            return m_state;
        }
        set
        {
            if (m_state != value)
            {
                m_state = value;

                if (m_buttonAnimator)
                {
                    // Animator triggers stay set until consumed, so every other state trigger is
                    // reset to keep a stale one from firing a later transition.
                    foreach (BattleButtonState val in System.Enum.GetValues(typeof(BattleButtonState)))
                    {
                        if (val == BattleButtonState.Invalid)
                        {
                            continue;
                        }

                        if (val == m_state)
                        {
                            m_buttonAnimator.SetTrigger(val.ToString());
                        }
                        else
                        {
                            m_buttonAnimator.ResetTrigger(val.ToString());
                        }
                    }
                }

                if (cornerImage != null)
                {
                    cornerImage.enabled = m_state == BattleButtonState.DisabledSelected || m_state == BattleButtonState.EnabledSelected;
                }

                if (canvasGroup)
                {
                    // This reads the getter, not m_state, so a tutorial-disabled troop button is
                    // not interactable, while a weaponry button stays interactable in every state.
                    canvasGroup.interactable = weaponry != null || state == BattleButtonState.EnabledNormal || state == BattleButtonState.EnabledSelected;
                }
            }
        }
    }

    [SerializeField]private Animator m_buttonAnimator;
    /// <summary>
    /// Slot index passed to BattleController and PlayfieldPlayerController; it starts at -1.
    /// </summary>
    public int buttonIndexForBattleController = -1;

    public void refresh(bool isSelected, bool flashNewlyActivatedButton = false)
    {
        bool isEnabled = false;
        // Both flags start from the caller's request; the troop branch clears them, and the
        // weaponry branch keeps each one only on a matching state change.
        bool displayDisabledSFX = flashNewlyActivatedButton;
        int deployCost = 0;
        if (troop != null)
        {
            deployCost = troop.getDeployCost();
            flashNewlyActivatedButton = false;
            displayDisabledSFX = false;
            if (amountText)
            {
                // Shown with an "x" prefix, for example "x4".
                amountText.text = "x" + troop.getActiveUnitCount();
            }

            if (deployCostText)
            {
                deployCostText.text = deployCost.ToString();
            }

            // With 5 action points and a cost of 3, an undeployed troop is enabled; once deployed
            // it stays disabled whatever the points.
            isEnabled = !troop.m_deployed && (BattleController.instance.m_calculatedActionPoints >= deployCost);

            if (deployCostHolder)
            {
                // The cost badge hides after deployment or when the cost is zero.
                deployCostHolder.SetActive(!troop.m_deployed && deployCost > 0);
            }
        }
        else if (weaponry != null)
        {
            deployCost = BattleController.instance.getWeaponryDeployCost(buttonIndexForBattleController);
            if (deployCostText)
            {
                deployCostText.text = deployCost.ToString();
            }

            isEnabled = BattleController.instance.m_calculatedActionPoints >= deployCost && BattleController.instance.isWeaponryReady(buttonIndexForBattleController);
            if (weaponry.m_isHeroWeaponry)
            {
                // Hero weaponry also needs an active hero.
                isEnabled = isEnabled && BattleController.instance.isHeroActive();
            }

            // Flash only on a disabled-to-enabled change: with 5 points, cost 3, ready weaponry
            // and a previous DisabledNormal state, the flag stays true and the active sound plays.
            flashNewlyActivatedButton = flashNewlyActivatedButton && isEnabled && (m_state == BattleButtonState.DisabledNormal || m_state == BattleButtonState.DisabledSelected);
            // The disabled sound plays only when a previously enabled weaponry button becomes
            // disabled.
            displayDisabledSFX = displayDisabledSFX && !isEnabled && (m_state == BattleButtonState.EnabledNormal || m_state == BattleButtonState.EnabledSelected);

            if (deployCostHolder)
            {
                deployCostHolder.SetActive(deployCost > 0);
            }
        }

        // When the animator is inactive, another GUI refresh is requested through the shared flag.
        if (m_buttonAnimator && !m_buttonAnimator.isActiveAndEnabled)
        {
            BattleScreenController.requestGuiRefresh = true;
        }

		bool isUIElementDisabled = false;
        if (StoryController.instance.isInTutorialMode())
        {
            UIElementModifier uiElementModifier = GetComponentInChildren<UIElementModifier>();
            if (uiElementModifier != null)
            {
                isUIElementDisabled = !uiElementModifier.m_enable;
            }
        }
        if (isUIElementDisabled)
        {
            state = isSelected ? BattleButtonState.DisabledSelected : BattleButtonState.DisabledNormal;
        }
        else
        {
            // Enabled and selected flags map one-to-one onto the four non-Invalid states.
            state = isEnabled ? (isSelected ? BattleButtonState.EnabledSelected : BattleButtonState.EnabledNormal) : (isSelected ? BattleButtonState.DisabledSelected : BattleButtonState.DisabledNormal);
        }

        if (flashNewlyActivatedButton && m_buttonAnimator)
        {
            m_buttonAnimator.SetTrigger("Flash");
            CWUtil.playSoundGroup("GUI/Battle/AbilityIsActive");
        }

        if (displayDisabledSFX)
        {
            CWUtil.playSoundGroup("GUI/Battle/AbilityIsDisabled");
        }
    }

    public void onClick()
    {
        // Setting the selection and the refresh flag first lets the next screen refresh redraw
        // every button with the new selection.
        BattleScreenController.selectedButton = this;
        BattleScreenController.requestGuiRefresh = true;

        if (troop != null)
        {
            PlayfieldPlayerController.instance.onTroopSelected(buttonIndexForBattleController, false);
        }

        if (weaponry != null)
        {
            PlayfieldPlayerController.instance.onWeaponrySelected(buttonIndexForBattleController);
        }
    }

    void Awake()
    {
        Transform t = null;
        // Each lookup runs only for a field left empty in the inspector and searches child names
        // via Transform.Find; a missing child leaves the field null.
        if (amountText == null)
        {
            t = transform.Find("Amount Text");
            amountText = t != null ? t.GetComponent<Text>() : null;
        }

        if (deployCostText == null)
        {
            t = transform.Find("Energy Text");
            deployCostText = t != null ? t.GetComponent<Text>() : null;
        }

        if (unitImage == null)
        {
            t = transform.Find("Image");
            unitImage = t != null ? t.GetComponent<Image>() : null;
        }

        if (cornerImage == null)
        {
            t = transform.Find("Selected");
            cornerImage = t != null ? t.GetComponent<Image>() : null;
        }
    }

    public void setHeroWeaponrySprites()
    {
        // Each sprite is swapped only when both the image and its replacement are assigned.
        if (backgroundImage && heroWeaponrySprite)
        {
            backgroundImage.sprite = heroWeaponrySprite;
        }
        if (enabledSelectedImage && heroWeaponryHighlightedSprite)
        {
            enabledSelectedImage.sprite = heroWeaponryHighlightedSprite;
        }
    }
}
