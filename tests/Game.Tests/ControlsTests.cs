using System.Collections.Generic;
using System.Reflection;
using Parkitect.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The controls tab's key rows, with keys pressed on the engine stand-in's keyboard.
public class ControlsTests
{
    [Fact]
    public void ARebindTakesThePressedKeyAndTheHotkeyThenFiresOnIt()
    {
        KeyMapping mapping = new KeyMapping("TestHotkey", KeyCode.F5, KeyCode.None) { keyName = "Test hotkey" };
        ScriptableSingleton<InputManager>.Instance.registerKeyMapping(mapping);
        // A row of the tab as its prefab has it: two labels and three buttons.
        KeyRebindEntry row = new GameObject("KeyRebindEntry").AddComponent<KeyRebindEntry>();
        foreach (string name in new[] { "keyName", "keyDescription", "rebindButton", "resetButton", "clearButton" })
        {
            FieldInfo field = typeof(KeyRebindEntry).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            GameObject part = new GameObject(name, field.FieldType, typeof(CanvasGroup));
            new GameObject("Label", typeof(TextMeshProUGUI)).transform.SetParent(part.transform);
            part.transform.SetParent(row.transform);
            field.SetValue(row, part.GetComponent(field.FieldType));
        }
        TextMeshProUGUI label = ((Button)typeof(KeyRebindEntry).GetField("rebindButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row))
            .GetComponentInChildren<TextMeshProUGUI>();
        try
        {
            row.setKeyIdentifier(mapping.keyIdentifier);
            Assert.Equal("F5", label.text);

            // The row's button starts listening; the next key pressed is taken.
            row.toggleIsListening();
            Devices.Press(KeyCode.K);
            EngineLoop.Run(1);
            Assert.Equal(KeyCode.K, Settings.Instance.getKeyMapping(mapping.keyIdentifier));
            Assert.Equal("K", label.text);

            // The old key no longer fires the hotkey; the new one does, in the frame it is pressed.
            Devices.Release(KeyCode.K);
            Devices.Press(KeyCode.F5);
            EngineLoop.Run(1);
            Assert.False(InputManager.getKeyDown(mapping.keyIdentifier) || InputManager.getKey(mapping.keyIdentifier));
            Devices.Press(KeyCode.K);
            EngineLoop.Run(1);
            Assert.True(InputManager.getKeyDown(mapping.keyIdentifier));
            Assert.Equal(KeyCode.K, Settings.Instance.getKeyMapping(mapping.keyIdentifier));
        }
        finally
        {
            Devices.Release(KeyCode.K);
            Devices.Release(KeyCode.F5);
            EngineLoop.Run(1);
            Object.DestroyImmediate(row.gameObject);
            ScriptableSingleton<InputManager>.Instance.unregisterKeyMapping(mapping);
            ((Dictionary<string, int>)typeof(Settings).GetField("keyMappings", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Settings.Instance)).Remove(mapping.keyIdentifier);
        }
    }
}
