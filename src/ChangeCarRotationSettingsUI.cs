/*
 * Places a world-space angle slider at the segment's end and turns its angle into the car rotation
 * sent to the track builder. The slider angle and the stored rotation angle always have opposite
 * signs.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class ChangeCarRotationSettingsUI : SegmentSettingsUI
{
	[SerializeField]
	private UIBankingAngleSlider angleSlider;

	[NonSerialized]
	public int rotationAngle;

	public virtual void Start()
	{
		// Allows turns up to 180 degrees either way, and a single slider move is not capped.
		this.angleSlider.angleLimit = 180;
		this.angleSlider.limitDeltaAngle = false;
		// The panel is reparented under the world-space UI root before it is positioned, so it
		// sits in the scene at the segment.
		base.transform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
		UIWorldSpaceController.Instance.onAddWorldSpaceUI();
		this.updatePosition();
		this.angleSlider.OnDeltaAngleChanged += this.onDeltaAngleChanged;
		this.angleSlider.angle = -this.rotationAngle;
	}

	private void onDeltaAngleChanged(int deltaAngle)
	{
		// Slider deltas are negated, so a delta of 30 stores -30, which matches the -rotationAngle
		// written to the slider in Start.
		int newRotationAngle = -deltaAngle;
		if (rotationAngle != newRotationAngle)
		{
			rotationAngle = newRotationAngle;
			trackBuilder.applySettingsFromUI(this);
		}
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		rotationAngle = trackSegment.specialValueCarRotationAngle;
		updatePosition();
	}

	private void updatePosition()
	{
		base.transform.position = trackSegment.getEndpoint();
		// The panel faces straight down, with its up axis opposite the segment's horizontal
		// direction.
		base.transform.rotation = Quaternion.LookRotation(Vector3.down, -trackSegment.getHorizontalDirection());
	}
}
