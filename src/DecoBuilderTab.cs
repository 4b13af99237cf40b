/*
 * Fills the decoration builder tab with every deco object that reports itself available and is not
 * filtered out by the theme filter bar. The tab minimizes while a builder is active, and also
 * while the object pipette button is in use.
 */
using Parkitect.UI;
using UnityEngine;

public class DecoBuilderTab : ThemedBuilderTab
{
    [SerializeField] private ObjectPipetteButton objectPipetteButton;
    
    protected override void Awake()
    {
        base.Awake();
        this.minimizeWithActiveBuilder = true;
    }

    protected override void addItems()
    {
        foreach (Deco deco in ScriptableSingleton<AssetManager>.Instance.getDecoObjects())
        {
            if (!deco.isAvailable() || themeFiltersBar.isFilteredOut(deco))
            {
                continue;
            }
            addItem(deco);
        }
    }
    
    protected override bool shouldBeMinimized()
    {
        return base.shouldBeMinimized() || objectPipetteButton.isInUse();
    }
}
