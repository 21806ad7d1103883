using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An element on the resource popup, animates (really ugly) transitions between numbers, like a sevenish segment display.
/// </summary>
public class EvaluateElement : MonoBehaviour
{
    public Image image;
    public Text amountText;
    public Text popupText;

    /// <summary>
    /// Fires off when lerping starts.
    /// </summary>
    public const string c_lerpingStartedMessage = "Evaluate Element Started";

    /// <summary>
    /// Fires off when lerping ends.
    /// </summary>
    public const string c_lerpingStoppedMessage = "Evaluate Element Stopped";

    /// <summary>
    /// Attached to the same GameObject that contains the button that triggers the popup, disables
    /// it when not needed.
    /// </summary>
    [SerializeField]
    private Graphic popupEnabler;

    /// <summary>
    /// lerpFactor stays 0 until it is read from the resources screen, and the animation does not
    /// advance while it is 0.
    /// </summary>
    private bool animateAmountEnabled;
    private int targetAmount;
    private float lerpingAmount;
    private float lerpFactor;

    public void enablePopup(bool enable)
    {
        if (popupEnabler) { popupEnabler.raycastTarget = enable; }
    }

    /// <summary>
    /// Starts rolling animation on the label.
    /// </summary>
    /// <param name="targetValue"></param>
    public void startLerpingAnimation(int startValue, int targetValue)
    {
        targetAmount = targetValue;

        lerpingAmount = startValue;
        // Equal start and target skip the animation; the stopped message follows the started one at once.
        animateAmountEnabled = startValue == targetValue ? false : true;

        MessageDispatcher.sendMessage(c_lerpingStartedMessage, 0);
        if (!animateAmountEnabled) { MessageDispatcher.sendMessage(c_lerpingStoppedMessage, 0); }
    }

    // Update is called once per frame
    void Update()
    {
        if (!animateAmountEnabled) { return; }

        //if the number is close enough, we're done.
        int roundedLerp = Mathf.RoundToInt(lerpingAmount);
        // Ends when the rounded value reaches the target; Lerp on its own only approaches it.
        if (roundedLerp == targetAmount)
        {
            animateAmountEnabled = false;
            return;
        }

        //if we don't have amount text, we can't evaluate the numbers on screen.
        if (!amountText) { return; }

        //if the lerp factor is not set, try to set it.
        if (lerpFactor == 0)
        {
            // The factor is fetched once per frame until it becomes non-zero, because the screen
            // may not exist yet.
            GUIController.instance.getScreenByType(ScreenType.resources, screen =>
            {
                if (screen)
                {
                    lerpFactor = ((ResourceHUDScreenController) screen)._lerpFactor;
                }   
            });
        }

        // Each frame moves a fixed fraction of the remaining distance. Example: factor 5 and delta
        // 0.02 close 10% of the gap, so 0 toward 100 gives 10 on the first frame.
        lerpingAmount = Mathf.Lerp(lerpingAmount, targetAmount, lerpFactor * GameController.deltaTime);
        amountText.text = Mathf.RoundToInt(lerpingAmount).ToString();

        //finish evaluation anim if the number matches
        if (Mathf.RoundToInt(lerpingAmount) == targetAmount)
        {
            // Sent once, in the frame the target is reached; the next frame stops the animation
            // without sending it again.
            MessageDispatcher.sendMessage(c_lerpingStoppedMessage, 0);
        }
    }

    private void OnDisable()
    {
        // Disabling mid-roll still sends the stopped message, so started and stopped messages stay
        // paired.
        if (Mathf.RoundToInt(lerpingAmount) != targetAmount)
        {
            MessageDispatcher.sendMessage(c_lerpingStoppedMessage, 0);
        }
    }
}
