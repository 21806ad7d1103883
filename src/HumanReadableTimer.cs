/*
 * Drives a countdown display for a target UTC time, with optional text, slider, fill image and
 * camera-zoom scaling. A setDuration overload stores the end timestamp and arms the timer, and
 * Update then recomputes the remaining time each frame while the game timer is enabled. It redraws
 * the widgets only when the whole-second value changes, and sends OnTimerExpired once the end
 * passes. The static formatTime helpers build localized strings of at most a few units, using
 * separator terms looked up through ScriptLocalization.
 */
using UnityEngine;
using I2.Loc;
using System;
using UnityEngine.UI;

public class HumanReadableTimer : MonoBehaviour 
{
	#region Public Members

	[Tooltip("Clear this flag if you want to update the time manually")]
	public bool 			selfHandledTimer;
	public bool 			reversedLikeAProgressBar;
	[Tooltip("Can be left blank to use the Text component of the containing GameObject automatically")]
	public Text 			textFieldToUpdate;
	public Slider			timerSliderToUpdate;
	public Image			filledImageToUpdate;
	public Image			icon;
	public bool				sliderWholeNumbers = true;
	public CanvasGroup		canvasGroup;
	[Tooltip("Timer will start at game start, no matter if the GameObject is inactive")]
	public int				debugSeconds;

	[Header("Camera distance")]
	[Range(-10.0f, 10.0f)]
	public float m_camDistanceToZoomMultiplier = 0.0f;
	[Range(-100.0f, 100.0f)]
	public float m_camDistanceToZoomOffset = 1.0f;
	public Transform m_camDistanceTarget = null;

	#endregion

	/////////////////////////////////////////////////////////////////////////////////////////////
	////	PRIVATE MEMBERS
	///
	///
	private bool			active = false;
	private int				lastSeconds = -1;
	private int				totalSeconds = 0;
	private DateTime 		timeStamp = new DateTime();

	private const string	daySeparatorTerm = "Other/Human Readable Timer/Day separator";
	private const string	hourSeparatorTerm = "Other/Human Readable Timer/Hour separator";
	private const string	minuteSeparatorTerm = "Other/Human Readable Timer/Minute separator";
	private const string	secondSeparatorTerm = "Other/Human Readable Timer/Second separator";

	private void Start()
	{
		if(!textFieldToUpdate)
			textFieldToUpdate = GetComponent<Text>();

		if(!timerSliderToUpdate)
			timerSliderToUpdate = GetComponent<Slider>();

		// Applies debugSeconds only when no duration has been set by the time Start runs.
		if(totalSeconds == 0 && debugSeconds != 0)
		{
			setDuration(debugSeconds);
		}
	}

	private void Update()
	{
		if(!active || !Singleton<GameController>.instance.isGameTimerEnabled())
			return;

		// Zoom scaling runs even when the countdown itself is not self-handled.
		setZoomLevel();

		if(!selfHandledTimer)
			return;

		TimeSpan time = timeStamp - DateTime.UtcNow;

		// When the end has passed, the timer turns off, so this frame is the last one that
		// redraws.
		if(time.TotalSeconds < 0)
		{
			active = false;
			if(textFieldToUpdate)
				textFieldToUpdate.SendMessageUpwards("OnTimerExpired", SendMessageOptions.DontRequireReceiver);
		}

		// Comparing whole seconds limits redraws to roughly once per second. The -1 set by
		// setDuration forces the first redraw.
		if(lastSeconds != time.Seconds)
		{
			if(time.TotalSeconds < 0)
				time -= time;

			lastSeconds = time.Seconds;

			if(textFieldToUpdate)
				textFieldToUpdate.text = formatTime(time);

			if(timerSliderToUpdate)
			{
				float newSliderValue = (float)time.TotalSeconds;
				if(sliderWholeNumbers)
					newSliderValue = Mathf.FloorToInt(newSliderValue);

				timerSliderToUpdate.value = reversedLikeAProgressBar ? timerSliderToUpdate.maxValue - newSliderValue : newSliderValue;
			}

			if(filledImageToUpdate && totalSeconds != 0)
				filledImageToUpdate.fillAmount = (float)((Int32)time.TotalSeconds) / (float)totalSeconds;
		}
	}

