/// <summary>
/// Resource kinds. The first five index per-resource arrays (ResourceEmitter.targetObjects,
/// HomeBaseController's collector ships) in this order.
/// </summary>
public enum eResourceType
{
    Iridium,
    Carbon,
    Uranium,
    Quanta,
    XP,
    None,
}
