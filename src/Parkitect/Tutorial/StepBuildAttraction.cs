/*
 * Tutorial step that waits for the player to add an attraction of type T near height y. The first
 * match is locked against player destruction and marks the step done.
 */
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepBuildAttraction<T> : TutorialStep where T : Attraction
{
	private bool hasBuiltAttraction;

	private float y;

	public StepBuildAttraction(float y)
	{
		this.y = y;
	}

	public override void onStart()
	{
		base.onStart();
		EventManager.Instance.OnAttractionAdded += onAttractionAdded;
	}

	private void onAttractionAdded(Attraction attraction)
	{
		// The height test is one-sided. With y = 3, attractions at 3.2 and at 1.0 pass, but one at
		// 3.3 fails.
		if (attraction is T && attraction.transform.position.y - y < 0.25f)
		{
			hasBuiltAttraction = true;
			attraction.setCanBeDestroyedByPlayer(canBeDestructedByPlayer: false);
			// The handler unsubscribes after the first match, so later attractions cannot affect
			// the flag.
			EventManager.Instance.OnAttractionAdded -= onAttractionAdded;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasBuiltAttraction;
	}
}
