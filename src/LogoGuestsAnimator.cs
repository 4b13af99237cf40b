/*
 * Walks pooled copies of a guest object along a Bezier curve in either direction. Awake builds an
 * arc-length table for the curve and a pool of 21 guests: the template plus 20 clones. Update
 * spawns one pooled guest every 1 to 5 seconds and moves each active guest a distance along the
 * curve in unscaled time. It returns a guest to the pool when it walks off either end.
 * getTForDistance turns walked distance into a curve parameter, so guests keep an even speed
 * however unevenly the curve's parameter is spread.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogoGuestsAnimator : MonoBehaviour
{
	public GameObject guest;
	public BezierCurve bezierCurve;

	private List<LogoGuest> logoGuests = new List<LogoGuest>();
	private List<LogoGuest> inactiveLogoGuests = new List<LogoGuest>();

	private class LogoGuest
	{
		public GameObject gameObject;
		public float walkingSpeed;
		public float walkingPosition;
		public float walkingDirection;
		public float walkingWobble;
	}

	/// <summary>
	/// arcLengths[i] is the polyline length from t = 0 to t = i/100, so the entries rise from 0 and
	/// the last one is the total length.
	/// </summary>
	private float[] arcLengths;
	private const int lengthCount = 100;
	private float t;

	private float logoGuestSpawnDelay;

	void Awake()
	{
		arcLengths = new float[lengthCount + 1];
		arcLengths[0] = 0f;

		Vector3 oldPoint = getPoint(0f);
		float length = 0f;
		for (int i = 1; i <= lengthCount; i++)
		{
			float t = (float) i / lengthCount;
			Vector3 newPoint = getPoint(t);
			length += (newPoint - oldPoint).magnitude;
			arcLengths[i] = length;
			oldPoint = newPoint;
		}

		LogoGuest guest = new LogoGuest();
		guest.gameObject = this.guest;
		this.guest.transform.localPosition = Vector3.zero;
		inactiveLogoGuests.Add(guest);
		for (int i = 0; i < 20; i++)
		{
			guest = new LogoGuest();
			guest.gameObject = Instantiate(this.guest, transform);
			inactiveLogoGuests.Add(guest);
		}
	}

	void Update()
	{
		//attempt to spawn logo guest
		if (inactiveLogoGuests.Count > 0)
		{
			logoGuestSpawnDelay -= Time.unscaledDeltaTime;
			if (logoGuestSpawnDelay < 0)
			{
				//spawn guest
				LogoGuest guest = inactiveLogoGuests[inactiveLogoGuests.Count - 1];
				inactiveLogoGuests.RemoveAt(inactiveLogoGuests.Count - 1);

				guest.walkingSpeed = Random.Range(0.75f, 1.25f);
				// Direction is +1 or -1; it also mirrors the object through its x scale and picks
				// the start end: 0 walking forward, the full length walking back.
				guest.walkingDirection = Random.Range(0, 2) == 0 ? 1 : -1;
				guest.walkingWobble = Random.value * 10;
				guest.gameObject.transform.localScale = new Vector3(guest.walkingDirection, 1, 1);
				if (guest.walkingDirection < 0)
					guest.walkingPosition = getLength();
				else
					guest.walkingPosition = 0;

				logoGuests.Add(guest);

				logoGuestSpawnDelay = Random.Range(1f, 5f);
			}
		}

		//update active logo guests
		for (int i = logoGuests.Count - 1; i >= 0; i--)
		{
			LogoGuest guest = logoGuests[i];
			// The speed is 12 length units per second times a factor of 0.75 to 1.25.
			guest.walkingPosition += Time.unscaledDeltaTime * 12 * guest.walkingSpeed * guest.walkingDirection;
			guest.walkingWobble += Time.unscaledDeltaTime * 8 * guest.walkingSpeed;

			// Iterating backwards lets RemoveAt drop a guest without skipping the next one. This
			// bounds check also keeps getTForDistance inside the table.
			if(guest.walkingPosition > getLength() || guest.walkingPosition < 0)
			{
				logoGuests.RemoveAt(i);
				inactiveLogoGuests.Add(guest);
			}
			else
			{
				Vector3 positoin = getPoint(getTForDistance(guest.walkingPosition));
				positoin.y += Mathf.Sin(guest.walkingWobble) * 0.6f;
				guest.gameObject.transform.localPosition = positoin;
			}
		}
	}

	/// <summary>
	/// The last midpoint the binary search probes is either the start of the segment holding
	/// distance or the first entry at or past it. Stepping back one when it overshoots gives the
	/// segment start, then the code interpolates linearly within that segment. Example: with
	/// arcLengths[3] = 6, arcLengths[4] = 10 and distance 8, it ends on index 3 with interpolation
	/// 0.5 and returns 3.5 / 100 = 0.035.
	/// </summary>
	public float getTForDistance(float distance)
	{
		//binary search to find closest one
		int left = 0;
		int right = lengthCount;
		int closestIndex = 0;

		while (left < right)
		{
			closestIndex = left + (right - left) / 2;
			if (arcLengths[closestIndex] < distance)
				left = closestIndex + 1;
			else
				right = closestIndex;
		}

		if (arcLengths[closestIndex] > distance)
			closestIndex--;

		float closesArcLength = arcLengths[closestIndex];
		if (closesArcLength == distance)
			return (float) closestIndex / lengthCount;

		float interpolation = (distance - closesArcLength) / (arcLengths[closestIndex + 1] - closesArcLength);
		return (float) (closestIndex + interpolation) / lengthCount;
	}

	public float getLength()
	{
		return arcLengths[lengthCount];
	}

	public Vector3 getPoint(float t)
	{
		return bezierCurve.getPoint(t);
	}
}
