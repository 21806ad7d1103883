using UnityEngine;

public class NotEnoughQuantaScreen : CWScreen, IOnCWScreenEnable {

	/// <summary>
	/// Forwards Unity's enable to the same hook, so each enable notifies the offer controller once
	/// through this path.
	/// </summary>
	private void OnEnable() {
		OnCWScreenEnable();
	}

	public void OnCWScreenEnable() {
		OfferController offerController = Singleton<OfferController>.instance;

		// Notify offers any not enough funds dialog has been opened. Better do this after screen intro has finished.
		offerController.onNotEnoughQuantaDialogOpened();
	}

	public void onGoToQuantaStoreButtonClicked()
	{
		// Open quanta store on top of positive quanta offer (if any)
		GUIController.instance.clearStack(true);
		GUIController.instance.showScreen(ScreenType.quantaStore, null);
	}


	/// <summary>
	/// Only this path reports the dialog closed; leaving via the store button sends no close
	/// notification.
	/// </summary>
	public void onDismissButtonClicked()
	{
		// Close screen
		this.hide();

		// Notify offers any not enough funds dialog has been closed.
		OfferController offerController = Singleton<OfferController>.instance;
		offerController.onNotEnoughQuantaDialogClosed();
	}
}
