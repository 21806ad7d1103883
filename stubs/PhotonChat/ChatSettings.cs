// Stand-in for Photon Chat's ChatSettings (the settings asset holding the chat application id): a plain settings
// object; the local chat server needs no real application id.
public class ChatSettings
{
    private static ChatSettings s_instance;

    public string AppId = "local-chat";

    public static ChatSettings Instance
    {
        get { return s_instance ?? (s_instance = new ChatSettings()); }
    }
}
