/// <summary>
/// Kind of an offline event; stored as the leading byte of a serialized event, so the values
/// must stay as they are. None is another name for NoEvent.
/// </summary>
public enum eOfflineEventTypes : byte
{
    NoEvent = 0,
    HomebaseAttacked = 1,
    AttackedInfoUpload = 2,
    ResourcebaseAttacked = 3,
    ColonyLost = 4,
    HomebaseScouted = 5,

    None = NoEvent,
}
