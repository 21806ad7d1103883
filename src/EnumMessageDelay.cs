/// <summary>
/// Static float delay values: zero, minus one, and one second.
/// </summary>
public class EnumMessageDelay
{
    public static float kImmediate = 0;

    public static float kNextUpdate = -1;

    public static float kOneSecond = 1.0f;
}
