/*
 * Keeps one persistent component that requests in-app messages and feed refreshes and turns the
 * string payloads it receives into in-app message, feed and push notification objects. Received
 * in-app messages and feed cards are passed on to OfferController.instance. Push payloads are
 * parsed as JSON and only logged.
 */
using UnityEngine;
using Appboy.Models;
using Appboy.Models.InAppMessage;
using Appboy;
using Appboy.Models.Cards;

public class AppboyCallbacks : MonoBehaviour
{
	public static AppboyCallbacks instance;

	/// <summary>
	/// The most recently awakened instance takes the static reference, and it survives scene loads
	/// so that callbacks keep a live receiver.
	/// </summary>
	void Awake()
	{
		instance = this;
		DontDestroyOnLoad (gameObject);
	}


	public void OnApplicationPause(bool pauseStatus) {
		if( pauseStatus ) {
		} else {
		}
	}

	public void RefreshInAppMessages()
	{
		Debug.Log("Appboy refresh begin");
		AppboyBinding.RequestInAppMessage();
		AppboyBinding.RequestFeedRefresh();
		Debug.Log("Appboy refresh end");
	}

	void InAppMessageReceivedCallback(string message)
	{
		Debug.Log("InAppMessageReceivedCallback message: " + message );
		IInAppMessage inAppMessage = InAppMessageFactory.BuildInAppMessage(message);
		Debug.Log("In-app message received: " + inAppMessage);

		// OfferController.instance must already be assigned, or this line throws a null reference.
		OfferController.instance.onAppboyMessageReceived(inAppMessage);
	}

	void FeedReceivedCallback(string message)
	{
		Debug.Log("FeedReceivedCallback message: " + message );
		Feed feed = new Feed(message);
		Debug.Log("Feed received: " + feed);
		foreach (Card card in feed.Cards)
		{
			Debug.Log("Card: " + card);
		}
		// The whole card list is forwarded, even when it is empty.
		OfferController.instance.onAppboyTagsReceived(feed.Cards);
	}

	void PushNotificationReceivedCallback(string message)
	{
		// The cast throws if the parsed root is not a JSON object.
		Appboy.Utilities.JSONClass json = (Appboy.Utilities.JSONClass)Appboy.Utilities.JSON.Parse (message);
		ApplePushNotification notification = new ApplePushNotification(json);
		Debug.Log("Push received Notification event: " + notification);
	}

	void PushNotificationOpenedCallback(string message)
	{
		Appboy.Utilities.JSONClass json = (Appboy.Utilities.JSONClass)Appboy.Utilities.JSON.Parse (message);
		ApplePushNotification notification = new ApplePushNotification(json);
		Debug.Log("Push opened Notification event: " + notification);
	}

}
