/*
 * Defines a handyman job that carries a ResourceDelivery from its pickup position to its deliverTo
 * building. The job and the delivery reference each other: the constructor sets the delivery's
 * back-reference, and deserialize restores it after loading. Relevance, assignment, workability
 * and zone checks all read the delivery's pickup position or its target.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeliveryJob : Job, ISubjectJob, IItemJob
{
	[SerializedReference]
	public ResourceDelivery resourceDelivery { get; private set; }

	public BuildableObject subject
	{
		get
		{
			return this.resourceDelivery.deliverTo;
		}
	}

	public SerializedMonoBehaviour item
	{
		get
		{
			return this.resourceDelivery;
		}
	}

	public DeliveryJob()
	{
	}

	public DeliveryJob(ResourceDelivery resourceDelivery)
	{
		this.resourceDelivery = resourceDelivery;
		resourceDelivery.deliveryJob = this;
	}

	public override bool hasBecomeIrrelevant()
	{
		// The job is also dropped when the target building exists but is not opened.
		return base.hasBecomeIrrelevant() || (this.resourceDelivery == null || this.resourceDelivery.deliverTo == null || !this.resourceDelivery.deliverTo.opened);
	}

	public override bool canBeAssignedTo(Employee employee)
	{
		// Only handymen qualify, and the reach and proximity checks use the pickup point, not the
		// destination.
		return employee is Handyman && ConnectivityMapper.Instance.canReachEmployees(employee.currentPosition, this.resourceDelivery.getPickupPosition()) && base.isWithinProximity(employee.currentPosition, this.resourceDelivery.getPickupPosition());
	}

	public override bool canBeWorkedOn()
	{
		// Checks the route from pickup to destination without regard to any employee.
		return ConnectivityMapper.Instance.canReachEmployees(this.resourceDelivery.getPickupPosition(), this.resourceDelivery.deliverTo.centerPosition);
	}

	public override bool belongsToZone(Zone zone)
	{
		// The job belongs to a zone if either the destination or the delivery's current position
		// lies in it, so it appears in both zones when they differ.
		return zone.contains(this.resourceDelivery.deliverTo.centerPosition) || zone.contains(this.resourceDelivery.transform.position);
	}

	protected override void onAssignTo(Employee employee)
	{
		DeliverResourcesBehaviour behaviour = employee.getBehaviour<DeliverResourcesBehaviour>();
		behaviour.job = this;
		employee.changeBehaviour(behaviour, false);
	}

	public override string getDescription()
	{
		return I18N.GetString("Deliver {0} to {1}", new object[]
		{
			this.resourceDelivery.resource.getColorizedName(),
			this.resourceDelivery.deliverTo.getCustomizedColorizedName()
		});
	}

	public override Sprite getIcon()
	{
		return ScriptableSingleton<UIAssetManager>.Instance.jobIconDeliveries;
	}

	public override void drawDebugUI()
	{
		if (global::UnityEngine.GUILayout.Button("Jump to crate", new global::UnityEngine.GUILayoutOption[0])) {
			// Moves the camera to the crate's pickup position before drawing the base debug
			// controls.
			GameController.Instance.cameraController.focusOn(this.resourceDelivery.getPickupPosition());
		}
		base.drawDebugUI();
	}

	public override void deserialize(SerializationContext context, global::System.Collections.Generic.Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		// The back-reference is set in an after-deserialization handler, run later by the
		// deserializer, rather than immediately; the null check covers a delivery that was not
		// restored.
		Deserializer.Instance.addAfterDeserializationHandler(delegate
		{
			if (this.resourceDelivery != null) {
				this.resourceDelivery.deliveryJob = this;
			}
		});
	}
}
