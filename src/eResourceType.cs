/// <summary>
/// Resource kinds. None is 0, the value of a planet that makes no resource; HomeBaseController
/// keeps its collector ships in the slots 1 to 4, Iridium to Quanta.
/// </summary>
public enum eResourceType
{
    None,
    Iridium,
    Carbon,
    Uranium,
    Quanta,
    XP,
}
