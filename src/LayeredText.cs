/*
 * Keeps a text and a font index in serialized fields and pushes both onto every TMP_Text below the
 * object, inactive ones included. The text and fontIndex setters, Initialize and copyFrom all call
 * updateLayers after a change, so the layers follow the stored values. Opening the info window
 * spawns a LayeredTextInfoWindow, and building uses its own builder prefab.
 */
using Parkitect.UI;
using TMPro;

/// <summary>
/// A deco showing a text the players type, drawn by every text layer below it (face, outline,
/// shadow...) in one of the game's fonts. Size and colours come from its customization components.
/// </summary>
public class LayeredText : Deco
{
    [Serialized]
    private string __text = "Text";

    [Serialized]
    private int __fontIndex;

    public string text
    {
        get { return __text; }
        set
        {
            __text = value;
            updateLayers();
        }
    }

    public int fontIndex
    {
        get { return __fontIndex; }
        set
        {
            __fontIndex = value;
            updateLayers();
        }
    }

    public CustomColors customColors => GetComponent<CustomColors>();

    public CustomSize customSize => GetComponent<CustomSize>();

    public override void Initialize()
    {
        base.Initialize();
        updateLayers();
    }

    private void updateLayers()
    {
        // The font is looked up only when the asset manager and a non-empty font list exist;
        // otherwise the layers keep whatever font they have and only their text changes.
        TMP_FontAsset font = AssetManager.Instance != null && AssetManager.Instance.fonts != null && AssetManager.Instance.fonts.Length > 0 ? AssetManager.Instance.getFont(__fontIndex).fontAsset : null;
        foreach (TMP_Text layer in GetComponentsInChildren<TMP_Text>(true))
        {
            layer.text = __text;
            if (font != null)
            {
                layer.font = font;
            }
        }
    }

    public LayeredTextInfoWindow openInfoWindow()
    {
        LayeredTextInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<LayeredTextInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.layeredTextInfoWindow, this);
        window.setObject(this);
        return window;
    }

    public override Builder instantiateBuilder()
    {
        Builder builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.layeredTextBuilder);
        builder.setBuiltObject(this);
        return builder;
    }

    public override bool onOpenInfoWindow()
    {
        openInfoWindow();
        return true;
    }

    public override void copyFrom(BuildableObject from)
    {
        base.copyFrom(from);
        if (from is LayeredText other)
        {
            // Writes the fields directly and refreshes once, instead of going through both
            // setters, which would refresh twice.
            __text = other.__text;
            __fontIndex = other.__fontIndex;
            updateLayers();
        }
    }
}
