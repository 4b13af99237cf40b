/*
 * Defines a cleaning job for a shop. Only janitors with shop cleaning switched on can take it, and
 * only if they can reach the shop within proximity. On assignment the job hands itself to the
 * employee's CleanShopBehaviour and switches the employee to that behaviour.
 */
using UnityEngine;

public class CleanShopJob : Job, ISubjectJob
{
	[SerializedReference]
	public Shop shop { get; private set; }

	public BuildableObject subject
	{
		get
		{
			return this.shop;
		}
	}

	public CleanShopJob()
	{
	}

	public CleanShopJob(Shop shop, bool manually)
	{
		this.shop = shop;
		this.manually = manually;
	}

	public override bool hasBecomeIrrelevant()
	{
		// Once the shop is gone, the job counts as irrelevant.
		return base.hasBecomeIrrelevant() || this.shop == null;
	}

	public override bool canBeAssignedTo(Employee employee)
	{
		// The Janitor cast is evaluated only after the type test has passed, so it never yields
		// null here.
		return employee is Janitor && (employee as Janitor).taskCleanShops && ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, this.shop.centerPosition) && base.isWithinProximity(employee.currentPosition, this.shop.centerPosition);
	}

	public override bool canBeWorkedOn()
	{
		// Always reports workable; all limits on who may take the job live in canBeAssignedTo.
		return true;
	}

	public override bool belongsToZone(Zone zone)
	{
		return zone.contains(this.shop.centerPosition);
	}

	protected override void onAssignTo(Employee employee)
	{
		CleanShopBehaviour behaviour = employee.getBehaviour<CleanShopBehaviour>();
		behaviour.job = this;
		employee.changeBehaviour(behaviour, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Cleaning {0}", new object[]
		{
			this.shop.getCustomizedColorizedName()
		});
	}

	public override Sprite getIcon()
	{
		return ScriptableSingleton<UIAssetManager>.Instance.jobIconCleaning;
	}

	public override bool exposeInUI()
	{
		return true;
	}

	public bool manually;
}
