/*
 * Holds the editable fields of an alliance row in the DynamoDB "alliance" table, keyed by allid.
 * Join type and faction are stored as bytes. Enum properties marked to be ignored by DynamoDB wrap
 * those bytes.
 */
using UnityEngine;
using Amazon.DynamoDBv2.DataModel;
using System;

[Serializable]
[DynamoDBTableAttribute("alliance")]
public class EditableAllianceData : IAmazonFunctions, ICloneable
{
	[DynamoDBHashKeyAttribute]
	public uint 			allid;
	[DynamoDBPropertyAttribute]
	public string 			info;

    [DynamoDBPropertyAttribute]
    public int minmedals;
    [DynamoDBPropertyAttribute]
	public byte 			jointype;
	[DynamoDBPropertyAttribute]
	public byte 			faction;
	[DynamoDBPropertyAttribute]
	public string			logo;

	public EditableAllianceData() {}

	[DynamoDBIgnore]
	public AllianceData.JoinType joinType {
		// Setting the property casts to byte, so enum values above 255 are truncated.
		get { return (AllianceData.JoinType) jointype; }
		set { jointype = (byte) value; }
	}

	[DynamoDBIgnore]
	public AllianceLogo.RaceType Faction {
		get { return (AllianceLogo.RaceType) faction; }
		set { faction = (byte) value; }
	}

	public virtual void PreSave() {}
	public virtual void PostLoad() {}

	public virtual object Clone()
	{
		AllianceData ret = new AllianceData ();
		return ret;
	}

	/// <summary>
	/// Passes this row's key to the static AllianceData method.
	/// </summary>
	public void sendRefreshRequestMessage(string messageType) {
		AllianceData.sendRefreshRequestMessage(allid, messageType);
	}
}
