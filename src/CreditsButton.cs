/*
 * Button handler that moves to the credits scene through the loading screen.
 */
using UnityEngine;

public class CreditsButton : MonoBehaviour
{

    public void onClick()
    {
        LoadingScreen.transitionToScene("credits");
    }


}
