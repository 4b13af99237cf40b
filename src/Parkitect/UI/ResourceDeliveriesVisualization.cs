using UnityEngine;

namespace Parkitect.UI    {

/// <summary>
/// Tab for the ShopInfoUI that shows a line between each of the shops delivery points and the shop itself
/// </summary>
public class ResourceDeliveriesVisualization : ObjectInfoTab<Shop>
{
	private ConnectionsVisualization connectionsVisualization;

	void Awake()
	{
		// One visualization instance per tab; it lives until this tab is destroyed.
		connectionsVisualization = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectionsVisualizationResourceDeliveriesGO);
	}

	protected override void onShow()
	{
		connectionsVisualization.gameObject.SetActive(true);
	}

	protected override void onHide()
	{
		connectionsVisualization.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		Object.Destroy(connectionsVisualization.gameObject);
	}

	private void Update()
	{
		// recalculate the connections that should be shown every frame in case the objects move

		connectionsVisualization.clear();
		var deliveries = GameController.Instance.park.getResourceDeliveries();
		foreach (var resourceDelivery in deliveries)
		{
			// Only deliveries headed to the shown shop are drawn; every other delivery in the park
			// is skipped.
			if (resourceDelivery.deliverTo == getObject())
				connectionsVisualization.addConnection(resourceDelivery.getCurrentWorldPositionForVisualization(), getObject().transform.position);
		}

	}

}

}
