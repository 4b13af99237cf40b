/*
 * A station platform three tiles wide: the centre tile plus one extra platform tile on each side.
 * The extra tiles are created when the platform is first initialized. They copy its refund,
 * serialization, preview and blueprint flags along with its attraction and track segment. After
 * deserialization they already exist and are only relinked. Killing the platform kills them too.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationPlatformWide : StationPlatform
{
	public StationPlatform stationPlatformTileGO;

	[DontSerializeEmpty]
	[SerializedReference]
	[DontInstantiateNewWhenDeserializing]
	private List<StationPlatform> additionalPlatformTiles = new List<StationPlatform>();

	public override void Initialize()
	{
		base.Initialize();
		foreach (StationPlatform additionalPlatformTile in additionalPlatformTiles)
		{
			additionalPlatformTile.canBeRefunded = canBeRefunded;
			additionalPlatformTile.attraction = attraction;
			additionalPlatformTile.trackSegment = trackSegment;
		}
		// An empty list means no tiles were restored by deserialization, so both side tiles are
		// built here.
		if (additionalPlatformTiles.Count == 0)
		{
			addPlatformTile(1);
			addPlatformTile(-1);
		}
	}

	private void addPlatformTile(int direction)
	{
		StationPlatform stationPlatform = Object.Instantiate(stationPlatformTileGO);
		stationPlatform.transform.parent = base.transform;
		// The -1 tile is turned to face backwards and placed one unit to the left; the +1 tile
		// faces forward one unit to the right.
		stationPlatform.transform.forward = base.transform.TransformDirection(Vector3.forward * direction);
		stationPlatform.canBeRefunded = canBeRefunded;
		stationPlatform.dontSerialize = dontSerialize;
		stationPlatform.isPreview = isPreview;
		stationPlatform.isBlueprint = isBlueprint;
		// Preview tiles do not register their block.
		stationPlatform.dontRegisterBlock = isPreview;
		stationPlatform.transform.localPosition = Vector3.right * direction;
		stationPlatform.attraction = attraction;
		stationPlatform.trackSegment = trackSegment;
		stationPlatform.Initialize();
		additionalPlatformTiles.Add(stationPlatform);
	}

	protected override void onKill()
	{
		base.onKill();
		foreach (StationPlatform additionalPlatformTile in additionalPlatformTiles)
		{
			additionalPlatformTile.Kill();
		}
	}
}
