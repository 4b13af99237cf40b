/*
 * Park-wide media advertisement that, on each tick, recomputes how many extra guests it adds and
 * writes that into the park's advertisementGuestIncreasement. It removes its previous share first
 * on every tick, and again at end.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
class ParkAdvertisementCampaign : MediaAdvertisingCampaign
{
    /// <summary>
    /// Holds the share added by the last tick, so the next tick and end subtract exactly that
    /// amount.
    /// </summary>
    [Serialized] private int guestGrowth;

    private const int averageMoneySpentPerGuest = 60;

    public override void tick()
    {
        GameController.Instance.park.advertisementGuestIncreasement -= guestGrowth;

        var maxNonAdContributedGuests = GameController.Instance.park.calculateMaxGuestCount(false);
        var maxAdContributedGuests =
            Mathf.RoundToInt(maxNonAdContributedGuests * Mathf.Lerp(0, 1.5f, getMediumFactor()));

        var fullAdBonus = getCost() / averageMoneySpentPerGuest;
        // Example with medium factor 1 and runTime 900: the cost is 12000 and the bonus 200. A
        // base capacity of 10000 gives a multiplier of 2 and a cap of 15000, so growth is 400,
        // then 200 at effectiveness 0.5.
        guestGrowth = Mathf.RoundToInt(
            Mathf.Min(maxAdContributedGuests,
                fullAdBonus * (Mathf.Sqrt(maxNonAdContributedGuests) / 100 + 1)));

        guestGrowth = Mathf.RoundToInt(guestGrowth * effectiveness);

        GameController.Instance.park.advertisementGuestIncreasement += guestGrowth;
    }

    public override void start()
    {
    }

    public override void end()
    {
        GameController.Instance.park.advertisementGuestIncreasement -= guestGrowth;
    }

    public override float getCost()
    {
        return Mathf.Round(
            (((float) runTime) / 300) *
            4000
            * getMediumFactor()
        );
    }

    public override string getName()
    {
        return I18N.GetString("Park Advertisement");
    }

    public override int[] getRuntimes()
    {
        return new[] {15 * 60, 30 * 60, 60 * 60};
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.PARK;
    }

    public override AdvertisingCampaign.CampaignType getCampaignType()
    {
        return AdvertisingCampaign.CampaignType.ParkAdvertisement;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is ParkAdvertisementCampaign;
    }
}
