using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Arranges balloons on precomputed slots in dome-shaped hexagonal layers above an attachment
/// point.
/// </summary>
public class BalloonSpawn : MonoBehaviour
{
	public Dictionary<int, Balloon> balloonsTargetLocationIndexAssoc { get; private set; } = new Dictionary<int, Balloon>();


	public float floatingHeight;

	public float balloonRadius;

	public float layerSpacing;

	public int maxBalloons;

	public List<int> maxBalloonsPerHeight;

	public Transform attachment;

	private List<Vector3> targetLocations;

	private float nextBalloon;

	private void onBalloonDetached(Balloon balloon)
	{
		detachBalloon(balloon);
	}

	public bool spawnBalloon(Balloon balloon, int locationIndex = -1)
	{
		// Refuses when full; returns whether a slot was used.
		if (balloonsTargetLocationIndexAssoc.Count >= maxBalloons)
		{
			return false;
		}
		initTargetLocations();
		if (locationIndex == -1)
		{
			// Without a requested slot, the lowest free index is taken.
			for (int i = 0; i < targetLocations.Count; i++)
			{
				if (!balloonsTargetLocationIndexAssoc.ContainsKey(i))
				{
					locationIndex = i;
					break;
				}
			}
		}
		if (locationIndex != -1)
		{
			spawnBalloonAtLocation(balloon, locationIndex);
		}
		return locationIndex != -1;
	}

	private void spawnBalloonAtLocation(Balloon balloon, int targetLocationIndex)
	{
		Vector3 vector = targetLocations[targetLocationIndex];
		balloon.attachedTo = attachment;
		balloon.applyAttachmentPhysics = false;
		balloon.attachmentOriginPosition = vector;
		balloonsTargetLocationIndexAssoc.Add(targetLocationIndex, balloon);
		vector.y -= balloonRadius;
		balloon.transform.position = vector;
		balloon.GetComponent<Collider>().isTrigger = true;
		balloon.OnDetached += onBalloonDetached;
	}

	public bool detachBalloon(Balloon balloon)
	{
		// If the balloon is absent the default key 0 is tried, so the occupant of that slot is
		// checked before anything is removed.
		int key = balloonsTargetLocationIndexAssoc.FirstOrDefault((KeyValuePair<int, Balloon> x) => x.Value == balloon).Key;
		if (!balloonsTargetLocationIndexAssoc.TryGetValue(key, out Balloon occupant) || occupant != balloon || !balloonsTargetLocationIndexAssoc.Remove(key))
		{
			return false;
		}
		balloon.applyAttachmentPhysics = true;
		balloon.attachedTo = null;
		balloon.createDefaultRigidbody();
		balloon.GetComponent<Collider>().isTrigger = false;
		balloon.OnDetached -= onBalloonDetached;
		return true;
	}

	public Balloon detachNextBalloon()
	{
		// Detaches from the highest slot down, so lower index slots, filled first, stay occupied
		// longest.
		if (targetLocations == null)
		{
			return null;
		}
		for (int num = targetLocations.Count - 1; num >= 0; num--)
		{
			if (balloonsTargetLocationIndexAssoc.TryGetValue(num, out Balloon value) && detachBalloon(value))
			{
				return value;
			}
		}
		return null;
	}

	public Dictionary<int, Balloon>.ValueCollection getBalloons()
	{
		return balloonsTargetLocationIndexAssoc.Values;
	}

	private void initTargetLocations()
	{
		if (targetLocations != null)
		{
			return;
		}
		targetLocations = buildTargetLocations();
	}

	private List<Vector3> buildTargetLocations()
	{
		List<Vector3> list = new List<Vector3>();
		if (attachment == null)
		{
			return list;
		}
		// Layers start a third of the way down the height list; e.g. 6 entries gives start 6 - 4 =
		// 2, filling entries 2..5 downward then 1..0 upward.
		int num = maxBalloonsPerHeight.Count - Mathf.RoundToInt((float)maxBalloonsPerHeight.Count / 3f * 2f);
		float num2 = floatingHeight - balloonRadius * 2f * (float)num;
		for (int i = num; i < maxBalloonsPerHeight.Count; i++)
		{
			// Each layer is capped by the slots still allowed under maxBalloons.
			buildTargetLocationsOnHeight(list, Mathf.Min(maxBalloonsPerHeight[i], maxBalloons - list.Count), num2);
			num2 -= balloonRadius * 2f;
		}
		num2 = floatingHeight - balloonRadius * 2f * (float)(num - 1);
		for (int num3 = num - 1; num3 >= 0; num3--)
		{
			buildTargetLocationsOnHeight(list, Mathf.Min(maxBalloonsPerHeight[num3], maxBalloons - list.Count), num2);
			num2 += balloonRadius * 2f;
		}
		return list;
	}

	private void buildTargetLocationsOnHeight(List<Vector3> locations, int requestedBalloons, float height)
	{
		if (requestedBalloons <= 0)
		{
			return;
		}
		int count = locations.Count;
		locations.Add(finalizeTargetPosition(new Vector3(0f, 0f, 0f), height));
		int num = 1;
		Vector3 position2 = Vector3.zero;
		int layer = 2;
		// Guard of 1000 iterations stops the loop if layers keep adding nothing.
		int num2 = 1000;
		while (num < requestedBalloons && num2-- > 0)
		{
			position2.x += Mathf.Sin(240f * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
			position2.z += Mathf.Cos(240f * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
			// Outer rings drop in y along a cosine curve so the cluster forms a dome.
			float num3 = position2.magnitude / (height * 2f);
			position2.y = (Mathf.Cos(num3) - 1f) * (height * 2f);
			num += buildHexagonLayer(locations, position2, layer, requestedBalloons - (locations.Count - count), height);
			layer++;
		}
	}

	private int buildHexagonLayer(List<Vector3> locations, Vector3 currentPosition, int layer, int requestedBalloons, float height)
	{
		List<Vector3> list = new List<Vector3>();
		// A random spin per ring varies the look between shops.
		Quaternion rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		for (float num = 0f; num < 360f; num += 60f)
		{
			for (int i = 0; (float)i < (float)layer - 1f; i++)
			{
				if (num == 0f && i == 0)
				{
					list.Add(finalizeTargetPosition(currentPosition, height, rotation));
				}
				currentPosition.x += Mathf.Sin(num * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
				currentPosition.z += Mathf.Cos(num * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
				if (!(num == 300f && (float)i == (float)layer - 2f))
				{
					list.Add(finalizeTargetPosition(currentPosition, height, rotation));
				}
			}
		}
		int num2 = Mathf.Min(requestedBalloons, list.Count);
		// Slots are picked randomly from the ring so a partial ring is scattered rather than
		// one-sided.
		for (int num3 = num2; num3 > 0; num3--)
		{
			int index = UnityEngine.Random.Range(0, list.Count);
			locations.Add(list[index]);
			list.RemoveAt(index);
		}
		return num2;
	}

	private Vector3 finalizeTargetPosition(Vector3 position, float height, Quaternion? rotation = null)
	{
		// Pulls points inward with distance to curve the cluster; needs a non-zero height.
		position.x *= Mathf.Cos(position.magnitude / height);
		position.z *= Mathf.Cos(position.magnitude / height);
		position.y += height;
		if (rotation.HasValue)
		{
			position = rotation.Value * position;
		}
		position += attachment.position;
		return position;
	}
}
