/*
 * Media advertisement for a shop, with a cost set by an assumed product price of 50 and a margin
 * of 4 rather than by the shop itself; its start, tick and end hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
class ShopAdvertisementCampaign : MediaAdvertisingCampaign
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

    public override float getCost()
    {
        var productPrice = 50f;
        var profitMargin = 4f; //because of the materials getting included
        // A runtime of 300 gives 500 × Global.AD_MAX_SHOP_INTEREST_INCREASEMENT × the medium
        // factor; a runtime of 900 triples it.
        return Mathf.Round(((float) runTime / 300) * ((productPrice * Global.AD_MAX_SHOP_INTEREST_INCREASEMENT) / 2) *
                           profitMargin * getMediumFactor() * 5);
    }

    public override string getName()
    {
        if (advertisable != null) return I18N.GetString("{0} advertisement", advertisable.getAdvertisedObjectName(true));
        return I18N.GetString("Shop advertisement");
    }

    public override int[] getRuntimes()
    {
        return new[] {300, 600, 900};
    }

    public override AdvertisingCampaign.Advertisable getAdvertisableType()
    {
        return AdvertisingCampaign.Advertisable.SHOP;
    }

    public override AdvertisingCampaign.CampaignType getCampaignType()
    {
        return AdvertisingCampaign.CampaignType.ShopAdvertisement;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        ShopAdvertisementCampaign campaign = other as ShopAdvertisementCampaign;
        if (campaign == null) return false;
        // Matches only the same shop object, unlike ShopVoucherCampaign, which matches any shop
        // with the same reference name.
        return isAdvertisementFor(campaign.advertisable);
    }
}
