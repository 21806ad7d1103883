using UnityEngine;

[System.Serializable]
public enum ScreenType
{
	// keeping INVALID as a special case value
	INVALID = 0,
	// the same "no screen" value under the name UIElementModifier tests for
	None = INVALID,

	/// <summary>
	/// Unity stores serialized enums as integers, so inserting or reordering entries here renumbers
	/// every later screen. Add new ones at the end.
	/// </summary>
	systemMessages = 1,
	homebase,
	map,
	scout,
	battle,
	tutorialBaseAttacked,
	replay,
	evaluate,
	economy,
	achievements,
	leaderboard,
	visit,
	settings,
	languageConfirm,
	resources,
	inbox,
	quantaStore,
	journal,
	buildingUpgrade,
	researchCenter,
	landingPad,
	landingPadOccupied,
	confirmDialog,
	tutorialNameInputDialog,
	tutorialRaceSelect,
	tutorialRaceConfirmDialog,
	rankUp,
	notEnoughQuantaDialog,
	story ,
	hqUpgradedDialog,
	networkError,
	chat,
	weeklyEventsDialog,
	weeklyEventsAnnouncementDialog,
	exitGameDialog,
	skipTutorialDialog,
	dailyQuantaDialog,
	offerBundleDialog,
	purchaseConfirmedDialog,
	rankList,
	dailyTasks,
	alliances,
	simpleConfirmDialog,
}
