/*
 * Drives the running game through its UI to check the quanta store, offer bundles, video-ad
 * boosters and settings. Each test boots to the home base with GameRun, taps GameObjects by their
 * hierarchy path, waits frames for screens, then asserts on the player profile, the screen text
 * and the records kept by the analytics bindings. Most tests first close the offer dialog that
 * pops up after login so it does not cover the screens they need. Buy and BuyOffer expect the
 * store to be open already, so OpenStore comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using VideoAds;
using Xunit;

// The quanta store and its offers, video ads and the settings. The offers are those of
// resources/data/offers.json; the billing stand-in answers unpaid unless the test pays
// (StandInStore.PayNextPurchase); no video ad is ready unless the test makes one (VideoAdNetwork).
public class StoreAndSettingsTests
{
    /// <summary>
    /// Each access reads CWPlayer.instance anew, so values read after a reboot come from the
    /// current player.
    /// </summary>
    static PlayerProfileData Profile => CWPlayer.instance.m_playerProfile;
    /// <summary>
    /// Waits frames until the screen is active and passes on FramesUntil's result, so callers can
    /// assert on it.
    /// </summary>
    static bool Shows(ScreenType screen) => GameRun.FramesUntil(() => GUIController.instance.isActive(screen));

    static void OpenStore()
    {
        // The Add button on the quanta counter of the resources bar opens the store, and the
        // assert makes sure the list exists before Buy searches it.
        GameRun.Tap("GUIController/resources/Quanta/Frame/Add");
        Assert.True(Shows(ScreenType.quantaStore));
    }

    // Taps the buy button of the store's tile with that title.
    static void Buy(string title)
    {
        Transform content = GameObject.Find("GUIController/quantaStore/List/Viewport/Content").transform;
        // The position is counted over all children of Content in order and becomes the path's
        // #suffix, so every child must be a tile with a Title Text. For example, a "Handful of
        // Quanta" third in the list gives index 2 and the path "…QuantaStoreElement(Clone)#2/Buy".
        int index = content.Cast<Transform>().ToList().FindIndex(t => t.Find("Title").GetComponent<Text>().text == title);
        // FindIndex gives -1 when no title matches, and the message then names the missing tile.
        Assert.True(index >= 0, "no tile " + title);
        GameRun.Tap("GUIController/quantaStore/List/Viewport/Content/QuantaStoreElement(Clone)#" + index + "/Buy");
    }

    // An offer's tile opens the offer's dialog, whose tile buys it.
    static void BuyOffer(string title)
    {
        Buy(title);
        Assert.True(Shows(ScreenType.offerBundleDialog));
        GameRun.Tap("GUIController/offerBundleDialog/Offer/Buy");
    }

    static void CloseOfferDialog()
    {
        GameRun.Tap("GUIController/offerBundleDialog/Close");
        // Gives the close two frames to take effect before the caller's next tap or check.
        GameRun.Frames(2);
    }

    [Fact]
    public void TheStoreShowsItsBundlesAndAnUnpaidPurchaseChangesNothing()
    {
        GameRun.BootToHomeBase();
        int quanta = Profile.quanta;
        OpenStore();
        string store = GameRun.ScreenText();
        // ScreenText renders each tile field as "Label: value", so the tiles are matched by these
        // substrings.
        foreach (string tile in new[] { "Title: Pouch of Quanta", "Amount: 1200", "Discount: 17% off", "Price: 1.99 USD", "Title: Starter Offer", "Amount: 3800" })
            Assert.Contains(tile, store);

        Buy("Handful of Quanta");
        Assert.Equal(quanta, Profile.quanta);
        Assert.True(GameRun.FramesUntil(() => GameRun.ScreenText().Contains("The purchase did not go through.")), GameRun.ScreenText());
        // GetComponentsInChildren without includeInactive covers only active buttons; after a
        // failed purchase they must all be usable again.
        Assert.All(GameObject.Find("GUIController/quantaStore").GetComponentsInChildren<Button>(), b => Assert.True(b.interactable));

        // Paid, the pack's quanta arrive, and the purchase reaches the analytics.
        StandInStore.PayNextPurchase("quanta_pack_1");
        Buy("Handful of Quanta");
        // A paid quanta_pack_1 adds exactly 500 quanta to the amount read before the store opened.
        Assert.Equal(quanta + 500, Profile.quanta);
        Assert.True(Shows(ScreenType.purchaseConfirmedDialog));
        // Amplitude's recorded revenue must equal 0.99 when both are rounded to 3 decimal places.
        Assert.Equal(0.99, Amplitude.Instance.Revenues.Last().Price, 3);
        Assert.Equal("quanta_pack_1", Appboy.AppboyBinding.Purchases.Last().ProductId);
        var flyer = AppsFlyer.Events.Last();
        Assert.Equal("af_purchase", flyer.Name);
        // Both AppsFlyer event values are compared in one assert as a tuple.
        Assert.Equal(("quanta_pack_1", "USD"), (flyer.Values["af_content_id"], flyer.Values["af_currency"]));
    }

    [Fact]
    public void APaidStarterOfferGivesItsDailyQuantaAndQuantaBuyTheSecondBuilder()
    {
        GameRun.BootToHomeBase();
        Assert.True(Shows(ScreenType.offerBundleDialog));
        CloseOfferDialog();
        int quanta = Profile.quanta;
        OpenStore();
        StandInStore.PayNextPurchase("starter_offer");
        BuyOffer("Starter Offer");
        // The Starter Offer pays 800 quanta at once; the first daily 100 comes later, through its
        // own dialog.
        Assert.Equal(quanta + 800, Profile.quanta);
        Assert.True(Shows(ScreenType.purchaseConfirmedDialog));
        Assert.Contains("Daily/Amount: 100", GameRun.ScreenText());
        Assert.Contains("quanta every day for 30 days.", GameRun.ScreenText());
        GameRun.Tap("GUIController/purchaseConfirmedDialog/OK");

        // The first day's quanta wait in their dialog once the confirmation closes.
        Assert.True(Shows(ScreenType.dailyQuantaDialog));
        GameRun.Tap("GUIController/dailyQuantaDialog/Claim");
        Assert.Equal(quanta + 900, Profile.quanta);
        // Element 1 of the bundle holds the daily quanta; once claimed, no second claim is allowed
        // the same day.
        Assert.False(OfferController.instance.findBundle("Starter_Offer").elements[1].canClaimDailyQuanta());

        // The second builder costs 1000 quanta; the base then has two build teams.
        Assert.Equal(1, Playfield.instance.getBuildTeamCount());
        OpenStore();
        BuyOffer("Second Builder");
        // The builder costs 1000, so from quanta + 900 the profile drops to quanta - 100.
        Assert.Equal(quanta - 100, Profile.quanta);
        Assert.Equal(2, Playfield.instance.getBuildTeamCount());
    }

    [Fact]
    public void OffersPopUpAfterLoginAndWhenTheNotEnoughQuantaDialogCloses()
    {
        string device = GameRun.BootToHomeBase();
        Assert.True(Shows(ScreenType.offerBundleDialog));
        Assert.Contains("Title: Starter Offer", GameRun.ScreenText());
        CloseOfferDialog();

        OpenStore();
        // The new player cannot pay for the builder, which opens the not-enough-quanta dialog
        // instead of a purchase.
        BuyOffer("Second Builder");
        Assert.True(Shows(ScreenType.notEnoughQuantaDialog));
        GameRun.Tap("GUIController/notEnoughQuantaDialog/Dismiss");
        CloseOfferDialog();
        // Dismissing that dialog and closing the builder's offer pops up the timed Quanta Rescue
        // offer.
        Assert.True(Shows(ScreenType.offerBundleDialog));
        Assert.Contains("Title: Quanta Rescue", GameRun.ScreenText());
        Assert.Contains("/TimeLeft: ", GameRun.ScreenText());

        // Shown offers wait their sessions: the next start pops none up.
        GameRun.BootToHomeBase(device);
        GameRun.Frames(120);
        Assert.False(GUIController.instance.isActive(ScreenType.offerBundleDialog));
        // After one more start the Starter Offer's counter of sessions since it was shown stands
        // at 1.
        Assert.Equal(1u, (uint)OfferController.instance.findBundle("Starter_Offer").sessionsSinceLastShow);
    }

    [Fact]
    public void AnAppboyCampaignActivatesItsOfferWhoseXpBoostAndTokensReachTheProfile()
    {
        GameRun.BootToHomeBase();
        Assert.True(Shows(ScreenType.offerBundleDialog));
        CloseOfferDialog();
        OfferBundle boost = OfferController.instance.findBundle("XP_Boost_Offer");
        Assert.False(boost.isActive());

        // What the Appboy SDK hands over by message name.
        AppboyCallbacks.instance.SendMessage("InAppMessageReceivedCallback", "{\"message\":\"Boost\",\"extras\":{\"offerId\":\"XP_Boost_Offer\",\"durationInHours\":\"48\"}}");
        // Activation happens as the callback runs, before any frame passes.
        Assert.True(boost.isActive());
        Assert.True(Shows(ScreenType.offerBundleDialog));
        Assert.Contains("Title: Commander Boost", GameRun.ScreenText());

        StandInStore.PayNextPurchase("xp_boost_offer");
        GameRun.Tap("GUIController/offerBundleDialog/Offer/Buy");
        // The paid boost adds 3 instant-upgrade tokens and closes its dialog.
        Assert.Equal(3, Profile.instantUpgradeTokens);
        Assert.Equal(1.5f, OfferController.instance.getXPBoostFactor(DateTime.UtcNow));
        // The boost was sent with 48 hours, so 4 days later the factor is back to 1 while it is
        // 1.5 now.
        Assert.Equal(1f, OfferController.instance.getXPBoostFactor(DateTime.UtcNow.AddDays(4)));
        Assert.False(GUIController.instance.isActive(ScreenType.offerBundleDialog));
        // Buying from the campaign's dialog reports a click for the message named "Boost".
        Assert.Contains("Boost", Appboy.AppboyBinding.InAppMessageClicks);
    }

    [Fact]
    public void AnAppboyCardsOfferRunsUntilTheCardExpires()
    {
        GameRun.BootToHomeBase();
        Assert.True(Shows(ScreenType.offerBundleDialog));
        CloseOfferDialog();
        uint now = TimeUtil.UtcNowInUnix();
        AppboyCallbacks.instance.SendMessage("FeedReceivedCallback",
            "{\"cards\":[{\"type\":\"ClassicCard\",\"id\":\"c1\",\"title\":\"Weekend_Offer\",\"created\":" + now + ",\"expires_at\":" + (now + 2) + "}]}");
        Assert.True(Shows(ScreenType.offerBundleDialog));
        Assert.Contains("Title: Weekend Crate", GameRun.ScreenText());
        Assert.Contains("c1", Appboy.AppboyBinding.CardImpressions);

        // Once the card's time is over, the dialog closes and the store no longer lists the offer.
        System.Threading.Thread.Sleep(2500);
        // After 2.5 seconds the card has expired, and the dialog must close within 30 frames.
        Assert.True(GameRun.FramesUntil(() => !GUIController.instance.isActive(ScreenType.offerBundleDialog), 30));
        OpenStore();
        Assert.DoesNotContain("Weekend Crate", GameRun.ScreenText());
    }

    [Fact]
    public void WithoutAReadyVideoAdTheBoosterIsUnavailableAndAWatchedOneGoesToTheBattle()
    {
        GameRun.BootToHomeBase();
        Assert.True(Shows(ScreenType.offerBundleDialog));
        CloseOfferDialog();
        GameRun.Tap("GUIController/homebase/Map");
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("GalaxyMapRoot/Planets/Aurelia/PlanetOverlay(Clone)/Icon") != null), "the map did not open");
        GameRun.Tap("GalaxyMapRoot/Planets/Aurelia/PlanetOverlay(Clone)/Icon");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Scout");
        Assert.True(Shows(ScreenType.scout));
        GameRun.Frames(5);
        // No ad is ready yet, so the scout screen shows no VideoAd button.
        Assert.Null(GameObject.Find("GUIController/scout/VideoAd"));

        // Readying an ad for AdsManager's own placement id makes the button appear without
        // reopening the screen.
        VideoAdNetwork.MakeAdReady(AdsManager.instance.m_adNetworkPlacementId);
        Assert.True(GameRun.FramesUntil(() => GameObject.Find("GUIController/scout/VideoAd") != null));
        Assert.Contains("Watch a video: 10% more damage in the next battle", GameRun.ScreenText());
        GameRun.Tap("GUIController/scout/VideoAd");
        // After one tap the button stays disabled, so the booster cannot be taken twice.
        Assert.False(GameObject.Find("GUIController/scout/VideoAd").GetComponent<Button>().interactable);

        // The attack (a new player has no troops for the scout's button): the battle gets the booster.
        GameController.instance.attackPlanet(GameController.instance.activePlanet);
        Assert.True(GameRun.FramesUntil(() => GUIController.instance.isActive(ScreenType.battle)));
        // The 10% promised on screen reaches the battle as 0.1 in the UNIT_OUTPUT booster slot.
        Assert.Equal(0.1f, BattleController.m_boosters[(int)BoosterType.UNIT_OUTPUT], 3);
        CWADSBoosterType booster;
        float percentage;
        // Once the battle has the booster, AdsManager no longer holds one.
        Assert.False(AdsManager.instance.hasAcquiredBooster(out booster, out percentage));
    }

    [Fact]
    public void SettingsChangeTheLanguageAndMuteTheMusicKeptAfterARestart()
    {
        string device = GameRun.BootToHomeBase();
        GameRun.Tap("GUIController/homebase/Settings");
        Assert.True(Shows(ScreenType.settings));
        // The second dropdown option is German, which the confirm dialog's text shows.
        GameRun.Tap("GUIController/settings/Language/Options/DropdownElement(Clone)#1");
        Assert.True(Shows(ScreenType.languageConfirm));
        Assert.Contains("Das Spiel auf Deutsch umstellen?", GameRun.ScreenText());
        GameRun.Tap("GUIController/languageConfirm/Confirm");
        GameRun.Tap("GUIController/homebase/Settings");
        GameRun.Tap("GUIController/settings/Music/Off");
        // Turning music off mutes only the playlists; the mixer, which the Sound toggle controls,
        // stays unmuted.
        Assert.True(MasterAudio.PlaylistsMuted);
        Assert.False(MasterAudio.MixerMuted);

        // Contact: a mail to support with the player id.
        string url = null;
        // OpenURL is observed through its log line, and the handler is removed right after the tap
        // so later log lines cannot overwrite url.
        Application.LogCallback opened = (line, stack, type) => { if (line.StartsWith("Application.OpenURL: ")) url = line; };
        Application.logMessageReceived += opened;
        GameRun.Tap("GUIController/settings/Contact");
        Application.logMessageReceived -= opened;
        Assert.Contains("mailto:", url);
        // The mail link must carry the player id from LoadingScreen.
        Assert.Contains(LoadingScreen.playerId, url);

        // A new process: the language and the mute come back from the device.
        GameRun.BootToHomeBase(device);
        GameRun.Tap("GUIController/homebase/Settings");
        Assert.True(Shows(ScreenType.settings));
        string settings = GameRun.ScreenText();
        // The German settings title shows that the language was loaded again from the device.
        Assert.Contains("Title: Einstellungen", settings);
        Assert.Contains("Selected/Text: Deutsch", settings);
        Assert.True(MasterAudio.PlaylistsMuted);
        Assert.False(GameObject.Find("GUIController/settings/Music").GetComponent<SlidingToggle>().isOn);
        // Sound stayed on because only the music was switched off.
        Assert.True(GameObject.Find("GUIController/settings/Sound").GetComponent<SlidingToggle>().isOn);
    }
}
