/// <summary>
/// Components under a CWScreen that want to know when the screen is shown.
/// </summary>
public interface IOnCWScreenEnable
{
    void OnCWScreenEnable();
}

/// <summary>
/// Components under a CWScreen that want to know when the screen is hidden.
/// </summary>
public interface IOnCWScreenDisable
{
    void OnCWScreenDisable();
}
