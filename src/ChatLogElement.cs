/*
 * Fills one chat log row from a JSON chat message and drives the row's action buttons. create
 * parses the message and sets the level, name, race image or alliance logo, elapsed time and text.
 * It also resolves the sender as an opponent, matches a pending alliance join request by
 * timestamp, decodes an optional replay and then calls setButtons. onClicked and onButtonClicked
 * act on the opponent and replay state that create leaves behind. setButtons works out visibility
 * from the current alliance and friend data each time it runs, so it is called again after clicks,
 * friend adds and forced hiding.
 */
using System;
using System.IO;
using System.Linq;
using GameDevWare.Serialization;
using PlayFab.ClientModels;
using Security;
using UnityEngine;
using UnityEngine.UI;

public class ChatLogElement : MonoBehaviour
{
	[SerializeField]
	private Image m_raceImage;
	[SerializeField]
	private AllianceLogo m_allianceLogo;
	[SerializeField]
	private Text m_levelText;
	public Text m_nameText;
	[SerializeField]
	private Text m_messageText;
	[SerializeField]
	private Text m_timeText;
	public Image m_backgroundImage;
	public Color m_selfBackgroundColor;
	public Color m_otherBackgroundColor;
	[SerializeField]
	private Button m_visitButton;
	[SerializeField]
	private Button m_inviteButton;
	[SerializeField]
	private Button m_acceptButton;
	[SerializeField]
	private Button m_rejectButton;
	[SerializeField]
	private Button m_addFriendButton;
	/// <summary>
	/// Null when the sender id is zero, the sender is the local player, or the message is an
	/// alliance system notice. The visit button and every button action need it to be non-null.
	/// </summary>
	private GalaxyData.Opponent m_opponent;
	public bool m_isJoinRequest;
	public AllianceData.Request m_joinRequest;
	private bool m_allianceMode;
	public EventBase m_eventBase;
	public uint m_timeStamp;
	private bool m_forceHideAllianceJoinRequestButtons;

	/// <summary>
	/// Tag keys that create looks up on the parsed ChatMessage through Contains, Get1st and Get.
	/// </summary>
	public const string c_termTag = "term";
	public const string c_termParamTag = "termParam";
	public const string c_joinRequestTag = "joinRequest";
	public const string c_replayTag = "replay";
	public const string c_requestToHideTimestampTag = "requestTimestamp";

