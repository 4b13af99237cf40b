/*
 * Placement tool for layered text decorations. It keeps the text and font chosen in the text's
 * info window and sends them, together with the stored size and colors, in the build command. Each
 * new ghost opens a fresh info window bound to this builder. Closing that window destroys the
 * builder, and disabling the builder destroys the window.
 */
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;

public class LayeredTextBuilder : DecoBuilder
{
    private string customText = "TEXT";
    private int fontIndex;
    private LayeredTextInfoWindow layeredTextInfoWindow;

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        // Size falls back to 1 when nothing is stored. The result of the color lookup is ignored,
        // and whatever it writes to customColors is passed on.
        float customSize = 1;
        float customSizeStored;
        if (tryGetStoredCustomSize(builtObjectGO, out customSizeStored))
        {
            customSize = customSizeStored;
        }
        
        Color[] customColors;
        tryGetStoredCustomColors(builtObjectGO, out customColors);
        
        yield return new LayeredTextBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), rotation.eulerAngles, ghostVelocity, customSize, customColors, customText, fontIndex);
    }

    protected override void sendStartBuilderCommand()
    {
        // Sent only in multiplayer mode and only when an object is selected. It carries that
        // object's rotation, current size, colors and text.
        if (builtObjectGO == null || !CommandController.Instance.isInMultiplayerMode())
        {
            return;
        }
        
        LayeredText layeredText = builtObjectGO.GetComponent<LayeredText>();
        CommandController.Instance.addCommand(new StartBuilderCommand(builtObjectGO, rotation, layeredText.customSize.getValue(), layeredText.customColors.getColors(), layeredText.text));
    }

    public override void copySettingsFrom(BuildableObject buildableObject)
    {
        base.copySettingsFrom(buildableObject);

        LayeredText layeredText = buildableObject.GetComponent<LayeredText>();
        storeCustomText(layeredText.text);
        storeCustomFont(layeredText.fontIndex);
    }

    public void storeCustomText(string text)
    {
        this.customText = text;
    }

    public void storeCustomFont(int fontIndex)
    {
        this.fontIndex = fontIndex;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);

        // The previous ghost's window is destroyed first, so at most one window belongs to this
        // builder at a time.
        if (this.layeredTextInfoWindow != null)
        {
            Object.Destroy(this.layeredTextInfoWindow);
            this.layeredTextInfoWindow = null;
        }
        
        LayeredText layeredText = buildableObjectInstance.GetComponent<LayeredText>();

        this.layeredTextInfoWindow = layeredText.openInfoWindow();
        this.layeredTextInfoWindow.setBuilder(this);
        this.layeredTextInfoWindow.windowFrame.OnClose += this.OnCloseWindow;
        // The stored text is read back from the new ghost, overwriting any text kept earlier.
        storeCustomText(layeredText.text);
    }
    
    private void OnCloseWindow(UIWindowFrame windowFrame)
    {
        // Destroying the builder component also makes Unity call OnDisable, which destroys the
        // window.
        Object.Destroy(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        Object.Destroy(this.layeredTextInfoWindow);
        this.layeredTextInfoWindow = null;
    }
}
