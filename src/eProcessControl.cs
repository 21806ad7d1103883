/// <summary>
/// A UI element listener's answer: let the click go on to the next listener, or stop it.
/// </summary>
public enum eProcessControl
{
    CONTINUE_PROCESSING,
    STOP_PROCESSING,
}