	private void setZoomLevel()
	{
		if(m_camDistanceTarget == null)
			return;

		// InverseLerp clamps to 0..1, so the scale stays between offset and offset+multiplier.
		// With the defaults of 0 and 1 the scale is constantly 1.
		float zoom11 = Mathf.InverseLerp(BasicSingleton<PlayfieldCameraController>.instance.m_minFOV,
										 BasicSingleton<PlayfieldCameraController>.instance.m_maxFOV,
										 BasicSingleton<PlayfieldCameraController>.instance.m_curFOV);

		float scale = zoom11 * m_camDistanceToZoomMultiplier + m_camDistanceToZoomOffset;

		m_camDistanceTarget.localScale = new Vector3(scale, scale, scale);
	}

	public void setDuration(TimeSpan durationTime)
	{
		setDuration((Int32)durationTime.TotalSeconds);
	}

	public void setDuration(float durationSeconds, bool setMaxValue = true)
	{
		timeStamp = DateTime.UtcNow.AddSeconds(durationSeconds);
		active = true;
		// Resetting this guarantees Update redraws on the next frame even if the seconds digit
		// matches the old value.
		lastSeconds = -1;

		// Passing false keeps the previous total, so the fill image and slider range stay relative
		// to the original duration.
		if(setMaxValue)
			totalSeconds = (Int32)durationSeconds;

		if(timerSliderToUpdate)
		{
			timerSliderToUpdate.wholeNumbers = sliderWholeNumbers;
			timerSliderToUpdate.minValue = 0;
			timerSliderToUpdate.maxValue = totalSeconds;
			timerSliderToUpdate.value = reversedLikeAProgressBar ? 0 : totalSeconds;
		}
	}

	public bool setDuration(DateTime startTimeUtc, float durationSeconds)
	{
		// getDuration returns the full duration, not the time left, or 0 when there is no start,
		// no duration, or the end has already passed.
		float duration = getDuration(startTimeUtc, durationSeconds);

		if(duration == 0)
			return false;

		setDuration(duration);

		// Overwrites the now-based stamp from setDuration, so the remaining time accounts for
		// elapsed time. For example, a start 30 s ago with 100 s gives 70 s left, while the slider
		// maximum stays 100.
		timeStamp = startTimeUtc.AddSeconds(durationSeconds);

		if(timerSliderToUpdate)
			timerSliderToUpdate.maxValue = (Int32)duration;

		return true;
	}

	public static float getDuration(DateTime startTimeUtc, float durationSeconds)
	{
		if(startTimeUtc.Ticks == 0 || durationSeconds == 0)
			return 0;

		DateTime endTime = startTimeUtc.AddSeconds(durationSeconds);

		if(DateTime.UtcNow >= endTime)
			return 0;

		return (float)(endTime - startTimeUtc).TotalSeconds;
	}

