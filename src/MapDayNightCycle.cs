/*
 * Runs a day clock from 0 to 24.9 in FixedUpdate. The sky sprite's tint blends between time-keyed
 * colours taken in time order. An HSV effect drifts toward the midnight values in the first half
 * of the day and the noon values in the second. A camera is switched on as the lights. Start must
 * sort the keys before setFirstSkyColor, which needs at least two keys. When the clock reaches
 * 24.9 it wraps to 0 and the cycle restarts from the current tint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public class MapDayNightCycle : MonoBehaviour
{
	[Range(-180f, 180f)]
	public float noonHue;
	[Range(-100f, 100f)]
	public float noonSaturation;
	[Range(-100f, 100f)]
	public float noonValue;
	[Range(-180f, 180f)]
	public float midnightHue;
	[Range(-100f, 100f)]
	public float midnightSaturation;
	[Range(-100f, 100f)]
	public float midnightValue;
	[Range(0f, 24f)]
	public float currentTime;

	[SerializeField]
	public skyColor[] skyColorList;
	public SpriteRenderer skySprite;
	public CC_HueSaturationValue hueSaturation;
	public skyColor transitionfromColor;
	public skyColor transitionToColor;
	public float lightsOnTime;
	public float lightsOffTime;
	public Camera lightsCamera;

	private bool lightsAreOn;
	private Vector2 colorTransitionTimeframe;
	private Color lastColorFrom;
	public float timeTransitionSpeed = 1f;
	/// <summary>
	/// Copy of skyColorList in time order, built once in Start; keys added or removed later do not
	/// reach it.
	/// </summary>
	private List<skyColor> sortedList = new List<skyColor>();

	private int SortByTime(skyColor col1, skyColor col2)
	{
		return col1.time.CompareTo(col2.time);
	}

	private void Start()
	{
		for (int i = 0; i < skyColorList.Length; i++)
			sortedList.Add(skyColorList[i]);

		sortedList.Sort(SortByTime);
		setFirstSkyColor(false);
	}

	private void FixedUpdate()
	{
		float step = Time.deltaTime * timeTransitionSpeed;
		// The clock stops exactly on 24.9, so the equality check below can match it. With
		// timeTransitionSpeed 1, one clock hour passes per second.
		currentTime = Mathf.MoveTowards(currentTime, 24.9f, step);
		updateSkyColor();
		updateHueSaturation();

		// 12.45 is half of 24.9. Lights go off only in the second half, once lightsOffTime has
		// passed, and go on only in the first half, once lightsOnTime has passed.
		if (lightsAreOn && currentTime >= lightsOffTime && currentTime > 12.45f)
		{
			lightsAreOn = false;
			lightsCamera.enabled = false;
		}
		else if (!lightsAreOn && currentTime >= lightsOnTime && currentTime < 12.45f)
		{
			lightsAreOn = true;
			lightsCamera.enabled = true;
		}

		if (currentTime == 24.9f)
		{
			currentTime = 0f;
			setFirstSkyColor(true);
		}
	}

	private void updateHueSaturation()
	{
		if (currentTime < 12.45f)
		{
			// progress is used as the largest step per frame: at time 6.225 it is 0.5, so each
			// value moves at most 0.5 toward its midnight target.
			float progress = currentTime / 12.45f;
			hueSaturation.hue = Mathf.MoveTowards(hueSaturation.hue, midnightHue, progress);
			hueSaturation.value = Mathf.MoveTowards(hueSaturation.value, midnightValue, progress);
			hueSaturation.saturation = Mathf.MoveTowards(hueSaturation.saturation, midnightSaturation, progress);
		}
		else
		{
			float progress = (currentTime - 12.45f) / 12.45f;
			hueSaturation.hue = Mathf.MoveTowards(hueSaturation.hue, noonHue, progress);
			hueSaturation.value = Mathf.MoveTowards(hueSaturation.value, noonValue, progress);
			hueSaturation.saturation = Mathf.MoveTowards(hueSaturation.saturation, noonSaturation, progress);
		}
	}

	private void setFirstSkyColor(bool maintainLastSpriteTint)
	{
		transitionfromColor = sortedList[0];
		transitionToColor = sortedList[1];
		colorTransitionTimeframe.x = 0f;
		// The first span wraps around the end of the day: keys at 2 and 8 give 24.9 - 2 + 8 =
		// 30.9.
		colorTransitionTimeframe.y = 24.9f - transitionfromColor.time + transitionToColor.time;

		// Keeping the current tint as the blend start stops the colour from jumping when the clock
		// wraps.
		if (maintainLastSpriteTint)
			lastColorFrom = skySprite.color;
		else
			skySprite.color = lastColorFrom = transitionfromColor.color;

		hueSaturation.hue = noonHue;
		hueSaturation.value = noonValue;
		hueSaturation.saturation = noonSaturation;
		lightsAreOn = false;
		lightsCamera.enabled = false;
	}

	private void updateSkyColor()
	{
		// With keys at 6 and 12 and the clock at 9, progress is 0.5. The blend starts from
		// lastColorFrom, not from the from key's colour.
		float progress = (currentTime - transitionfromColor.time) / (transitionToColor.time - transitionfromColor.time);
		Color color = Color.Lerp(lastColorFrom, transitionToColor.color, progress);

		// Once the to key is reached the next pair of keys begins, and the colour worked out this
		// frame is still applied.
		if (progress >= 1f)
			setCurrentSkyColor(getNextSkyColor(transitionToColor));

		color.a = 1f;
		skySprite.color = color;
	}

	/// <summary>
	/// Grows the array by one and adds a default key (time 0, clear colour). skyColor is a struct,
	/// so the value returned is a copy and changing it does not change the array.
	/// </summary>
	public skyColor addSkyColor()
	{
		if (skyColorList == null)
		{
			skyColorList = new skyColor[1];
		}
		else
		{
			skyColor[] newList = new skyColor[skyColorList.Length + 1];
			for (int i = 0; i < skyColorList.Length; i++)
				newList[i] = skyColorList[i];
			skyColorList = newList;
		}

		skyColorList[skyColorList.Length - 1] = default(skyColor);
		return skyColorList[skyColorList.Length - 1];
	}

	public void removeSkyColor(skyColor inColor)
	{
		// A single key leaves the list null, not empty; addSkyColor handles null.
		if (skyColorList.Length == 1)
		{
			skyColorList = null;
		}
		else
		{
			skyColor[] newList = new skyColor[skyColorList.Length - 1];
			int index = 0;
			for (int i = 0; i < skyColorList.Length; i++)
			{
				// Drops every key equal to inColor by value. If no key matches, the index bound
				// stops the copy and the last key is the one dropped.
				if (skyColorList[i] != inColor && index < newList.Length)
				{
					newList[index] = skyColorList[i];
					index++;
				}
			}
			skyColorList = newList;
		}
	}

	private skyColor getNextSkyColor(skyColor inColor)
	{
		// A key that is not found gives IndexOf -1, so the first sorted key is returned; after the
		// last key the list wraps to the first.
		int nextIndex = sortedList.IndexOf(inColor) + 1;
		if (nextIndex >= sortedList.Count)
			return sortedList[0];

		return sortedList[nextIndex];
	}

	private void setCurrentSkyColor(skyColor inColor)
	{
		transitionfromColor = transitionToColor;
		transitionToColor = inColor;
		lastColorFrom = transitionfromColor.color;
		colorTransitionTimeframe.x = transitionfromColor.time;
		colorTransitionTimeframe.y = transitionToColor.time;
		// Overwrites the value set above, so the blend starts from the current sprite tint.
		lastColorFrom = skySprite.color;
	}

	public void setSkyColorAtTime(float inTime)
	{
		// 999 is above any key time in the 0 to 24.9 range. The loop finds the earliest key at or
		// after inTime, and the first sorted key is used when no key is that late.
		float closestTime = 999f;
		skyColor closestColor = sortedList[0];

		for (int i = 0; i < skyColorList.Length; i++)
		{
			if (skyColorList[i].time >= inTime && skyColorList[i].time < closestTime)
			{
				closestTime = skyColorList[i].time;
				closestColor = skyColorList[i];
			}
		}

		if (closestTime == 999f)
			closestColor = sortedList[0];

		currentTime = inTime;
		// The key before closestColor becomes the from key, so the blend runs between the keys around inTime.
		transitionToColor = sortedList[(sortedList.IndexOf(closestColor) + sortedList.Count - 1) % sortedList.Count];
		setCurrentSkyColor(closestColor);

		// Keys at 6 and 12 with inTime 9 give from 6 and to 12, and the sprite snaps to the colour
		// of key 6.
		Color color = transitionfromColor.color;
		color.a = 1f;
		skySprite.color = lastColorFrom = color;
	}

	[Serializable]
	public struct skyColor
	{
		public float time;
		public Color color;

		/// <summary>
		/// Equals on the struct compares time and color field by field.
		/// </summary>
		public static bool operator ==(skyColor c1, skyColor c2)
		{
			return c1.Equals(c2);
		}

		public static bool operator !=(skyColor c1, skyColor c2)
		{
			return !c1.Equals(c2);
		}
	}
}
