/// <summary>
/// A message carried by MessageDispatcher: its type names the listeners it reaches.
/// </summary>
public interface IMessage
{
    string type { get; set; }
    object sender { get; set; }
    object data { get; set; }
    float delay { get; set; }
    bool isSent { get; set; }
    bool isHandled { get; set; }
    int frameIndex { get; set; }

    void clear();
}

public delegate void messageHandler(IMessage rMessage);
