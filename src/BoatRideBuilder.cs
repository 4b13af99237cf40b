/*
 * Places boat rides on a grid: hits are taken only from layer 4, the ghost gets no vertical offset
 * or height change, and no rotation is applied automatically. The build position is clamped to the
 * park and snapped to a cell center. Confirming yields a single BoatRideBuildCommand built from
 * the snapped ghost position.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatRideBuilder : Builder
{
	public GameObject buildIndicatorGO;
	public GameObject buildIndicatorNoBuildGO;

	protected override void OnEnable()
	{
		base.OnEnable();
		hitLayerMask = 1 << 4;
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}

	protected override float getHeightChangeDelta()
	{
		return 0f;
	}

	protected override float getDefaultRoundToHeight()
	{
		return 0.5f;
	}

	protected override void instantiateBuildIndicator()
	{
		buildIndicator = Instantiate(buildIndicatorGO);
		buildIndicator.transform.parent = transform;

		var projectorGO = Instantiate(AssetManager.Instance.gridCellProjectorGO);
		projectorGO.transform.parent = buildIndicator.transform;
		// The grid projector sits 1 unit above the indicator it is parented to.
		projectorGO.transform.localPosition = new Vector3(0f, 1f, 0f);
	}

	protected override void instantiateNoBuildIndicator()
	{
		buildIndicator = Instantiate(buildIndicatorNoBuildGO);
		buildIndicator.transform.parent = transform;
	}

	protected override Vector3 getAutoRotation()
	{
		return Vector3.zero;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		position = gameController.park.clampToValidPosition(position, 0);
		// Snaps x and z to cell centers. The 0.0001 nudge moves values just under an integer into
		// the next cell, so 2.99995 becomes 3 and then 3.5. The height is rounded by
		// getRoundedHeight.
		return new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		yield return new BoatRideBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), forward);
	}
}
