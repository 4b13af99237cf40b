using System.Diagnostics;
using UnityEngine;

/// <summary>
/// The park's clock in seconds, readable from worker threads. It advances by one fixed step on
/// each unpaused simulation tick and is set back when a park is loaded.
/// </summary>
public static class ThreadTime
{
	/// <summary>
	/// Sine-driven animations use wrappedTime; wrapping every hour keeps the float precise.
	/// </summary>
	private const double wrapPeriod = 3600;

	private static readonly Stopwatch clock = Stopwatch.StartNew();

	public static double time { get; private set; }

	public static float timeFloat
	{
		get { return (float)time; }
	}

	public static float wrappedTime
	{
		get { return (float)(time % wrapPeriod); }
	}

	/// <summary>
	/// Seconds since start-up, running on while the game is paused.
	/// </summary>
	public static float realTime
	{
		get { return (float)clock.Elapsed.TotalSeconds; }
	}

	public static void reset(double newTime)
	{
		time = newTime;
	}

	public static void update()
	{
		time += Time.fixedDeltaTime;
	}
}
