using Parkitect.UI;
using UnityEngine;

public class ScenarioEditorController : MonoBehaviour
{
    #region Private Variables
    private GameObject bottomMenu;
    private GameObject sideMenu;
    private GameObject radialMenu;
    private UIWindow parkSizeWindow;
    public static ScenarioEditorController Instance;
    #endregion

    #region Private Methods
    //Runs when park editor loads in.
    private void Awake()
    {
        Instance = this;
        // Runs on load so a new scenario opens with the resizing window and hidden menus.
        ShowResizingWindowIfNeeded();
    }
    #endregion

    #region Public Methods
    //Enables bottom, side and radial menus
    public void EnableMenus()
    {
        if (bottomMenu != null)
        {
            bottomMenu.SetActive(true);
        }
        if (sideMenu != null)
        {
            sideMenu.SetActive(true);
        }
        if (radialMenu != null)
        {
            radialMenu.SetActive(true);
        }
    }


    //Show the resizing window if the park is not loaded from file.
    public void ShowResizingWindowIfNeeded()
    {
        //Close an already open resizing window.
        if (parkSizeWindow != null)
        {
            parkSizeWindow.windowFrame.close();
            parkSizeWindow = null;
        }

        //Check if the scenario being loaded in is loaded from file or not.
        if (!GameController.Instance.isLoadedFromFile)
        {
            //Sets variables for bottom, radial and side menus as game objects when not loaded from file.
            bottomMenu = UIMenuController.Instance.transform.Find("BottomMenuParent").gameObject;
            bottomMenu.SetActive(false);
            sideMenu = UIMenuController.Instance.transform.Find("SideMenuParent").gameObject;
            sideMenu.SetActive(false);
            radialMenu = UIMenuController.Instance.transform.Find("Radial_BG").gameObject;
            radialMenu.SetActive(false);

            //Spawns in the ParkSize window that lets you change your park size.
            parkSizeWindow = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.landGeneratorWindowGO, null);
        }
        else
        {
            //Enables the menus again, ready for park editing. 
            EnableMenus();
        }
    }
    #endregion
}
