/*
 * Before this camera culls, hides the game's shared light rig and shows its own; after rendering,
 * swaps them back.
 */
using UnityEngine;

public class ControlCameraLighting : MonoBehaviour
{
    public GameObject lightRig;

    private void OnPreCull()
    {
        GameController.Instance.lightRig.gameObject.SetActive(false);
        lightRig.SetActive(true);
    }

    private void OnPostRender()
    {
        lightRig.SetActive(false);
        GameController.Instance.lightRig.gameObject.SetActive(true);
    }
}
