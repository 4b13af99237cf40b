/*
 * A product whose value and guest interest follow the current rain or the month's rain chance. It
 * plays sounds when shown and hidden.
 */
using UnityEngine;

public class Umbrella : Product
{
    public CaldavoEvent openSound;
    public CaldavoEvent closeSound;

    public override float calculateValueFor(Person person)
    {
        // Dividing by 1/6 makes this the chance times 60, clamped to 1–15; rain gives 60, clamped
        // to 15, and a 0.1 chance gives 6.
        return Mathf.Clamp((GameController.Instance.park.weatherController.IsRaining ? 1f : GameController.Instance.park.weatherController.Month.RainChance) * 10f / (1f / 6f), 1f, 15f);
    }

	public override float calculateInterestFor(Person person)
	{
		// Non-guests and guests who already hold an umbrella have no interest.
		if (!(person is Guest) || (person as Guest).isInInventory<Umbrella>())
		{
			return 0;
		}

		if (GameController.Instance.park.weatherController.IsRaining)
		{
			return 0.85f;
		}

		return GameController.Instance.park.weatherController.Month.RainChance;
	}

	protected override void onShow()
	{
		base.onShow();
		openSound.playFlat(transform);
	}

	protected override void onHide()
	{
		base.onHide();
		closeSound.playFlat(transform);
	}
}
