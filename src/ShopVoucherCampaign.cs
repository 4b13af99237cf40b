/*
 * Free product voucher campaign for shops: the cost uses the shop advertisement formula with a
 * fixed factor of 3, vouchers carry the shop's reference name, and they are given by a draw
 * against effectiveness.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
class ShopVoucherCampaign : VoucherAdvertisingCampaign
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

    private const float priceFactor = 3;

    public override float getCost()
    {
        var productPrice = 50f;
        var profitMargin = 4f; //because of the materials getting included
        // A runtime of 600 gives 2 × 50 × Global.AD_MAX_SHOP_INTEREST_INCREASEMENT / 2 × 4 × 3,
        // which is 600 times that constant.
        return Mathf.Round(((float) runTime / 300) * ((productPrice * Global.AD_MAX_SHOP_INTEREST_INCREASEMENT) / 2) *
                           profitMargin * priceFactor);
    }

    public override string getName()
    {
        if (advertisable != null) return I18N.GetString("{0} voucher", advertisable.getAdvertisedObjectName(false));
        return I18N.GetString("Free shop product voucher");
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
        return AdvertisingCampaign.CampaignType.ShopVoucher;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        ShopVoucherCampaign campaign = other as ShopVoucherCampaign;
        if (campaign == null) return false;
        // Compares reference names, so campaigns for two different shops sharing a reference name
        // count as the same campaign.
        return isAdvertisementForPrefab(campaign.advertisable);
    }

    public override Item createVoucher()
    {
        ShopVoucher voucher = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ShopVoucher>(Prefabs.ShopVoucher);
        // The voucher stores the shop's reference name rather than the shop object; a target that
        // is not a ProductShop leaves it null and null is returned.
        voucher.productShopReferenceName = (advertisable as ProductShop)?.getReferenceName();
        if (voucher.productShopReferenceName == null) return null;
        
        return voucher;
    }

    public override bool shouldItemBeGiven(AdvertisingSituation advertisingSituation)
    {
        return RandomGenerator.Instance().Range(0f, 1f) <= effectiveness;
    }

    public override float getExtraInterest() => 1;

    public override bool isRelevantFor(Person person)
    {
        // Guards the cast: targets that are not a ProductShop are never relevant.
        if (!(advertisable is ProductShop))
            return false;

        return person.getVoucherFor(advertisable as ProductShop) != null;
    }
}
