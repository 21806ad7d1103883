using UnityEngine;

public class DummySendMessage : MonoBehaviour
{ 
    /// <summary>
    /// Send a message through SendMessageUpwards. Used to send messages from prefabs instantiated to the screen.
    /// </summary>
    /// <param name="message"></param>
    public void sendMessageProxy(string message)
    {
        // Without a receiver above this object, Unity logs an error about the missing receiver.
        SendMessageUpwards(message);
    }
}
