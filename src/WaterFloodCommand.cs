/*
 * Floods water at a position with a chosen water body type and colour. The type index is checked
 * against the asset manager's water body types before anything changes. A build sound plays only
 * when the local player sent the command. Water at the point is unflooded first and then flooded
 * again with the new type and colour.
 */
using System.Linq;
using UnityEngine;

public class WaterFloodCommand : AbstractBaseBuildCommand
{
	[SerializeField]
	private Vector3 position;

	[SerializeField]
	private int waterBodyTypeIndex;

	[SerializeField]
	private Color color;

	public WaterFloodCommand()
	{
	}

	public WaterFloodCommand(Vector3 position, int waterBodyTypeIndex, Color color)
	{
		this.position = position;
		this.waterBodyTypeIndex = waterBodyTypeIndex;
		this.color = color;
	}

	public override void run()
	{
		// Valid indices run from 0 to Count-1; with 3 types, index 3 or -1 is dropped.
		if (this.waterBodyTypeIndex < 0 || this.waterBodyTypeIndex >= ScriptableSingleton<AssetManager>.Instance.waterBodyTypes.Count())
		{
			Debug.LogWarning("Dropped command. Invalid water body type index: " + this.waterBodyTypeIndex);
			return;
		}
		if (this.isOwnCommand)
		{
			ScriptableSingleton<SoundAssetManager>.Instance.buildWater.play2D(-1f);
		}
		// Unflooding first means the flood starts from this point afresh with the requested type
		// and colour.
		WaterFlooding.unflood(this.position);
		WaterFlooding.flood(this.position, new WaterBody.BodyType?(ScriptableSingleton<AssetManager>.Instance.waterBodyTypes[this.waterBodyTypeIndex].bodyType), new Color?(this.color));
	}
}
