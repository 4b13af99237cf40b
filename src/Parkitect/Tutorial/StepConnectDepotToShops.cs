/*
 * Tutorial step that finishes when product shops at two fixed block positions both have a depot
 * assigned. Only the block data is polled, and no events are used.
 */
namespace Parkitect.Tutorial;

public class StepConnectDepotToShops : TutorialStep
{
	private int shopAx;

	private float shopAy;

	private int shopAz;

	private int shopBx;

	private float shopBy;

	private int shopBz;

	public StepConnectDepotToShops(int shopAx, float shopAy, int shopAz, int shopBx, float shopBy, int shopBz)
	{
		this.shopAx = shopAx;
		this.shopAy = shopAy;
		this.shopAz = shopAz;
		this.shopBx = shopBx;
		this.shopBy = shopBy;
		this.shopBz = shopBz;
	}

	public override bool isFinished()
	{
		ProductShop productShop = GameController.Instance.park.blockData.getBlock(shopAx, shopAy, shopAz) as ProductShop;
		// A tile counts as unfinished only if it holds a ProductShop with no depot. An empty tile
		// or a different block type passes this check.
		if (productShop != null && productShop.depot == null)
		{
			return false;
		}
		productShop = GameController.Instance.park.blockData.getBlock(shopBx, shopBy, shopBz) as ProductShop;
		if (productShop != null && productShop.depot == null)
		{
			return false;
		}
		// Both shop checks must pass before the base conditions are consulted.
		return base.isFinished();
	}
}
