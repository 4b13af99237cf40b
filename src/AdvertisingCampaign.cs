/*
 * Adds an advertised target, a serialized effectiveness and a campaign type to the campaign base,
 * and builds concrete campaigns from that type. Subclasses report which kind of target they take.
 * The shared ending notification shows the name and effectiveness, and clicking it opens the
 * finance window on its campaigns tab.
 */
using Parkitect.UI;
using UnityEngine;

public abstract class AdvertisingCampaign : AbstractCampaign
{
    
    
    public enum Advertisable
    {
        PARK,
        ATTRACTION,
        SHOP
    }

    /// SAVE THIS!!!
    public enum CampaignType
    {
        AttractionAdvertisement,
        ParkAdvertisement,
        ShopAdvertisement,
        AttractionVoucher,
        ParkTicketVoucher,
        ShopVoucher
    }
    
    
    /// SAVE THIS!!!
    [Serialized]
    public float effectiveness { get; private set; }

    public abstract Advertisable getAdvertisableType();
    public abstract CampaignType getCampaignType();
    [SerializedReference] public IAdvertisable advertisable { get; private set; }

    /// <summary>
    /// Maps each CampaignType to its concrete subclass; any value outside the six members yields
    /// null, so callers must check the result.
    /// </summary>
    public static AdvertisingCampaign getNewInstance(CampaignType campaignType)
    {
        switch (campaignType)
        {
            case CampaignType.AttractionAdvertisement:
                return new AttractionAdvertisementCampaign();
            case CampaignType.ParkAdvertisement:
                return new ParkAdvertisementCampaign();
            case CampaignType.ShopAdvertisement:
                return new ShopAdvertisementCampaign();
            case CampaignType.AttractionVoucher:
                return new AttractionVoucherCampaign();
            case CampaignType.ParkTicketVoucher:
                return new ParkTicketVoucherCampaign();
            case CampaignType.ShopVoucher:
                return new ShopVoucherCampaign();
            default:
                return null;
        }
    }

    public bool isAdvertisementFor(IAdvertisable other)
    {
        if (advertisable == null) return false;
        // Reference comparison: two distinct objects of the same kind do not match here, while
        // isAdvertisementForPrefab compares reference names instead.
        return other == advertisable;
    }

    public bool isAdvertisementForPrefab(IAdvertisable other)
    {
        if (advertisable == null) return false;
        return other.getReferenceName() == advertisable.getReferenceName();
    }

    /// <summary>
    /// Default keeps the campaign relevant to every person; the attraction and shop voucher
    /// campaigns narrow this.
    /// </summary>
    public virtual bool isRelevantFor(Person person)
    {
        return true;
    }

    public void setAdvertisable(IAdvertisable advertisable)
    {
        this.advertisable = advertisable;
    }

    public virtual void setEffectiveness(float effectiveness)
    {
        this.effectiveness = effectiveness;
    }

    public override string getEndingNotificationText()
    {
        return I18N.GetString("{0} ended.", getName());
    }

    public override string getEndingNotificationAdditionalText()
    {
        // Effectiveness is a fraction, so 0.456 shows as 46%.
        return I18N.GetString("Effectiveness: {0}%", Mathf.RoundToInt(effectiveness*100f));
    }

    public override void onEndingNotificationClicked()
    {
        UIWindowsController.Instance.spawnWindowFromPrefab<ParkFinanceWindow>(ScriptableSingleton<UIAssetManager>.Instance.parkFinanceWindowGo).windowFrame.openTabByTag(UITabSettings.TabTag.CAMPAIGNS);
    }

    public override bool isFullySetUp()
    {
        // A campaign counts as set up only once setAdvertisable has given it a non-null target.
        return advertisable != null;
    }

    /// <summary>
    /// Default of no extra interest; voucher subclasses return their own values.
    /// </summary>
    public virtual float getExtraInterest()
    {
        return 0;
    }
}
