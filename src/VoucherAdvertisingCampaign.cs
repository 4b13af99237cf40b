/// <summary>
/// Base for voucher campaigns that decide whether to give a voucher and then create it.
/// AdvertisingSituation computes the park's max guest count once and caches it behind -1 until
/// clear resets it.
/// </summary>
public abstract class VoucherAdvertisingCampaign : AdvertisingCampaign
{
    public class AdvertisingSituation
    {
        private int attractedGuestsBase = -1;
        
        public void clear()
        {
            attractedGuestsBase = -1;
        }

        public int getAttractedGuestsBase()
        {
            if(attractedGuestsBase == -1)
                attractedGuestsBase = GameController.Instance.park.calculateMaxGuestCount(false);

            return attractedGuestsBase;
        }
    }

    public abstract bool shouldItemBeGiven(AdvertisingSituation advertisingSituation);

    public abstract Item createVoucher();
}
