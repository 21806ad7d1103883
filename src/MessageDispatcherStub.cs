/*
 * Persistent driver for the static MessageDispatcher. It calls MessageDispatcher.Update every
 * frame and advances the dispatcher's frame index at the end of every frame. When disabled, it
 * clears queued messages and listeners.
 */
using System.Collections;
using UnityEngine;

public sealed class MessageDispatcherStub : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public IEnumerator Start()
    {
        // Start returns IEnumerator, so Unity runs it as a coroutine; one WaitForEndOfFrame
        // instance is reused on every pass.
        var lWaitForEndOfFrame = new WaitForEndOfFrame();

        while (true)
        {
            yield return lWaitForEndOfFrame;

            MessageDispatcher.m_frameIndex++;
        }
    }

    void Update()
    {
        MessageDispatcher.Update();
    }

    public void OnDisable()
    {
        MessageDispatcher.clearMessages();
        MessageDispatcher.clearListeners();
    }
}
