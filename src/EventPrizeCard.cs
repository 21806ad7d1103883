/*
 * Holds the rank text, prize text and rect for a single prize card.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventPrizeCard : MonoBehaviour
{
    public Text rankText;
    public Text priceText;
    public RectTransform myRect;
}
