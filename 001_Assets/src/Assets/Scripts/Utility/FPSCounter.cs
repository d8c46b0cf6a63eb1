using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	// Frames/second indicator; the result is kept in FPSText.
	//
	// It calculates frames/second over each updateInterval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this not by simply counting frames per interval, but
	// by accumulating FPS for each frame. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.


	public float updateInterval = 0.5f;
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	
	public string FPSText = string.Empty;
	
		
	void Start()
	{
		timeleft = updateInterval;
	}
	
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Time.deltaTime is scaled by timeScale, so this gives the real per-frame rate. Frames of
		// 0.2s and 0.1s add 5 + 10, shown as 7.5.
		accum += Time.timeScale / Time.deltaTime;
		++frames;
		
		// Interval ended - update FPS text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			FPSText = string.Empty + (accum/frames).ToString("f2");
			// Any overshoot past zero is dropped, not carried into the next interval.
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
