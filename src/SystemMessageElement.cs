/*
 * Displays one system message that stays fully visible, then fades out and destroys itself.
 * setupMessage sets the text, color and timings, and Update counts down the single timer that
 * drives both the alpha and the destruction.
 */
using UnityEngine;

public class SystemMessageElement : MonoBehaviour
{
    UnityEngine.UI.Text text; 
    CanvasGroup canvasGroup;
    Color textColor = Color.white;
    float fadeOutTime = 2f;
    /// <summary>
    /// Lifetime including the fade: with the defaults, alpha is min(timer / 2, 1), so the message
    /// is opaque for 8 s, fades over the last 2 s (at timer 1, alpha is 0.5) and is destroyed at 0.
    /// </summary>
    float fadeOutTimer = 2f + 8f;

    void Awake()
    {
        text = GetComponentInChildren<UnityEngine.UI.Text>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        fadeOutTimer = fadeOutTimer - GameController.deltaTime;
        // A zero fade time skips the alpha update, which avoids dividing by zero.
        if (fadeOutTime != 0.0f)
        {
            canvasGroup.alpha = Mathf.Min(fadeOutTimer / fadeOutTime, 1.0f);
        }
        if (fadeOutTimer <= 0.0f)
        {
            Destroy(gameObject);
        }
    }

    public void setupMessage(SystemMessages.SystemMessageData messageData)
    {
        if (messageData == null || string.IsNullOrEmpty(messageData.message))
        {
            Destroy(gameObject);
            return;
        }

        text.text = messageData.message;
        CWUtil.changeCaseIfNeeded(text);
        if (messageData.color != null)
        {
            textColor = (Color)messageData.color;
        }
        text.color = textColor;
        // messageDuration replaces the whole lifetime, with the fade included.
        if (messageData.messageDuration != null)
            fadeOutTimer = (float)messageData.messageDuration;
        if (messageData.fadeOutDuration != null)
            fadeOutTime = (float)messageData.fadeOutDuration;
    }
}
