/// <summary>
/// Declares a singleton type through BasicSingleton, adding no members of its own.
/// </summary>
public class AllianceSuperAdmin : BasicSingleton<AllianceSuperAdmin>
{
}
