using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SavegameTests
{
    /// <summary>
    /// Saves a park with a guest in it as the save window does, then loads it back as the load menu does once the
    /// main scene is up: the scene's new controller reads the file in its load coroutine, run by the engine's frames.
    /// </summary>
    [Fact]
    public void SavedParkLoadsBack()
    {
        using InstallFolder install = new InstallFolder("savegame");
        GameObject parkPrefab = new GameObject("Park");
        Park prefabPark = parkPrefab.AddComponent<Park>();
        prefabPark.xSize = 16;
        prefabPark.ySize = 8;
        prefabPark.zSize = 16;
        BlankAssets.giveChunks(prefabPark);
        BlankAssets.give();
        // The main scene's camera and light, which the save renders the header's screenshot with.
        GameObject camera = new GameObject("MainCamera", typeof(Camera));
        camera.tag = "MainCamera";
        LightRig lightRig = new GameObject("LightRig").AddComponent<LightRig>();
        lightRig.keyLight = lightRig.gameObject.AddComponent<Light>();

        // An inactive object keeps the controller's Awake, which loads the whole game, from running.
        GameObject controllerGO = new GameObject("GameController");
        controllerGO.SetActive(false);
        GameController controller = controllerGO.AddComponent<GameController>();
        GameController.Instance = controller;
        controller.parkGO = parkPrefab;
        controller.lightRig = lightRig;
        controller.isInScenarioEditor = true;
        controller.startNewPark();
        Park park = controller.park;
        controller.isInScenarioEditor = false;
        park.parkName = "Saved Park";
        park.getTerrain(new Vector3(8f, 0f, 8f)).Ownership = OwnershipState.OWNED;
        park.parkInfo.setParkEntranceFee(5f);
        park.spawnGuest().makePurchase(MonthlyTransactions.Transaction.FOOD, 4.5f);
        double money = park.parkInfo.money;
        float guestMoney = park.getGuests()[0].Money;

        GameController.setupRequiredDirectories();
        string path = System.IO.Path.Combine(GameController.savegamesPath, "Saved Park.park");
        // As a temporary file: a finished save's notification goes to the game UI's notification bar, not made here.
        controller.saveGame(path, isTemporaryFile: true);
        Object.DestroyImmediate(park.gameObject);
        Object.DestroyImmediate(controllerGO);

        // The main scene's controller, woken as the scene loads (its Awake stops where the game's assets are missing);
        // disabled, its Update, which reads the player's input, stays off while its coroutine runs.
        controllerGO = new GameObject("GameController");
        controllerGO.SetActive(false);
        controller = controllerGO.AddComponent<GameController>();
        controller.parkGO = parkPrefab;
        controller.lightRig = lightRig;
        controller.enabled = false;
        controllerGO.SetActive(true);
        controller.loadGameFromFile(path, GameController.GameMode.NORMAL, null, true, false, context: SerializationContext.Context.LocalSave);
        for (int frame = 0; frame < 300 && controller.isLoadingGame; frame++)
        {
            StandIn.EngineLoop.Run(1);
        }
        Assert.False(controller.isLoadingGame);
        park = controller.park;

        Assert.Equal("Saved Park", park.parkName);
        Assert.Equal(16, park.zSize);
        Assert.Equal(money, park.parkInfo.money, 3);
        Guest guest = Assert.Single(park.getGuests());
        Assert.Equal(guestMoney, guest.Money);
        Assert.Equal(9.5f, guest.moneySpent);

        foreach (GameObject go in new[] { park.gameObject, parkPrefab, camera, lightRig.gameObject, controllerGO })
        {
            Object.DestroyImmediate(go);
        }
        GameController.Instance = null;
    }

    /// <summary>
    /// Options changed in the settings window are written as it closes and read back by the next start.
    /// </summary>
    [Fact]
    public void ChangedSettingsSurviveARestart()
    {
        string folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "settings-" + System.IO.Path.GetRandomFileName())).FullName;
        FilePaths.overrideBasePath = folder;
        // The settings read once per run; clearing them makes the next use read the file as a new start does.
        FieldInfo instance = typeof(Settings).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
        object kept = instance.GetValue(null);
        instance.SetValue(null, null);
        try
        {
            Settings.Instance.changeTutorialEnabled(false);
            Settings.Instance.changeCameraRotationSnapAngle(26.57f);
            Settings.Instance.changeAntiAliasing(Settings.AntiAliasing.TAA);
            Settings.Instance.setKeyMapping("RunSpeed1", KeyCode.F1);
            Settings.Instance.save();
            instance.SetValue(null, null);

            Assert.False(Settings.Instance.tutorialEnabled);
            Assert.Equal(26.57f, Settings.Instance.cameraRotationSnapAngle);
            Assert.Equal(Settings.AntiAliasing.TAA, Settings.Instance.antiAliasing);
            Assert.Equal(KeyCode.F1, Settings.Instance.getKeyMapping("RunSpeed1"));
        }
        finally
        {
            instance.SetValue(null, kept);
            FilePaths.overrideBasePath = null;
            Directory.Delete(folder, true);
        }
    }
}
