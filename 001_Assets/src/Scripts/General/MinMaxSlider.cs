/*
 * Draws a min/max range as two half-width GUI sliders split by an 8-pixel gap, then lifts max to
 * min if they crossed.
 */
using UnityEngine;

public static class MinMaxSlider {
	public static void Draw(Rect position, ref float min, ref float max, float minLimit, float maxLimit) {
		float half = position.width / 2;
		min = GUI.HorizontalSlider(new Rect(position.x, position.y, half - 4, position.height), min, minLimit, maxLimit);
		max = GUI.HorizontalSlider(new Rect(position.x + half + 4, position.y, half - 4, position.height), max, minLimit, maxLimit);
		if (min > max) {
			max = min;
		}
	}
}
