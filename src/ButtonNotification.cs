/*
 * Shows a badge with a count or "!" on a button. One sentinel value in m_value stands for the
 * exclamation state; the bubble is hidden for zero and negative counts.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ButtonNotification : MonoBehaviour
{
	public GameObject m_notificationBubble;
	public Text m_numberText;

	/// <summary>
	/// Sentinel that setValue shows as "!" instead of a number.
	/// </summary>
	const int c_exclamationValue = -99999;
	int m_value = 99;
	void Awake()
	{
		// Applies the starting value of 99 so the bubble and text match m_value before any caller
		// sets it.
		setValue(m_value);
	}

	public void setValue(int value)
	{
		m_value = value;
		if (m_notificationBubble)
		{
			m_notificationBubble.SetActive(value > 0 || value == c_exclamationValue);
		}
		if (m_numberText)
		{
			m_numberText.text = value == c_exclamationValue ? "!" : value.ToString();
		}
	}

	public int getValue()
	{
		return m_value;
	}

	public void setExclamation(bool showExclamation = true)
	{
		setValue(showExclamation ? c_exclamationValue: 0);
	}
}
