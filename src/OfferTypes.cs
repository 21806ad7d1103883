/*
 * Holds offer data from two sources. ActiveOfferState is a DynamoDB-persisted record of an offer's
 * time window and its display and purchase counters. AppboyOffer wraps Appboy newsfeed cards or
 * in-app messages behind one interface that gives an id, start and expiry in Unix seconds, and
 * impression and click logging.
 */
using UnityEngine;
using System;
using Amazon.DynamoDBv2.DataModel;
using Appboy.Models;
using Appboy.Models.Cards;
using Appboy.Models.InAppMessage;

[Serializable]
public class ActiveOfferState : IAmazonFunctions, ICloneable
{
  [DynamoDBProperty]
  public string nameId;

  [DynamoDBProperty]
  public uint startTime;

  [DynamoDBProperty]
  public uint endTime;

  [DynamoDBProperty]
  public uint lastShownTime;
  [DynamoDBProperty]

  public uint sessionsSinceLastShow;

  [DynamoDBProperty]
  public uint purchaseCount;

  [DynamoDBProperty]
  public OfferSource offerSource;


  public ActiveOfferState() : base()
  {
  }

  public void PreSave()
  {
  }

  public void PostLoad()
  {
  }

  public object Clone()
  {
    // Shallow copy: each field is copied as it stands.
    return this.MemberwiseClone();
  }

  protected void setEndTimer()
  {
    // Finds the player's offline timer by nameId. A new timer is added only when endTime is still
    // in the future, while an existing timer is always set to endTime.
    OfflineOfferTimer offerTimer = PrefabSingleton<CWPlayer>.instance.m_offlineUpgradeTimers.Find(a => (a is OfflineOfferTimer && a.m_typeName == nameId)) as OfflineOfferTimer;

    // Add timer if none exists
    if (offerTimer == null)
    {
      if (endTime > TimeUtil.UtcNowInUnix())
        PrefabSingleton<CWPlayer>.instance.m_offlineUpgradeTimers.Add(new OfflineOfferTimer() { m_typeName = nameId, m_endTime = TimeUtil.ConvertUnixToDateTime(endTime)});
    }
    // Update exist timer
    else
    {
      offerTimer.m_endTime = TimeUtil.ConvertUnixToDateTime(endTime);
    }
  }
}

public class AppboyOffer
{
  protected enum OfferType
  {
    Campaign,   // In App Messaging
    Newsfeed,   // Cards
    INVALID
  }

  protected OfferType offerType = OfferType.INVALID;

  /// <summary>
  /// Base defaults are an empty id and 0 times, and the logging methods do nothing.
  /// </summary>
  public virtual string Id()
  {
    return string.Empty;
  }

  public virtual uint StartTime()
  {
    return 0;
  }

  public virtual uint ExpiresAt()
  {
    return 0;
  }

  public virtual void LogImpression()
  {
  }

  public virtual void LogClick()
  {
  }
}

class AppboyOfferCard : AppboyOffer
{
  private Card card = null;

  public AppboyOfferCard(Card card)
  {
    this.card = card;
    offerType = OfferType.Newsfeed;
  }

  public override string Id()
  {
    // Assumes the card is a ClassicCard; any other card type makes this cast throw.
    return ((ClassicCard)card).Title;
  }

  public override uint StartTime()
  {
    return (uint)card.Created;
  }
  public override uint ExpiresAt()
  {
    return (uint)card.ExpiresAt;
  }

  public override void LogImpression()
  {
    card.LogImpression();
  }

  public override void LogClick()
  {
    card.LogClick();
  }

}

public class AppboyOfferMessage : AppboyOffer
{
  private IInAppMessage message = null;
  private DateTime createdAt;

  public AppboyOfferMessage(IInAppMessage message)
  {
    this.message = message;
    offerType = OfferType.Campaign;

    // The start time is when this wrapper was built, not a time read from the message.
    createdAt = DateTime.UtcNow;
  }

  public override uint StartTime()
  {
    return TimeUtil.ConvertDateTimeToUnix(createdAt);
  }

  public override uint ExpiresAt()
  {
    // Work out length from extras
    uint hours;
    // Expiry is createdAt plus the durationInHours extra; for example, "48" gives a time 48 hours
    // later in Unix seconds. A missing or unparsable value returns 0, the same as the base
    // default.
    if (message.Extras.ContainsKey("durationInHours") &&
        uint.TryParse(message.Extras["durationInHours"], out hours))
    {
      DateTime expiresAt = createdAt.AddHours(hours);
      return TimeUtil.ConvertDateTimeToUnix(expiresAt);
    }

    return 0;
  }

  public override void LogImpression()
  {
    message.LogImpression();
  }

  public override void LogClick()
  {
    message.LogClicked();
  }

}
