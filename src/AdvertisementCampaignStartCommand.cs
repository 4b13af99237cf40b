/*
 * Starts an advertising campaign from plain values. The constructor reduces a live campaign to its
 * type, its run time, the advertised object's ID and, for media campaigns, the medium. run
 * rebuilds a campaign from those values, resolves the ID back to an object and hands the campaign
 * to the park's campaign runner.
 */
using UnityEngine;

public class AdvertisementCampaignStartCommand : OrderedCommand
{
    [SerializeField] private AdvertisingCampaign.CampaignType campaignType;
    [SerializeField] private MediaAdvertisingCampaign.Medium medium;
    [SerializeField] private uint advertisableID;
    [SerializeField] private int runTime;

    public AdvertisementCampaignStartCommand()
    {
    }

    public AdvertisementCampaignStartCommand(AdvertisingCampaign campaign)
    {
        campaignType = campaign.getCampaignType();
        runTime = campaign.runTime;

        // Only a SerializedMonoBehaviour has an object ID to send; for any other advertisable,
        // advertisableID keeps its default.
        if (campaign.advertisable is SerializedMonoBehaviour serializedMonoBehaviour)
        {
            advertisableID = serializedMonoBehaviour.objectID;
        }
        
        if (campaign is MediaAdvertisingCampaign mediaAdvertisingCampaign)
        {
            medium = mediaAdvertisingCampaign.medium;
        }
    }

    public override void run()
    {
        var campaign = AdvertisingCampaign.getNewInstance(campaignType);
        
        if (campaign == null)
        {
            Debug.LogWarning("Dropped command. Unknown campaign type " + campaignType);
            return;
        }

        // The command is dropped both when no object has this ID and when the object found is not
        // an IAdvertisable, because the "as" cast yields null.
        var advertisable = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(advertisableID) as IAdvertisable;
        
        if (advertisable == null)
        {
            Debug.LogWarning("Dropped command. Unknown object with id " + advertisableID);
            return;
        }
        
        campaign.setRunTime(runTime);
        campaign.setAdvertisable(advertisable);

        if (campaign is MediaAdvertisingCampaign mediaAdvertisingCampaign)
        {
            mediaAdvertisingCampaign.setMedium(medium);
        }

        GameController.Instance.park.campaignRunner.startCampaign(campaign);
    }
}
