/*
 * End-battle button with a normal look and a confirming look, chosen by sprite and text. Awake
 * caches the Button and Image on the same object, and setState needs both. setState hides the
 * button in tutorial mode; otherwise it shows it and applies visuals only when the state changes.
 * A click acts only in Enabled: the state moves to DisabledConfirmed and then
 * PlayfieldPlayerController is told.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleEndButton : MonoBehaviour
{
	public enum State
	{
		Invalid,
		Enabled,
		Confirming,
		DisabledConfirmed
	}
	
	public Sprite normalSprite;
	public Sprite confirmSprite;
	public GameObject normalText;
	public GameObject confirmText;
	
	/// <summary>
	/// Starting at Invalid means the first setState with any other state applies its visuals.
	/// </summary>
	State state = State.Invalid;
	
	Button button;
	Image buttonImage;
	
	public void setState(State newState)
	{
        if (Singleton<StoryController>.instance.isInTutorialMode())
        {
            button.gameObject.SetActive(false);
            return;
        }

        button.gameObject.SetActive(true);


		// The tutorial and visibility steps run before this check, so they take effect on every
		// call, even when the state is unchanged.
		if(newState == state)
			return;
		
		state = newState;
		
		switch(state)
		{
		case State.Enabled:
			button.enabled = true;
			buttonImage.sprite = normalSprite;
			normalText.SetActive(true);
			confirmText.SetActive(false);
			break;
		case State.Confirming:
			button.enabled = true;
			buttonImage.sprite = confirmSprite;
			normalText.SetActive(false);
			confirmText.SetActive(true);
			break;
		case State.DisabledConfirmed:
			// DisabledConfirmed switches off the Button component but keeps the normal sprite and
			// text.
			button.enabled = false;
			buttonImage.sprite = normalSprite;
			normalText.SetActive(true);
			confirmText.SetActive(false);
			break;
		}
	}

    public void onEndBattleButtonClicked()
	{
		if(state == State.Enabled)
		{
			// The state changes before the controller is notified, so further clicks fall through
			// the Enabled check.
			setState(State.DisabledConfirmed);
			BasicSingleton<PlayfieldPlayerController>.instance.onEndBattleClicked();
		}
	}


    void Awake()
	{
		button      = GetComponent<Button>();
		buttonImage = GetComponent<Image>();
	}

}
