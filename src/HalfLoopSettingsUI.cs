/*
 * Lets the player pick left, center or right for a half loop, stored as an offset of -1, 0 or 1.
 * Toggle state follows the offset's sign, and each new choice is applied through the track builder
 * and rebuilds the ghost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HalfLoopSettingsUI : SegmentSettingsUI
{
	public Toggle leftToggle;

	public Toggle centerToggle;

	public Toggle rightToggle;

	[NonSerialized]
	public int offset;

	private ITrackSegmentLoop loop;

	public virtual void Start()
	{
		// The segment is cast to the loop interface, and the toggle handlers compare the offset it
		// currently reports.
		loop = (trackSegment as ITrackSegmentLoop);
		applyOffset();
	}

	private void applyOffset()
	{
		// Only the sign matters: any negative offset selects left and any positive offset selects
		// right.
		if (offset < 0)
		{
			leftToggle.SetIsOnWithoutNotify(value: true);
		}
		else if (offset > 0)
		{
			rightToggle.SetIsOnWithoutNotify(value: true);
		}
		else
		{
			centerToggle.SetIsOnWithoutNotify(value: true);
		}
	}

	public void onLeft(bool enabled)
	{
		// A handler acts only when its toggle turns on and the loop is not already at that offset,
		// so switching a toggle off does nothing.
		if (enabled && loop.getOffset() != -1)
		{
			offset = -1;
			onOffsetChanged();
		}
	}

	public void onCenter(bool enabled)
	{
		if (enabled && loop.getOffset() != 0)
		{
			offset = 0;
			onOffsetChanged();
		}
	}

	public void onRight(bool enabled)
	{
		if (enabled && loop.getOffset() != 1)
		{
			offset = 1;
			onOffsetChanged();
		}
	}

	private void onOffsetChanged()
	{
		trackBuilder.applySettingsFromUI(this);
		trackBuilder.generateNewGhost();
	}

	public override void loadSettingsFromSegment(TrackSegment4 trackSegment)
	{
		// For segments that are not loops, the offset and toggles keep their current state.
		loop = (trackSegment as ITrackSegmentLoop);
		if (loop != null)
		{
			offset = loop.getOffset();
			applyOffset();
		}
	}

	public override void onAfterLoadedSettingsFromRemovedSegment()
	{
		trackBuilder.generateNewGhost();
	}
}
