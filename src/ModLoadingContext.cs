/*
 * Pairs a mod with its asset bundle; both are set once on construction.
 */
using UnityEngine;

public class ModLoadingContext
{
    public AbstractMod mod { get; }
    public AssetBundle assetBundle { get; }

    internal ModLoadingContext(AbstractMod mod, AssetBundle assetBundle)
    {
        this.mod = mod;
        this.assetBundle = assetBundle;
    }
}
