/// <summary>
/// Static integer codes for the two recipient kinds: 0 for name, 1 for tag.
/// </summary>
public class EnumMessageRecipientType
{
    public static int kName = 0;

    public static int kTag = 1;
}
