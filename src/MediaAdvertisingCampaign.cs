/*
 * Adds a chosen medium to advertising campaigns. Each medium's enum value is its strength in
 * percent, which is turned into a factor that scales the campaign's effectiveness into extra
 * interest; the list of localized labels is used for choosing a medium.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;

public abstract class MediaAdvertisingCampaign : AdvertisingCampaign
{
    /// <summary>
    /// Labels are localized once, when the class is first initialized.
    /// </summary>
    public static readonly List<KeyValuePair<string, Medium>> humanReadableMedia =
        new List<KeyValuePair<string, Medium>>
        {
            new KeyValuePair<string, Medium>(I18N.GetString("Flyers"), Medium.FLYERS),
            new KeyValuePair<string, Medium>(I18N.GetString("Busstops"), Medium.BUSSTOPS),
            new KeyValuePair<string, Medium>(I18N.GetString("Radio"), Medium.RADIO),
            new KeyValuePair<string, Medium>(I18N.GetString("Billboards"), Medium.BILLBOARDS),
            new KeyValuePair<string, Medium>(I18N.GetString("Social media"), Medium.SOCIAL_MEDIA),
            new KeyValuePair<string, Medium>(I18N.GetString("Television"), Medium.TV)
        };

    [Serialized] public Medium medium { get; private set; }

    public enum Medium
    {
        FLYERS = 30,
        BUSSTOPS = 40,
        RADIO = 55,
        BILLBOARDS = 70,
        SOCIAL_MEDIA = 85,
        TV = 100
    }

    public void setMedium(Medium medium)
    {
        this.medium = medium;
    }

    public virtual float getMediumFactor()
    {
        // RADIO = 55 gives a factor of 0.55, and TV with effectiveness 0.4 gives extra interest
        // 0.4.
        return (int)medium / 100f;
    }

    public override float getExtraInterest() 
    {
        return getMediumFactor() * effectiveness;
    }
}
