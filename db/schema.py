#!/usr/bin/env python3
"""Creates the game's DynamoDB tables and the rows read before any player exists, on the server that
the setting dynamodb.url names (env GAME_DYNAMODB_URL, else resources/settings.ini). Tables that exist stay."""
import os
import boto3

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))


def setting(key, env_overrides=True):
    env = os.environ.get("GAME_" + key.upper().replace(".", "_")) if env_overrides else None
    if env:
        return env
    with open(os.path.join(ROOT, "resources", "settings.ini")) as f:
        for line in f:
            k, _, v = line.strip().partition("=")
            if k.strip() == key:
                return v.strip()
    raise SystemExit("no setting " + key)


# table: (hash key, type), optional (range key, type); as the [DynamoDBHashKey]/[DynamoDBRangeKey]
# classes and the requests in src give them
TABLES = {
    "NextPlayerID": [("NextID", "S")],
    "player": [("username", "S")],
    "events": [("playerid", "N")],
    "galaxydata": [("playerid", "N")],
    "alliance": [("allid", "N")],
    "replay0": [("ts", "N"), ("id", "N")],
    "replay1": [("ts", "N"), ("id", "N")],
    "replay2": [("ts", "N"), ("id", "N")],
    "profile": [("playerid", "N")],
    "planet": [("playerid", "N"), ("planetid", "N")],
    "offers": [("playerid", "N")],
}
GAME_VERSION = "2"  # GameController.GameVersion


def main():
    db = boto3.client("dynamodb", endpoint_url=setting("dynamodb.url"), region_name="us-east-1",
                      aws_access_key_id="local", aws_secret_access_key="local")
    existing = set(db.list_tables()["TableNames"])
    for name, keys in TABLES.items():
        if name in existing:
            continue
        db.create_table(
            TableName=name,
            KeySchema=[{"AttributeName": k, "KeyType": t} for (k, _), t in zip(keys, ("HASH", "RANGE"))],
            AttributeDefinitions=[{"AttributeName": k, "AttributeType": kt} for k, kt in keys],
            BillingMode="PAY_PER_REQUEST")
    # The versions the server lets in: the project's own (settings.ini), whatever app version a start overrides.
    db.put_item(TableName="NextPlayerID", Item={
        "NextID": {"S": "Version"}, "ID": {"N": GAME_VERSION},
        "AltVersions": {"S": setting("app.version", env_overrides=False)}, "ServerStatus": {"N": "0"}})
    # One alliance to join, as nothing in the game founds one. It takes join requests; its first member, who
    # finds nobody there to answer a request, comes in directly and leads it.
    try:
        db.put_item(TableName="alliance", Item={
            "allid": {"N": "1"}, "name": {"S": "Pioneers"}, "info": {"S": ""}, "logo": {"S": "M11"},
            "jointype": {"N": "1"}, "faction": {"N": "2"}, "minmedals": {"N": "0"}, "maxmembercount": {"N": "50"},
            "mems": {"L": []}, "requests": {"L": []}, "invites": {"L": []}, "bans": {"L": []}},
            ConditionExpression="attribute_not_exists(allid)")
    except db.exceptions.ConditionalCheckFailedException:
        pass
    db.update_item(TableName="NextPlayerID", Key={"NextID": {"S": "NextID"}},
                   UpdateExpression="SET ID = if_not_exists(ID, :zero)",
                   ExpressionAttributeValues={":zero": {"N": "0"}})
    print("tables:", ", ".join(sorted(db.list_tables()["TableNames"])))


if __name__ == "__main__":
    main()
