using UnityEngine;

/// <summary>
/// Eased interpolation between two values; t runs from 0 to 1 and is clamped.
/// Hermite eases in and out, Sinerp eases out, Coserp eases in, Berp overshoots and settles.
/// </summary>
public static class Mathfx
{
	public static float Lerp(float start, float end, float t)
	{
		return start + (end - start) * Mathf.Clamp01(t);
	}

	public static float Hermite(float start, float end, float t)
	{
		return Lerp(start, end, hermite(t));
	}

	public static Vector3 Hermite(Vector3 start, Vector3 end, float t)
	{
		return Vector3.LerpUnclamped(start, end, hermite(t));
	}

	public static float Sinerp(float start, float end, float t)
	{
		return Lerp(start, end, sinerp(t));
	}

	public static Vector3 Sinerp(Vector3 start, Vector3 end, float t)
	{
		return Vector3.LerpUnclamped(start, end, sinerp(t));
	}

	public static float Coserp(float start, float end, float t)
	{
		return Lerp(start, end, coserp(t));
	}

	public static Vector3 Coserp(Vector3 start, Vector3 end, float t)
	{
		return Vector3.LerpUnclamped(start, end, coserp(t));
	}

	public static float Berp(float start, float end, float t)
	{
		return start + (end - start) * berp(t);
	}

	public static Vector3 Berp(Vector3 start, Vector3 end, float t)
	{
		return Vector3.LerpUnclamped(start, end, berp(t));
	}

	public static float QuinticIn(float start, float end, float t)
	{
		t = Mathf.Clamp01(t);
		return start + (end - start) * t * t * t * t * t;
	}

	public static float QuinticOut(float start, float end, float t)
	{
		t = 1f - Mathf.Clamp01(t);
		return start + (end - start) * (1f - t * t * t * t * t);
	}

	/// <summary>
	/// Eases towards end, overshooting it by an amount set by overshoot (0 gives none) before
	/// settling.
	/// </summary>
	public static float Overshoot(float start, float end, float t, float overshoot)
	{
		float u = Mathf.Clamp01(t) - 1f;
		return start + (end - start) * (u * u * ((overshoot + 1f) * u + overshoot) + 1f);
	}

	/// <summary>
	/// Pulls back below start, then overshoots end, in the first and the second half.
	/// </summary>
	public static float InOutBack(float start, float end, float t, float overshoot = 1.70158f)
	{
		float s = overshoot * 1.525f;
		t = Mathf.Clamp01(t) * 2f;
		float f;
		if (t < 1f)
		{
			f = t * t * ((s + 1f) * t - s) / 2f;
		}
		else
		{
			t -= 2f;
			f = (t * t * ((s + 1f) * t + s) + 2f) / 2f;
		}
		return start + (end - start) * f;
	}

	/// <summary>
	/// Back ease-out in the time/begin/change/duration form: begin + change at time = duration.
	/// </summary>
	public static double BackEaseOut(double time, double begin, double change, double duration)
	{
		const double s = 1.70158;
		double u = time / duration - 1.0;
		return change * (u * u * ((s + 1.0) * u + s) + 1.0) + begin;
	}

	private static float hermite(float t)
	{
		t = Mathf.Clamp01(t);
		return t * t * (3f - 2f * t);
	}

	private static float sinerp(float t)
	{
		return Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f);
	}

	private static float coserp(float t)
	{
		return 1f - Mathf.Cos(Mathf.Clamp01(t) * Mathf.PI * 0.5f);
	}

	/// <summary>
	/// A damped swing about 1: rises past it (by about a fifth), swings back and comes to rest at 1.
	/// </summary>
	private static float berp(float t)
	{
		t = Mathf.Clamp01(t);
		float u = 1f - t;
		return 1f - u * u * u * Mathf.Cos(2.5f * Mathf.PI * t);
	}
}
