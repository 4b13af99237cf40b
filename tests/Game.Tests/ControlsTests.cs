using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Parkitect.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's key bindings (src/Resources/InputManager.json): the controls tab's key rows, and keys pressed on the
// engine stand-in's keyboard in a park in play.
public class ControlsTests
{
    private const BindingFlags nonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// A row of the tab as its prefab has it: two labels and three buttons.
    /// </summary>
    private static KeyRebindEntry row()
    {
        KeyRebindEntry row = new GameObject("KeyRebindEntry").AddComponent<KeyRebindEntry>();
        foreach (string name in new[] { "keyName", "keyDescription", "rebindButton", "resetButton", "clearButton" })
        {
            FieldInfo field = typeof(KeyRebindEntry).GetField(name, nonPublic);
            GameObject part = new GameObject(name, field.FieldType, typeof(CanvasGroup));
            new GameObject("Label", typeof(TextMeshProUGUI)).transform.SetParent(part.transform);
            part.transform.SetParent(row.transform);
            field.SetValue(row, part.GetComponent(field.FieldType));
        }
        return row;
    }

    private static string keyLabel(KeyRebindEntry row)
    {
        return ((Button)typeof(KeyRebindEntry).GetField("rebindButton", nonPublic).GetValue(row)).GetComponentInChildren<TextMeshProUGUI>().text;
    }

    [Fact]
    public void ARebindTakesThePressedKeyAndTheHotkeyThenFiresOnIt()
    {
        KeyRebindEntry row = ControlsTests.row();
        try
        {
            row.setKeyIdentifier("HotkeyToggleUI");
            Assert.Equal("F11", keyLabel(row));

            // The row's button starts listening; the next key pressed is taken.
            row.toggleIsListening();
            Devices.Press(KeyCode.K);
            EngineLoop.Run(1);
            Assert.Equal(KeyCode.K, Settings.Instance.getKeyMapping("HotkeyToggleUI"));
            Assert.Equal("K", keyLabel(row));

            // The old key no longer fires the hotkey; the new one does, in the frame it is pressed.
            Devices.Release(KeyCode.K);
            Devices.Press(KeyCode.F11);
            EngineLoop.Run(1);
            Assert.False(InputManager.getKeyDown("HotkeyToggleUI") || InputManager.getKey("HotkeyToggleUI"));
            Devices.Press(KeyCode.K);
            EngineLoop.Run(1);
            Assert.True(InputManager.getKeyDown("HotkeyToggleUI"));
            Assert.Equal(KeyCode.K, Settings.Instance.getKeyMapping("HotkeyToggleUI"));
        }
        finally
        {
            Devices.Release(KeyCode.K);
            Devices.Release(KeyCode.F11);
            EngineLoop.Run(1);
            row.resetKey();
            Object.DestroyImmediate(row.gameObject);
        }
    }

    /// <summary>
    /// The controls tab, opened in the options, lists each group of the shipped bindings under its header with a row
    /// for each of the keys that the game's code reads, each showing its key.
    /// </summary>
    [Fact]
    public void TheControlsTabListsTheGroupsAndTheirKeys()
    {
        UIAssetManager uiAssets = ScriptableSingleton<UIAssetManager>.Instance;
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        uiAssets.keyRebindGroupHeaderEntryGO = SceneryBuilderTests.blank<TextMeshProUGUI>(prefabs).gameObject;
        uiAssets.keyRebindEntryGO = row();
        uiAssets.keyRebindEntryGO.transform.SetParent(prefabs);
        // The options window opens the tab by making its object active; the tab starts in the next frame.
        ControlSettingsTab tab = SceneryBuilderTests.blank<ControlSettingsTab>(null);
        try
        {
            EngineLoop.Run(1);
            Transform content = (Transform)typeof(ControlSettingsTab).GetField("keyRebindingContent", nonPublic).GetValue(tab);
            List<Transform> listed = content.Cast<Transform>().ToList();
            Assert.Equal(new[] { "Camera", "Building", "View", "Game Speed", "General", "Multiplayer" },
                listed.Where(t => t.GetComponent<KeyRebindEntry>() == null).Select(t => t.GetComponent<TextMeshProUGUI>().text));
            List<KeyRebindEntry> rows = listed.Select(t => t.GetComponent<KeyRebindEntry>()).Where(r => r != null).ToList();
            string[] identifiers = ("BuildingChangeHeight BuildingDecreaseObjectSize BuildingDeleteObject BuildingIncreaseObjectSize BuildingRotateObject " +
                "BuildingSnapToGrid BuildingSnapToHeight CameraMapView CameraMoveDown CameraMoveLeft CameraMoveRight CameraMoveUp CameraPanDrag " +
                "CameraRotateDrag CameraRotateLeft CameraRotateRight CameraZoomIn CameraZoomOut GeneralCancelAction HotkeyChat HotkeyParkScreenshot " +
                "HotkeyToggleAttractions HotkeyTogglePaths HotkeyToggleScenery HotkeyToggleUI HotkeyToggleUnderground MultiplayerSendPing NextTab " +
                "PipetteTool PreviousTab Quicksave RunSpeed1 RunSpeed2 RunSpeed3 RunSpeedPause").Split(' ');
            Assert.Equal(identifiers, rows.Select(r => r.getKeyIdentifier()).OrderBy(id => id, System.StringComparer.Ordinal));
            Assert.Equal("W", keyLabel(rows[0]));
            Assert.DoesNotContain("None", rows.Select(keyLabel));
        }
        finally
        {
            Object.DestroyImmediate(tab.gameObject);
            Object.DestroyImmediate(prefabs.gameObject);
            uiAssets.keyRebindGroupHeaderEntryGO = null;
            uiAssets.keyRebindEntryGO = null;
        }
    }

