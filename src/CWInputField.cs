/*
 * Extends Unity's InputField with three callbacks: keyboard done, text changed, and selection
 * changed. Update polls the touch keyboard and compares the text with the last reported value.
 * Clicks and selection changes report through the same callbacks.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class CWInputField : UnityEngine.UI.InputField
{
	public Action m_doneAction;
	public Action<string> m_textChangedAction;
	public Action<bool> m_selectChangedAction;
	string oldText;

	protected override void Awake()
	{
		base.Awake();
		oldText = text;
	}
	
	void Update()
	{
		// Fires on each frame in which the touch keyboard reports done and not cancelled.
		if (m_Keyboard != null && m_Keyboard.done && !m_Keyboard.wasCanceled && m_doneAction != null)
		{
			m_doneAction();
		}

		// A change is found by comparing hash codes with the last reported text, which is updated
		// before the callback runs.
		if (text.GetHashCode() != oldText.GetHashCode() && m_textChangedAction != null)
		{
			oldText = text;
			m_textChangedAction(text);
		}
	}

	public void Clear()
	{
		// Resets both strings, so the cleared text does not trigger the change callback on the
		// next Update.
		oldText = text = string.Empty;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);

		if (m_textChangedAction != null)
		{
			// A click reports the current text even when it has not changed.
			m_textChangedAction(text);
		}
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);

		if (m_selectChangedAction != null)
		{
			m_selectChangedAction(true);
		}
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);

		if (m_selectChangedAction != null)
		{
			m_selectChangedAction(false);
		}
	}
}
