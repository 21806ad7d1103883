/*
 * Serializable bundle of three resource amounts and a medal count; only the three resources carry
 * DynamoDB attributes, while Medal is excluded from persistence.
 */
using UnityEngine;
using System;
using Amazon.DynamoDBv2.DataModel;

[Serializable]
public class Loot
{
	[DynamoDBProperty] public int Iridium;
	[DynamoDBProperty] public int Carbon;
	[DynamoDBProperty] public int Uranium;
	[DynamoDBIgnore] public byte Medal;

    public int getUranium() {
        // Reports zero uranium whenever the player's uranium storage cap is zero or below.
        return PrefabSingleton<CWPlayer>.instance.m_uraniumMaxStorage <= 0 ? 0 : Uranium;
    }
    public bool isEmpty() {
		// Medal counts toward emptiness even though ToString leaves it out.
		return Iridium == 0 && Carbon == 0 && Uranium == 0 && Medal == 0;
    }

	public override string ToString ()
	{
		return "Iridium: "+Iridium+" Carbon: "+Carbon+" Uranium: "+Uranium;
	}

	
}
