using System;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// The player's offer states (bundles bought, shown, activated; timed effects running), one row
/// per player in the "offers" table.
/// </summary>
[DynamoDBTable("offers")]
public class OfferStatesTable : IAmazonFunctions
{
    [DynamoDBHashKey]
    public uint playerid { get; set; }

    [DynamoDBProperty]
    public List<ActiveOfferState> states { get; set; }

    public OfferStatesTable()
    {
        states = new List<ActiveOfferState>();
    }

    public void PreSave() {}

    public void PostLoad()
    {
        if (states == null)
        {
            states = new List<ActiveOfferState>();
        }
    }
}