    /// <summary>
    /// In a park in play, with the game controller's and the camera's own Update running: a camera key moves the
    /// camera, the speed keys set the game's speed and the pause key toggles pause, the cancel key closes the foremost
    /// window, and the quicksave key saves the loaded park.
    /// </summary>
    [Fact]
    public void KeysPressedInPlayReachTheGame()
    {
        using InstallFolder install = new InstallFolder("keys");
        SceneryBuilderTests.playInBlankScene((controller, prefabs) =>
        {
            // The main scene's camera carries its controller; the game controller wakes, and at its start makes the
            // save controller.
            controller.isInScenarioEditor = false;
            CameraController camera = Camera.main.gameObject.AddComponent<CameraController>();
            AssetManager.Instance.saveControllerGo = SceneryBuilderTests.blank<SaveController>(prefabs);
            controller.gameObject.SetActive(true);
            EngineLoop.Run(2);

            // Held for half a second, the move-up key moves the camera ahead over the ground, up the screen.
            Vector3 position = camera.transform.position;
            press(KeyCode.W, 30);
            Assert.True(Vector3.Dot(camera.transform.position - position, camera.transform.up) > 0.5f);

            // The fastest speed, then pause and back.
            press(KeyCode.Alpha3);
            Assert.Equal(3f, Time.timeScale);
            press(KeyCode.Space);
            Assert.Equal(0f, Time.timeScale);
            press(KeyCode.Space);
            Assert.Equal(3f, Time.timeScale);

            // A window open in front; cancel closes it.
            UIWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(SceneryBuilderTests.blank<UIWindow>(prefabs));
            press(KeyCode.Escape);
            Assert.True(window == null);

            // The game UI's notification bar, which tells of a finished save, with its one style; its parts fade in and
            // out.
            NotificationBar bar = SceneryBuilderTests.blank<NotificationBar>(prefabs);
            typeof(NotificationBar).GetField("notificationStyles", nonPublic).SetValue(bar, new[] { new NotificationStyle() });
            bar.GetComponentInChildren<NotificationPeekEntry>(true).gameObject.AddComponent<CanvasGroup>();
            bar.GetComponentInChildren<NotificationBarToggleButton>(true).gameObject.AddComponent<CanvasGroup>();
            bar.transform.SetParent(null);
            UIAssetManager.Instance.notificationBarEntryGO = SceneryBuilderTests.blank<NotificationBarEntry>(prefabs);
            // Saved once, it is the loaded savegame, which the quicksave key writes again.
            controller.saveGame(System.IO.Path.Combine(GameController.savegamesPath, "Keys.park"));
            File.Delete(controller.loadedSavegamePath);
            press(KeyCode.F5);
            Assert.True(File.Exists(controller.loadedSavegamePath));
        });
    }

    private static void press(KeyCode key, int frames = 1)
    {
        Devices.Press(key);
        EngineLoop.Run(frames);
        Devices.Release(key);
        EngineLoop.Run(1);
    }
}
