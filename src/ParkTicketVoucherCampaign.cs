/*
 * Free park entrance voucher campaign. Each tick it recomputes its guest share into
 * parkVoucherGuestIncreasement. That share is capped by base capacity, a fixed interest rate and a
 * factor from the entrance fee against the park's value. Vouchers are given by a draw weighted by
 * the share.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
class ParkTicketVoucherCampaign : VoucherAdvertisingCampaign
{
    private const float priceFactor = 0.3f;
    private const float extraInterestRate = 0.4f;

    [Serialized] private int guestGrowth;

    private float guestParkValueFactor;
    private DummyAttractionRider dummyAttractionRider;

    public ParkTicketVoucherCampaign()
    {
        // The park's value is estimated for this rider, whose preferred intensity is 0.5.
        dummyAttractionRider = new DummyAttractionRider();
        dummyAttractionRider.setPreferredIntensity(0.5f);
    }

    /// <summary>
    /// Fee for which guestParkValueFactor was last computed; starting at -1 forces a computation on
    /// the first update for any non-negative fee.
    /// </summary>
    private float guestParkValueFactorEstimatedForParkPrice = -1;

    private void updateGuestParkValueFactor()
    {
        float parkPrice = GameController.Instance.park.parkInfo.parkEntranceFee;
        if (guestParkValueFactorEstimatedForParkPrice == parkPrice) return;

        guestParkValueFactorEstimatedForParkPrice = parkPrice;
        guestParkValueFactor =
            Utility.normalizedSigmoid(extraInterestRate, 1,
                parkPrice / Mathf.Max(1, GameController.Instance.park.calculateValueFor(dummyAttractionRider)));
    }

    private const int averageMoneySpentPerGuest = 60;

    public override void tick()
    {
        // Takes back the last tick's share before recomputing, so shares do not pile up across
        // ticks.
        GameController.Instance.park.parkVoucherGuestIncreasement -= guestGrowth;
        updateGuestParkValueFactor();

        var maxNonAdContributedGuests = GameController.Instance.park.calculateMaxGuestCount(false);
        var maxAdContributedGuests =
            Mathf.RoundToInt(maxNonAdContributedGuests * Mathf.Lerp(0, 1.5f, extraInterestRate) * guestParkValueFactor);

        var fullAdBonus = getCost() / averageMoneySpentPerGuest;
        guestGrowth = Mathf.RoundToInt(
            Mathf.Min(maxAdContributedGuests,
                fullAdBonus * (Mathf.Sqrt(maxNonAdContributedGuests) / 100 + 1)));

        guestGrowth = Mathf.RoundToInt(guestGrowth * effectiveness);

        GameController.Instance.park.parkVoucherGuestIncreasement += guestGrowth;
    }

    public override void start()
    {
    }

    public override void end()
    {
        GameController.Instance.park.parkVoucherGuestIncreasement -= guestGrowth;
    }

    public override float getCost()
    {
        // A runtime of 900 costs 3 × 3200 × 0.3 = 2880.
        return Mathf.Round(
            (((float) runTime) / 300) *
            3200 * priceFactor
        );
    }

    public override string getName()
    {
        return I18N.GetString("Free park entrance voucher");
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
        return AdvertisingCampaign.CampaignType.ParkTicketVoucher;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is ParkTicketVoucherCampaign;
    }

    public override Item createVoucher()
    {
        ParkTicketVoucher voucher = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ParkTicketVoucher>(Prefabs.ParkTicketVoucher);
        return voucher;
    }

    public override bool shouldItemBeGiven(AdvertisingSituation advertisingSituation)
    {
        var guestsAttracted = advertisingSituation.getAttractedGuestsBase();
        // Draws between 0 and the base attracted guests plus this campaign's growth, and gives a
        // voucher only above the base count, so a larger growth relative to the base raises the
        // chance.
        return RandomGenerator.Instance().Range(0, guestsAttracted + guestGrowth) > guestsAttracted;
    }

    /// <summary>
    /// Scaled by effectiveness: 0.5 gives 0.2.
    /// </summary>
    public override float getExtraInterest() => extraInterestRate * effectiveness;

    public override bool isAvailable()
    {
        if (!base.isAvailable()) return false;

        Park park = GameController.Instance.park;
        // Unavailable only when the fee is locked and is not above zero.
        return !park.settings.cantChangeParkEntranceFee || park.parkInfo.parkEntranceFee > 0f;
    }
}
