using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A goal reward that hands a piece of land, picked in the scenario editor, over to the park.
/// </summary>
public class TerrainGoalReward : SerializedRawObject, IScenarioGoalReward, IEditableTerrain
{
	[Serialized]
	public TerrainCollection terrain { get; private set; }

	public Color color => new Color(0.3f, 0.9f, 0.3f, 0.5f);

	public string name => I18N.GetPluralString("{0} tile of land", "{0} tiles of land", tileCount, tileCount);

	public string editorName => I18N.GetString("Land");

	private int tileCount => terrain != null ? terrain.tileCount : 0;

	public void setup()
	{
		terrain = new TerrainCollection();
	}

	/// <summary>
	/// The chosen tiles become the park's own.
	/// </summary>
	public void reward()
	{
		if (terrain == null)
		{
			return;
		}
		foreach (LandPatch patch in terrain.getLandPatches())
		{
			patch.Ownership = OwnershipState.OWNED;
		}
		GameController.Instance.park.triggerOnLandPatchOwnershipsChanged();
	}

	public ParkGoalRewardEntry getDisplayGO()
	{
		return ScriptableSingleton<UIAssetManager>.Instance.parkGoalRewardTerrainGO;
	}

	public void addEditorInstances(List<UIEntry<IEditable>> editorsList)
	{
		UIEntry<IEditable> editor = Object.Instantiate<GoalTerrainEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.terrainEditorPanelGO);
		editor.setObject(this);
		editorsList.Add(editor);
	}
}
