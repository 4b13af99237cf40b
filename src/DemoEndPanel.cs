/*
 * A panel shown only once the scenario in lastScenarioGUID is completed, turned to face the main
 * camera, with a button that opens an external store page.
 */
using UnityEngine;

public class DemoEndPanel : MonoBehaviour
{
    [ScenarioGUIDProperty]
    public string lastScenarioGUID;

    private void Awake()
    {
        if (!CampaignProgress.Instance.isScenarioCompleted(lastScenarioGUID))
        {
            gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        transform.forward = Camera.main.transform.forward;
    }

    public void clickBuyGame()
    {
        Utility.openURL("https://store.steampowered.com/app/453090/Parkitect/");
    }
}
