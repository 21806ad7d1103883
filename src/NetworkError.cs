/// <summary>
/// Why GameController.connectionLost was called. The names are also the localization keys of
/// the network error screen ("Loading screen/&lt;name&gt;/Title"), so they must not be renamed.
/// </summary>
public enum NetworkError
{
    ConnectionLost,
    BackgroundTimeout,
    UserTimeout,
    UserTimeInvalid,
}
