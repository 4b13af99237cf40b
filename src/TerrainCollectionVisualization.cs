/*
 * Shows a TerrainCollection as a translucent highlight. setCollection subscribes to the
 * collection, fills a TerrainAreaHighlight with its patches and renders it. Later OnChanged
 * batches are applied patch by patch, with one render per batch. The highlight and its own
 * material copy are created on demand in setCollection and destroyed with this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainCollectionVisualization : MonoBehaviour
{
    public Material terrainTileMaterial;

    private TerrainAreaHighlight terrainAreaHighlight;

    private Material terrainMaterialInstance;

    private Color __color = Color.white;

    private TerrainCollection collection;

    public Color color
    {
        get { return this.__color; }

        // The setter renders the highlight, so setCollection must already have created it and the
        // material copy.
        set
        {
            this.__color = value;
            this.updateColorUI();
            this.terrainAreaHighlight.render();
        }
    }

    public void setCollection(TerrainCollection collection, Color color)
    {
        // Make the color have 20% opacity
        color.a = 0.2f;

        // First check if the collection is already set. In that case
        // don't recreate the objects, just change the color.
        if (this.collection == collection)
        {
            // Same collection: only the material colour changes, while patches and subscriptions
            // stay and nothing is rendered here.
            if (this.__color != color)
            {
                this.__color = color;
                this.updateColorUI();
            }

            return;
        }

        this.__color = color;
        
        // The old collection is unsubscribed before the new one is subscribed, so events from a
        // replaced collection no longer reach the highlight.
        if (this.collection != null)
        {
            this.collection.OnChanged -= this.onChanged;
        }
        
        this.collection = collection;
        if (collection != null)
        {
            collection.OnChanged += this.onChanged;
        }

        if (this.terrainMaterialInstance == null)
        {
            this.terrainMaterialInstance = Instantiate(this.terrainTileMaterial);
        }

        if (this.terrainAreaHighlight == null)
        {
            this.terrainAreaHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
            this.terrainAreaHighlight.setMaterial(this.terrainMaterialInstance);
            this.terrainAreaHighlight.transform.parent = this.transform;
        }
        
        this.updateColorUI();
        // Cleared before refilling, so patches from the previous collection do not remain.
        this.removePatches();
        if (collection != null)
        {
            this.addPatches();
        }
        
        this.terrainAreaHighlight.render();
    }

    private void addPatches()
    {
        foreach (var patch in this.collection.getLandPatches())
        {
            this.terrainAreaHighlight.addLandPatch(patch);
        }
    }

    private void removePatches()
    {        
        this.terrainAreaHighlight.clear();
    }

    private void onChanged(bool added, List<LandPatch> patches)
    {
        foreach (var patch in patches)
        {
            if (added)
            {
                this.terrainAreaHighlight.addLandPatch(patch);
            }
            else
            {
                this.terrainAreaHighlight.removeLandPatch(patch);
            }
        }

        this.terrainAreaHighlight.render();
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        
        // Passing null unsubscribes from the current collection. If none was set, it takes the
        // same-collection branch and only updates the colour.
        this.setCollection(null, Color.black);
        
        if (this.terrainMaterialInstance != null)
        {
            Destroy(this.terrainMaterialInstance);
        }

        if (this.terrainAreaHighlight != null)
        {
            Destroy(this.terrainAreaHighlight.gameObject);
        }
    }

    private void updateColorUI()
    {
        var color = this.__color;
        this.terrainMaterialInstance.color = color;
    }

}
