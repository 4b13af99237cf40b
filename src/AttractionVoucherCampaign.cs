/*
 * Free-ride voucher campaign for one attraction: the cost follows the attraction advertisement
 * formula with priceFactor in place of the medium factor, and vouchers are created for that
 * attraction and handed out by a draw against effectiveness.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
class AttractionVoucherCampaign : VoucherAdvertisingCampaign
{
    /// <summary>
    /// At 0.15 the cost is 15% of what the same formula gives with a factor of 1.
    /// </summary>
    public float priceFactor = 0.15f;

    public override void tick()
    {
    }

    public override void start()
    {

    }

    public override void end()
    {
    }

    public override float getCost()
    {
        var attraction = advertisable as Attraction;
        if (attraction == null) return 0;

        var ride = new DummyAttractionRider();
        ride.setPreferredIntensity(attraction.getIntensityRating());
        var attractionValue = attraction.calculateValueFor(ride) * 0.8f;

        return Mathf.Round(
            (((float) runTime) / 300) *
            Mathf.Round(attraction.getMaxCustomersPerMonth() * Global.AD_MAX_ATTRACTION_INTEREST_INCREASEMENT / 2f) *
            attractionValue * priceFactor
        );
    }

    public override string getName()
    {
        if (advertisable != null) return I18N.GetString("{0} voucher", advertisable.getAdvertisedObjectName(true));
        return I18N.GetString("Free ride voucher");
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
        return AdvertisingCampaign.CampaignType.AttractionVoucher;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        AttractionVoucherCampaign campaign = other as AttractionVoucherCampaign;
        if (campaign == null) return false;
        return isAdvertisementFor(campaign.advertisable);
    }

    public override Item createVoucher()
    {
        // If the target is not an Attraction, the method returns null instead of the voucher.
        AttractionVoucher voucher = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<AttractionVoucher>(Prefabs.AttractionVoucher);
        voucher.attraction = advertisable as Attraction;
        if (voucher.attraction == null) return null;

        return voucher;
    }

    public override bool shouldItemBeGiven(AdvertisingSituation advertisingSituation)
    {
        // A value drawn between 0 and 1 is compared with effectiveness, so higher effectiveness
        // raises the chance; at 0.7, draws up to 0.7 pass.
        return RandomGenerator.Instance().Range(0f, 1f) <= effectiveness;
    }

    /// <summary>
    /// Fixed extra interest of 1, instead of the base default of 0.
    /// </summary>
    public override float getExtraInterest() => 1;

    public override bool isRelevantFor(Person person)
    {
        // Relevant only to people who already hold a voucher for this attraction.
        return person.getVoucherFor(advertisable as Attraction) != null;
    }
}