	/// <summary>
	/// Returns false only when JSON deserialization throws, and in that case none of the row's
	/// texts are changed. Otherwise every field is reset or set here, so a reused row carries
	/// nothing over from its previous message.
	/// </summary>
	public bool create(string unParsedMessage, bool allianceMode)
	{
		m_allianceMode = allianceMode;
		m_forceHideAllianceJoinRequestButtons = false;
		ChatMessage chatMessage = null;
		try
		{
			chatMessage = Json.Deserialize<ChatMessage>(unParsedMessage);
		}
		catch (Exception)
		{
			return false;
		}
		if ((bool)m_levelText)
		{
			m_levelText.text = chatMessage.Level.ToString();
		}
		// A sender id of zero or the local player's own id leaves no opponent, which also picks
		// the self background color further down.
		if (!(chatMessage.PlayerID == 0u) && chatMessage.PlayerID != CWPlayer.m_playerid)
		{
			m_opponent = new GalaxyData.Opponent
			{
				opponentId = chatMessage.PlayerID,
				opponentPlayfabId = chatMessage.Pfid,
				loot = new Loot
				{
					Iridium = -1
				}
			};
		}
		else
		{
			m_opponent = null;
		}
		// The race index must fall inside eRaceType. With three enum values, for example, only 0
		// to 2 set the sprite; any other index leaves the image as it was.
		if ((bool)m_raceImage && chatMessage.Race >= 0 && chatMessage.Race < Enum.GetValues(typeof(CWPlayer.eRaceType)).Length)
		{
			Singleton<GameData>.instance.setSpriteIfDifferent(m_raceImage, "racelogo_" + CWUtil.getRaceName(chatMessage.Race).ToLower(), -1, eSpriteSize.Big);
			if (m_opponent != null)
			{
				m_opponent.cached_opponentRace = (byte)chatMessage.Race;
			}
		}
		Color backgroundColor = m_otherBackgroundColor;
		if ((bool)m_nameText)
		{
			string name = chatMessage.Name;
			// A 30-character name shows only its first 24 characters, and that shortened form is
			// also cached on the opponent.
			if (name.Length > 24)
			{
				name = name.Substring(0, 24);
			}
			m_nameText.text = name;
			if (m_opponent != null)
			{
				m_opponent.cached_opponentName = name;
			}
			// The background is only chosen here when a name text exists; otherwise it stays the
			// other-player color.
			backgroundColor = ((m_opponent == null) ? m_selfBackgroundColor : m_otherBackgroundColor);
		}
		if ((bool)m_timeText)
		{
			m_timeStamp = chatMessage.Timestamp;
			DateTime sentTime = TimeUtil.ConvertUnixToDateTime(m_timeStamp);
			TimeSpan elapsedTime = DateTime.UtcNow - sentTime;
			// Subtracts the seconds component of the elapsed time. For example, 3m 42.5s becomes
			// 3m 0.5s, so the formatted time moves in minute steps.
			elapsedTime = elapsedTime.Subtract(new TimeSpan(0, 0, Mathf.CeilToInt(elapsedTime.Seconds)));
			m_timeText.text = HumanReadableTimer.formatTime(elapsedTime, true);
		}
		// True whenever the tag is present, even if no matching request is found below.
		m_isJoinRequest = chatMessage.Contains("joinRequest");
		m_joinRequest = null;
		if (m_isJoinRequest && m_opponent != null && Alliance.GetMyAlliance() != null)
		{
			// Collects this opponent's requests whose timestamp is later than the alliance's
			// request expiry date.
			var reqr = ((AllianceData.get_members<AllianceData.Request>(Alliance.GetMyAlliance().requests)).Where((AllianceData.Request x)=>x.awsid == m_opponent.opponentId && x.ts > Singleton<GameData>.instance.m_allianceMisc.getRequestExpireDate())).ToList();
            if (reqr != null && reqr.Count > 0)
			{
				m_joinRequest = reqr[0];
				// Keeps the request closest in time to the message. With a message at 1000 and
				// requests at 990 and 1004, the request at 1004 wins.
				for (int i = 1; i < reqr.Count; i++)
				{
					if (Mathf.Abs((int)(reqr[i].ts - m_timeStamp)) < Mathf.Abs((int)(m_joinRequest.ts - m_timeStamp)))
					{
						m_joinRequest = reqr[i];
					}
				}
			}
			// A best match more than 10 away is dropped. A request at 1004 is kept, but one at
			// 1015 would give null.
			if (m_joinRequest != null && Mathf.Abs((int)(m_joinRequest.ts - m_timeStamp)) > 10)
			{
				m_joinRequest = null;
			}
		}
		string message = chatMessage.msg;
		string allianceLogo = null;
		m_eventBase = null;
		// The base32 payload holds two events read one after the other from the same stream: a
		// HomebaseAttacked, then its AttackedInfoUpload. If either read fails or gives the wrong
		// type, the exception is logged and m_eventBase stays null.
		if (chatMessage.Contains("replay"))
		{
			string data = chatMessage.Get1st("replay");
			try
			{
				Stream stream = new MemoryStream(Base32Encoding.ToBytes(data));
				HomebaseAttacked homebaseAttacked = OfflineEventTools.ReadEvent(stream) as HomebaseAttacked;
				homebaseAttacked.attackInfo = (OfflineEventTools.ReadEvent(stream) as AttackedInfoUpload);
				m_eventBase = homebaseAttacked;
			}
			catch (Exception ex)
			{
				PSLog.Game.X(ex);
			}
		}
		uint hideTimestamp = 0u;
		// Only a timestamp that parses and is non-zero is added to ChatController's shared set.
		if (chatMessage.Contains("requestTimestamp") && uint.TryParse(chatMessage.Get1st("requestTimestamp"), out hideTimestamp) && hideTimestamp != 0)
		{
			Singleton<ChatController>.instance.m_allianceTimestampsToHideButtons.Add(hideTimestamp);
		}
		if (chatMessage.Contains("term"))
		{
			string term = chatMessage.Get1st("term");
			// These seven alliance system terms turn the row into an alliance alert. It gets the
			// alert header as its name, the current alliance's logo if the player has an alliance,
			// no opponent (so no actions) and the other-player background.
			if (term == "Alliances/Chat message/Promoted" || term == "Alliances/Chat message/Demoted" || term == "Alliances/Chat message/Banned" || term == "Alliances/Chat message/Joined" || term == "Alliances/Chat message/Left" || term == "Alliances/Chat message/Request accepted" || term == "Alliances/Chat message/Request rejected")
			{
				if (string.IsNullOrEmpty(allianceLogo) && Alliance.GetMyAlliance() != null)
				{
					allianceLogo = Alliance.GetMyAlliance().logo;
				}
				if ((bool)m_nameText)
				{
					m_nameText.text = I2.Loc.LocalizationManager.GetTermTranslation("Alliances/Chat message/Alliance alert header");
				}
				m_opponent = null;
				backgroundColor = m_otherBackgroundColor;
			}
			string[] termParams = chatMessage.Get("termParam");
			// Term parameters are translated in place only when the term itself contains a slash.
			for (int j = 0; j < termParams.Length; j++)
			{
				if (term.Contains("/"))
				{
					termParams[j] = I2.Loc.LocalizationManager.GetTermTranslation(termParams[j]);
				}
			}
			// The translated term, formatted with the parameters, goes in front of any plain
			// message text.
			message = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(term), chatMessage.Get("termParam")) + message;
		}
		else if ((bool)ChatScreenController.instance && (bool)ChatScreenController.instance.m_inputField && message.Length > ChatScreenController.instance.m_inputField.characterLimit)
		{
			message = message.Substring(0, ChatScreenController.instance.m_inputField.characterLimit);
		}
		if ((bool)m_messageText)
		{
			m_messageText.text = message;
		}
		if ((bool)m_backgroundImage)
		{
			m_backgroundImage.color = backgroundColor;
		}
		// When an alliance logo is shown, it takes the place of the race image.
		bool hasAllianceLogo = !string.IsNullOrEmpty(allianceLogo);
		if ((bool)m_raceImage)
		{
			m_raceImage.gameObject.SetActive(!hasAllianceLogo);
		}
		if ((bool)m_allianceLogo)
		{
			m_allianceLogo.gameObject.SetActive(hasAllianceLogo);
			if (hasAllianceLogo)
			{
				m_allianceLogo.set(allianceLogo);
			}
		}
		setButtons();
		return true;
	}

	/// <summary>
	/// Replay rows open the replay popup. Other rows with an opponent refresh their buttons and
	/// then toggle the child resource popup; if it is already open, all popups are hidden.
	/// </summary>
	public void onClicked()
	{
		if (m_eventBase != null)
		{
			if ((bool)ChatScreenController.instance)
			{
				ChatScreenController.instance.showReplayPopup(this);
			}
		}
		else if (m_opponent != null)
		{
			setButtons();
			ResourcePopupController componentInChildren = GetComponentInChildren<ResourcePopupController>();
			if (componentInChildren != null)
			{
				if (componentInChildren.isOpen())
				{
					BasicSingleton<ScreenGuiPopupController>.instance.hideAllPopups(false);
				}
				else
				{
					componentInChildren.showPopup();
				}
			}
		}
	}

	/// <summary>
	/// buttonName comes from the UI. Rows without an opponent ignore every button.
	/// </summary>
	public void onButtonClicked(string buttonName)
	{
		if (m_opponent == null)
		{
			return;
		}
		switch (buttonName)
		{
		case "visit":
			Singleton<GameController>.instance.initiateVisit(m_opponent, GameController.ScoutFrom.HomeBase);
			break;
		case "invite":
			AlliancesDialog.invitePlayer(m_opponent.opponentId, m_nameText.text, m_opponent.cached_opponentRace);
			break;
		case "accept":
			// Accept and reject pass the message timestamp along with the opponent's id and the
			// displayed name.
			AlliancesDialog.answerRequest(m_opponent.opponentId, m_nameText.text, true, m_timeStamp);
			break;
		case "reject":
			AlliancesDialog.answerRequest(m_opponent.opponentId, m_nameText.text, false, m_timeStamp);
			break;
		case "add friend":
			// When the PlayFab id is missing, the player profile is first loaded by opponent id.
			// Its name and PlayFab id are stored on the opponent before the friend is added.
			if (m_opponent != null && string.IsNullOrEmpty(m_opponent.opponentPlayfabId))
			{
				Singleton<AmazonCloud>.instance.loadAsync(m_opponent.opponentId, delegate(Amazon.DynamoDBv2.AmazonDynamoDBResult<PlayerProfileTable> res, uint rid)
				{
					if (res.Exception != null || res.Result == null)
					{
						SystemMessages.showMessageAt("Adding friend failed 1", SystemMessages.Location.EvenInBattle, null, m_opponent.cached_opponentName);
					}
					else
					{
						m_opponent.cached_opponentName = res.Result.name;
						m_opponent.opponentPlayfabId = res.Result.pfid;
						addFriendWithSurelyPfId();
					}
				});
			}
			else
			{
				addFriendWithSurelyPfId();
			}
			break;
		default:
			// Any button name not listed above shows an error message.
			SystemMessages.showErrorMessageAt("TODO: {0} button", SystemMessages.Location.NonBattle_AnyPlanetOrMap, null, buttonName);
			break;
		}
	}

	/// <summary>
	/// Needs the opponent's PlayFab id and reports failure without it. On success it refreshes the
	/// friend list, the leaderboard's Friends tab and this row's buttons.
	/// </summary>
	private void addFriendWithSurelyPfId()
	{
		if (m_opponent == null || string.IsNullOrEmpty(m_opponent.opponentPlayfabId))
		{
			SystemMessages.showMessageAt("Adding friend failed 2", SystemMessages.Location.EvenInBattle, null, (m_opponent != null) ? m_opponent.cached_opponentName : null);
			return;
		}
		Singleton<CWPlayFab>.instance.AddFriend(m_opponent.opponentPlayfabId, delegate(AddFriendResult result)
		{
			if (result.Created)
			{
				SystemMessages.showMessageAt("Chat/System Message/Add Friend/Success", SystemMessages.Location.EvenInBattle, null, m_opponent.cached_opponentName);
				Singleton<CWPlayFab>.instance.refreshFriendList();
				if (LeaderboardScreenController.instance != null)
				{
					LeaderboardScreenController.instance.updateTab(LeaderboardScreenController.eActiveToggle.Friends);
				}
				setButtons();
			}
			else
			{
				SystemMessages.showMessageAt("Adding friend failed 3", SystemMessages.Location.EvenInBattle, null, m_opponent.cached_opponentName);
			}
		});
	}

	/// <summary>
	/// Makes hasRequest false in setButtons, which hides accept and reject even while a request is
	/// pending.
	/// </summary>
	public void forceHideAllianceJoinRequestButtons()
	{
		m_forceHideAllianceJoinRequestButtons = true;
		setButtons();
	}

	/// <summary>
	/// Each button is shown by one condition and drawn saturated only under a stricter condition.
	/// Alliance chat mode is read from ChatController, not from m_allianceMode.
	/// </summary>
	private void setButtons()
	{
		bool allianceMode = Singleton<ChatController>.instance.m_allianceMode;
		AllianceData myAlliance = Alliance.GetMyAlliance();
		bool isOfficer = myAlliance != null && Alliance.checkRight(myAlliance, CWPlayer.m_playerid, AllianceData.Role.Officer);
		bool isMember = myAlliance != null && m_opponent != null && (AllianceData.get_members<AllianceData.AllianceMember>(myAlliance.mems)).Any((AllianceData.AllianceMember a)=>a.awsid == m_opponent.opponentId);
		bool isInvited = myAlliance != null && m_opponent != null && (AllianceData.get_members<AllianceData.Request>(myAlliance.invites)).Any((AllianceData.Request a)=>a.awsid == m_opponent.opponentId);
		bool isBanned = myAlliance != null && m_opponent != null && (AllianceData.get_members<AllianceData.Request>(myAlliance.bans)).Any((AllianceData.Request a)=>a.awsid == m_opponent.opponentId);
		bool hasRequest = !m_forceHideAllianceJoinRequestButtons && myAlliance != null && m_opponent != null && (AllianceData.get_members<AllianceData.Request>(myAlliance.requests)).Any((AllianceData.Request a)=>a.awsid == m_opponent.opponentId);
		// Full means the member count has reached maxmembercount. For example, 30 members with a
		// maximum of 30 greys out invite and accept.
		bool isAllianceFull = myAlliance != null && m_opponent != null && myAlliance.mems.Count >= myAlliance.maxmembercount;
		if ((bool)m_visitButton)
		{
			bool value = m_opponent != null;
			bool interactable = value;
			m_visitButton.gameObject.SetActive(value);
			MaterialSaturator.setButtonSaturation(m_visitButton, interactable);
		}
		if ((bool)m_inviteButton)
		{
			// Invite appears outside alliance chat for officers when the opponent is neither a
			// member nor invited. It is greyed when the alliance is full or the opponent is
			// banned.
			bool value = !allianceMode && isOfficer && !isMember && !isInvited;
			bool interactable = value && !isAllianceFull && !isBanned;
			m_inviteButton.gameObject.SetActive(value);
			MaterialSaturator.setButtonSaturation(m_inviteButton, interactable);
		}
		if ((bool)m_acceptButton)
		{
			// Accept and reject need alliance chat, a join-request message and any pending request
			// from the opponent. Only accept is also greyed when the alliance is full.
			bool value = allianceMode && m_isJoinRequest && hasRequest;
			bool interactable = value && !isMember && isOfficer && !isAllianceFull && !isBanned;
			m_acceptButton.gameObject.SetActive(value);
			MaterialSaturator.setButtonSaturation(m_acceptButton, interactable);
		}
		if ((bool)m_rejectButton)
		{
			bool value = allianceMode && m_isJoinRequest && hasRequest;
			bool interactable = value && !isMember && isOfficer && !isBanned;
			m_rejectButton.gameObject.SetActive(value);
			MaterialSaturator.setButtonSaturation(m_rejectButton, interactable);
		}
		if ((bool)m_addFriendButton)
		{
			// Add friend is shown unless the opponent is already a friend, which includes rows
			// with no opponent, and it is always saturated.
			bool isFriend = m_opponent != null && Singleton<CWPlayFab>.instance.isFriend(m_opponent.opponentPlayfabId);
			bool value = !isFriend;
			bool interactable = true;
			m_addFriendButton.gameObject.SetActive(value);
			MaterialSaturator.setButtonSaturation(m_addFriendButton, interactable);
		}
	}
}
