/// <summary>
/// Build-menu category of a unit or building (Killable.m_buildCategory); landing pads disable
/// categories in their build screen. None is the default of anything not put in a category.
/// </summary>
public enum eBuildCategory
{
    None,
    Hero,
}
