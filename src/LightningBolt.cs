/*
 * Builds a jagged lightning line by repeatedly splitting a straight segment at a sideways-jittered
 * midpoint. The result is shown in the attached LineRenderer, which then fades and thins over
 * about half a second before the object destroys itself. Forks spawn new bolts from midpoints,
 * each with the current offset, half the fork chance and a narrower width, and each fork runs the
 * same routine on its own. The points must be set before Start, because the coroutine reads them
 * only once, at its beginning.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
	[System.NonSerialized]
	public float maximumOffset = 10;
	
	[System.NonSerialized]
	public float forkChance = 0.1f;

	[System.NonSerialized]
	public float width = 0.4f;
	
	private struct Segment
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		public Segment(Vector3 startPoint, Vector3 endPoint)
		{
			this.startPoint = startPoint;
			this.endPoint = endPoint;
		}
	}

	private List<Segment> segmentList = new List<Segment>();
	
	private Vector3 startPoint = Vector3.up;
	
	private Vector3 endPoint = Vector3.zero;

	private LineRenderer line;

	private void Start()
	{
		line = gameObject.GetComponent<LineRenderer>();
		StartCoroutine(Lightning());
	}

	public void setPoints(Vector3 start, Vector3 end)
	{
		startPoint = start;
		endPoint = end;
	}

	//Generate line segments and move them about to create lightning
	private IEnumerator Lightning()
	{
		segmentList.Add(new Segment(startPoint, endPoint));
		float offset = maximumOffset;
		// The number of passes is min(startPoint.y / 10, 5). A start height of 35 gives 4 passes
		// and 16 segments; a start at or below y 0 leaves one straight segment.
		for (int i = 0; i < System.Math.Min(startPoint.y / 10, 5); i++)
		{
			List<Segment> newSegments = new List<Segment>();
			foreach (var segment in segmentList)
			{
				var midpoint = ((segment.startPoint + segment.endPoint)/2);
				// Jitter is only in x and z; the midpoint keeps the average height.
				midpoint += new Vector3(Random.Range(-offset, offset),0, Random.Range(-offset, offset));
				
				newSegments.Add(new Segment(segment.startPoint, midpoint));
				newSegments.Add(new Segment(midpoint, segment.endPoint));
				
				if (Random.value < forkChance)
				{
					// The fork continues the start-to-midpoint direction plus jitter, scaled by
					// 0.7, from the midpoint. It becomes a separate bolt object and is not added
					// to this bolt's segments.
					var forkEnd = (midpoint - segment.startPoint + new Vector3(Random.Range(-offset, offset),0, Random.Range(-offset, offset))) * 0.7f + midpoint;
					var fork = Instantiate(ScriptableSingleton<AssetManager>.Instance.lightningBoltGO);
					fork.startPoint = midpoint;
					fork.endPoint = forkEnd;
					fork.maximumOffset = offset;
					fork.forkChance = forkChance / 2;
					fork.width = width * 0.7f;
				}
			}
			segmentList = newSegments;
			
		
			// Halving the offset each pass makes later splits add smaller kinks.
			offset *= 0.5f;
		}

		// convert segment list into list of points
		line.positionCount = segmentList.Count+1;
		// Segments stay in path order, so each segment's start followed by the last end gives N+1
		// points for N segments.
		line.SetPositions(segmentList.Select(s => s.startPoint).ToArray());
		line.SetPosition(segmentList.Count, segmentList.Last().endPoint);

		float t = 0;
		while (t < 1f)
		{
			// t rises by 2 per second, so the fade takes about 0.5 s; alpha climbs with t while
			// the width shrinks to 0.
			t = Mathf.Clamp01(t + Time.deltaTime * 2);
			var color = Color.white;
			color.a = t;
			var width = Mathf.Lerp(this.width, 0f, t);
			line.startColor = color;
			line.endColor = color;
			line.startWidth = width;
			line.endWidth = width;
			yield return null;
		}
		
		Destroy(gameObject);
	}
}
