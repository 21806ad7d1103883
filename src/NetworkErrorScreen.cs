/*
 * Shows a localized network error dialog whose title, description and button texts come from
 * translation terms built from the error's enum name, and restarts the game when the dialog is
 * closed. A background timeout fills no text and goes straight to the close path.
 */
using UnityEngine;

public class NetworkErrorScreen : CWScreen {
	public UnityEngine.UI.Text m_titleText = null;
	public UnityEngine.UI.Text m_descriptionText = null;
	public UnityEngine.UI.Text m_buttonText = null;

	public void create(NetworkError networkError) {
		// The enum name becomes the middle part of each term key: "Loading screen/" + name +
		// "/Title", then "/Description" and "/Button".
		string locKey = networkError.ToString();

		// Special Cases
		if(networkError == NetworkError.BackgroundTimeout) {
			// Just close the Screen
			onCloseButton();
			return;
		}

		// Title
		if(m_titleText != null) {
			m_titleText.text = I2.Loc.LocalizationManager.GetTermTranslation("Loading screen/" + locKey + "/Title");
			CWUtil.changeCaseIfNeeded(m_titleText);
		}

		// Description
		if(m_descriptionText != null) {
			m_descriptionText.text = I2.Loc.LocalizationManager.GetTermTranslation("Loading screen/" + locKey + "/Description");
			CWUtil.changeCaseIfNeeded(m_descriptionText);
		}

		// Button Text
		if(m_buttonText != null) {
			m_buttonText.text = I2.Loc.LocalizationManager.GetTermTranslation("Loading screen/" + locKey + "/Button");
			CWUtil.changeCaseIfNeeded(m_buttonText);
		}
	}
	
	/// <summary>
	/// Hides the dialog before the restart call, so the restart runs with the screen already
	/// hidden.
	/// </summary>
	public void onCloseButton() {
		// Close this screen
		hide();

		// Restart the game
		Singleton<GameController>.instance.restartGame();
	}
}
