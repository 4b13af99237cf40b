/*
 * Media advertisement for one attraction, whose cost scales with runtime, the attraction's
 * capacity and value, and the medium factor; its start, tick and end hooks do nothing.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
class AttractionAdvertisementCampaign : MediaAdvertisingCampaign
{
    public override void tick()
    {
    }

    public override void start()
    {
    }

    public override void end()
    {
    }

    /// <summary>
    /// Returns 0 unless the target is an Attraction. The value is taken for a dummy rider whose
    /// preferred intensity equals the attraction's rating, then cut to 80%.
    /// </summary>
    public override float getCost()
    {
        var attraction = advertisable as Attraction;
        if (attraction == null) return 0;

        var ride = new DummyAttractionRider();
        ride.setPreferredIntensity(attraction.getIntensityRating());
        var attractionValue = attraction.calculateValueFor(ride) * 0.8f;

        // runTime / 300 makes 300 the unit, so a runtime of 900 costs three times as much as 300
        // with all else equal.
        return Mathf.Round(
            (((float) runTime) / 300) *
            Mathf.Round(attraction.getMaxCustomersPerMonth() * Global.AD_MAX_ATTRACTION_INTEREST_INCREASEMENT / 2f) *
            attractionValue * getMediumFactor()
        );
    }

    public override string getName()
    {
        if (advertisable != null) return I18N.GetString("{0} advertisement", advertisable.getAdvertisedObjectName(true));
        return I18N.GetString("Attraction advertisement");
    }

    public override int[] getRuntimes()
    {
        return new[] {300, 900, 30 * 60};
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.ATTRACTION;
    }

    public override AdvertisingCampaign.CampaignType getCampaignType()
    {
        return AdvertisingCampaign.CampaignType.AttractionAdvertisement;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        AttractionAdvertisementCampaign campaign = other as AttractionAdvertisementCampaign;
        if (campaign == null) return false;
        // Same campaign only when the other is of this class and targets the very same attraction
        // object.
        return isAdvertisementFor(campaign.advertisable);
    }
}
