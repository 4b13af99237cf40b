using UnityEngine;

public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;

	private float accum = 0;
	//FPS accumulated over the interval
	private int frames = 0;
	//Frames drawn over the interval
	private float timeleft;
	//Left time for current interval
	private float fps;
	private float frameTime;

	void Start()
	{
		timeleft = updateInterval;
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Dividing timeScale by deltaTime gives frames per second of game time, so slow motion
		// lowers the reading.
		accum += Time.timeScale/ Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			fps = accum / frames;
			// Frame time in milliseconds; for example 50 fps gives 20 ms.
			frameTime = 1000f / fps;
			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}

	void OnGUI ()
	{

		// Display the fps and round to 2 decimals
	    string text = string.Format("{0:F2} FPS / {1:F2}ms", fps, frameTime);
		GUI.Label(new Rect(200, Screen.height - 80, 200, 20), text);
	}
}
