/*
 * Places balloons at precomputed floating positions above an attachment transform and tracks which
 * balloon holds each slot. Positions are built once, on the first spawn, as stacked layers of
 * hexagonal rings bent into a dome shape, capped at maxBalloons in total. Spawning pins a balloon
 * at a slot and makes its collider a trigger. Detaching frees the slot, gives the balloon a
 * rigidbody and makes its collider solid. A spawned balloon's own OnDetached event also routes
 * into detachBalloon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BalloonSpawn : MonoBehaviour
{
	/// <summary>
	/// The key is an index into targetLocations; a slot is free when its key is absent.
	/// </summary>
	public Dictionary<int, Balloon> balloonsTargetLocationIndexAssoc { get; private set; } = new Dictionary<int, Balloon>();


	public float floatingHeight;

	public float balloonRadius;

	public float layerSpacing;

	public int maxBalloons;

	/// <summary>
	/// Balloon count per layer by layer index; buildTargetLocations decides which layers are filled
	/// first.
	/// </summary>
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
		// The fullness check comes before any position work and leaves the balloon untouched when
		// it returns false.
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
		// locationIndex stays -1 when every position is taken or none were built, for example with
		// no attachment, and the call returns false.
		if (locationIndex != -1)
		{
			spawnBalloonAtLocation(balloon, locationIndex);
		}
		return locationIndex != -1;
	}

	private void spawnBalloonAtLocation(Balloon balloon, int targetLocationIndex)
	{
		Vector3 targetLocation = targetLocations[targetLocationIndex];
		balloon.attachedTo = attachment;
		balloon.applyAttachmentPhysics = false;
		balloon.attachmentOriginPosition = targetLocation;
		balloonsTargetLocationIndexAssoc.Add(targetLocationIndex, balloon);
		// The balloon starts one radius below its slot point, while attachmentOriginPosition keeps
		// the slot point itself.
		targetLocation.y -= balloonRadius;
		balloon.transform.position = targetLocation;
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
		if (targetLocations == null)
		{
			return null;
		}
		// Scanning from the highest index releases balloons from the slots built last first.
		for (int i = targetLocations.Count - 1; i >= 0; i--)
		{
			if (balloonsTargetLocationIndexAssoc.TryGetValue(i, out Balloon balloon) && detachBalloon(balloon))
			{
				return balloon;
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
		List<Vector3> locations = new List<Vector3>();
		if (attachment == null)
		{
			return locations;
		}
		// Example: with 6 layer entries, RoundToInt(4) gives startLayerIndex 2. Layers 2 to 5 are
		// built first at floatingHeight minus 4, 6, 8 and 10 radii. Then layers 1 and 0 are built
		// at minus 2 radii and at floatingHeight.
		int startLayerIndex = maxBalloonsPerHeight.Count - Mathf.RoundToInt((float)maxBalloonsPerHeight.Count / 3f * 2f);
		float layerHeight = floatingHeight - balloonRadius * 2f * (float)startLayerIndex;
		for (int i = startLayerIndex; i < maxBalloonsPerHeight.Count; i++)
		{
			// Min keeps the total at maxBalloons; once it is reached, later layers request zero
			// and add nothing.
			buildTargetLocationsOnHeight(locations, Mathf.Min(maxBalloonsPerHeight[i], maxBalloons - locations.Count), layerHeight);
			layerHeight -= balloonRadius * 2f;
		}
		layerHeight = floatingHeight - balloonRadius * 2f * (float)(startLayerIndex - 1);
		for (int i = startLayerIndex - 1; i >= 0; i--)
		{
			buildTargetLocationsOnHeight(locations, Mathf.Min(maxBalloonsPerHeight[i], maxBalloons - locations.Count), layerHeight);
			layerHeight += balloonRadius * 2f;
		}
		return locations;
	}

	private void buildTargetLocationsOnHeight(List<Vector3> locations, int requestedBalloons, float height)
	{
		if (requestedBalloons <= 0)
		{
			return;
		}
		int count = locations.Count;
		// A centre point comes first, then rings until the request is met; iterationsLeft stops
		// the loop after 1000 rings at most.
		locations.Add(finalizeTargetPosition(new Vector3(0f, 0f, 0f), height));
		int placedBalloons = 1;
		Vector3 layerStart = Vector3.zero;
		int layer = 2;
		int iterationsLeft = 1000;
		while (placedBalloons < requestedBalloons && iterationsLeft-- > 0)
		{
			// This steps one balloon diameter plus spacing, at 240 degrees, to the start of the
			// next ring. It then lowers the ring by (cos(d/2h) - 1) * 2h to follow a dome of
			// radius twice the height.
			layerStart.x += Mathf.Sin(240f * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
			layerStart.z += Mathf.Cos(240f * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
			float domeAngle = layerStart.magnitude / (height * 2f);
			layerStart.y = (Mathf.Cos(domeAngle) - 1f) * (height * 2f);
			// The remaining count for this layer is passed on, and the number actually placed is
			// added.
			placedBalloons += buildHexagonLayer(locations, layerStart, layer, requestedBalloons - (locations.Count - count), height);
			layer++;
		}
	}

	/// <summary>
	/// Walks the six sides of a ring with layer - 1 steps each, turning 60 degrees per side. The
	/// start point is added, and the final step, which returns to the start, is skipped. That gives
	/// 6 * (layer - 1) points, for example 6 for layer 2.
	/// </summary>
	private int buildHexagonLayer(List<Vector3> locations, Vector3 currentPosition, int layer, int requestedBalloons, float height)
	{
		List<Vector3> ringLocations = new List<Vector3>();
		// Each ring gets its own random rotation about the vertical axis.
		Quaternion rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		for (float angle = 0f; angle < 360f; angle += 60f)
		{
			for (int i = 0; (float)i < (float)layer - 1f; i++)
			{
				if (angle == 0f && i == 0)
				{
					ringLocations.Add(finalizeTargetPosition(currentPosition, height, rotation));
				}
				currentPosition.x += Mathf.Sin(angle * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
				currentPosition.z += Mathf.Cos(angle * ((float)Math.PI / 180f)) * (balloonRadius + layerSpacing) * 2f;
				if (!(angle == 300f && (float)i == (float)layer - 2f))
				{
					ringLocations.Add(finalizeTargetPosition(currentPosition, height, rotation));
				}
			}
		}
		int placedCount = Mathf.Min(requestedBalloons, ringLocations.Count);
		// Picks are random and without repeats, so a partly used ring is filled at scattered
		// points.
		for (int remaining = placedCount; remaining > 0; remaining--)
		{
			int index = UnityEngine.Random.Range(0, ringLocations.Count);
			locations.Add(ringLocations[index]);
			ringLocations.RemoveAt(index);
		}
		return placedCount;
	}

	private Vector3 finalizeTargetPosition(Vector3 position, float height, Quaternion? rotation = null)
	{
		// The horizontal offset is scaled by the cosine of distance over height, pulling outer
		// points inward. The point is then raised by height, rotated about the attachment's
		// vertical axis and moved to world space.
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