	public static string formatTime(int seconds, bool minutesDecimal = false, int maxElements = 2, bool includeZeroes = false)
	{
		int elements = 0;
		int emptyElementIndex = 0;

		string returnValue = string.Empty;

		if(seconds < 0)
		{
			returnValue += "-";
			seconds = -seconds;
		}

		int remainingSeconds= seconds;
		// Splits into days, hours, minutes and seconds, stopping once maxElements units are
		// written. For example, 90061 seconds with the default limit of 2 gives one day and one
		// hour.
		int number = remainingSeconds / (24*60*60);
		if(number != 0)
		{
			returnValue += number + ScriptLocalization.Get(daySeparatorTerm) + " ";
			remainingSeconds %= 24*60*60;
			++elements;

			// emptyElementIndex records the largest unit written, 1 for days and 2 for hours. It
			// stops output after the next unit, so a zero gap is never skipped: 86460 seconds
			// yields only "1" plus the day separator.
			if(emptyElementIndex == 0)
				emptyElementIndex = 1;
		}
		
		if(elements == maxElements)
			return returnValue.Trim();

		number = remainingSeconds / (60*60);
		if(number != 0 || (includeZeroes && returnValue != string.Empty))
		{
			returnValue += number + ScriptLocalization.Get(hourSeparatorTerm) + " ";
			remainingSeconds %= 60 * 60;
			++elements;

			if(emptyElementIndex == 0)
				emptyElementIndex = 2;
		}
		
		if(elements == maxElements)
			return returnValue.Trim();

		if(emptyElementIndex == 1)
			return returnValue.Trim();

		if(minutesDecimal)
		{	
			// In decimal mode the minutes take a fraction and seconds are never added. For
			// example, 90 seconds becomes "1.5" plus the minute separator.
			float minute = (remainingSeconds / 60.0f);
			if(minute != 0 || (includeZeroes && returnValue != string.Empty))
			{
				returnValue += minute.ToString("0.##") + ScriptLocalization.Get(minuteSeparatorTerm);
			}
		}
		else
		{
			number = remainingSeconds / 60;
			if(number != 0 || (includeZeroes && returnValue != string.Empty))
			{
				returnValue += number + ScriptLocalization.Get(minuteSeparatorTerm) + " ";
				remainingSeconds %= 60;
				++elements;
			}
			
			if(elements == maxElements)
				return returnValue.Trim();

			if(emptyElementIndex == 2)
				return returnValue.Trim();

			number = remainingSeconds;
			// A zero input still prints "0" plus the seconds separator, so the result is never
			// empty.
			if(number != 0 || seconds == 0 || (includeZeroes && returnValue != string.Empty))
			{
				returnValue += number + ScriptLocalization.Get(secondSeparatorTerm);
			}
		}
		return returnValue.Trim();
	}

	public static string formatTimeSplitSeconds(float seconds)
	{
		// Zero returns an empty string. Otherwise one decimal place is kept, so 2.34 becomes "2.3"
		// plus the seconds separator.
		return seconds == 0 ? string.Empty : string.Format("{0:0.0}{1}", seconds, ScriptLocalization.Get(secondSeparatorTerm));
	}

	public static string formatTime(TimeSpan timeSpan, bool possibleZeroMinutes = false)
	{
		string returnValue = string.Empty;

		int elements = 0;
		int seconds = (Int32)timeSpan.TotalSeconds;

		if(timeSpan.Days != 0)
		{
			++elements;
			returnValue += timeSpan.Days + ScriptLocalization.Get(daySeparatorTerm) + " ";
		}
		if(timeSpan.Hours != 0)
		{
			++elements;
			returnValue += timeSpan.Hours + ScriptLocalization.Get(hourSeparatorTerm) + " ";
		}

		// Days and hours are always written when non-zero. Minutes and seconds are added only
		// while fewer than two units exist.
		if(elements < 2)
		{
			if(timeSpan.Minutes != 0 || (possibleZeroMinutes && seconds == 0))
			{
				++elements;
				returnValue += timeSpan.Minutes + ScriptLocalization.Get(minuteSeparatorTerm) + " ";
			}
		}
		
		if(elements < 2)
		{
			// A zero span prints "0" plus the minutes separator when possibleZeroMinutes is set,
			// and "0" plus the seconds separator otherwise.
			if(timeSpan.Seconds != 0 || (!possibleZeroMinutes && seconds == 0))
			{
				returnValue += timeSpan.Seconds + ScriptLocalization.Get(secondSeparatorTerm);
			}
		}

		return returnValue.Trim();
	}
}
