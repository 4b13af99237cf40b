/*
 * Drives a Light whose cookie texture projects the grid onto the terrain. Its intensity follows
 * the gridLineIntensity setting and is doubled while the builder asks for high intensity. The
 * GameObject is active whenever isEnabled says so, and subclasses can widen that test.
 */
using UnityEngine;

public class TerrainGridBuilderProjector : MonoBehaviour
{
    public Texture gridTextureSquares;
    public Texture gridTextureTriangles;
    
    protected Light gridLight;

    /// <summary>
    /// Set by the builder, for drawing e.g. the planned bridge on top of the terrain.
    /// </summary>
    protected bool highIntensityEnabled;
    
    protected bool currentlyEnabled;
    
    public float gridSubdivision { get; private set; } // e.g. 2 => half grids => 0.5f size subdivision

    private void Awake()
    {
        this.gridSubdivision = 1;

        this.gridLight = this.GetComponent<Light>();
        // gridLight has to be fetched first, because this handler writes its intensity.
        this.onGridLinesIntensityChanged();
        
        InternalEventManager.Instance.OnGridLinesIntensityChanged += this.onGridLinesIntensityChanged;
        this.updateEnabledState();
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        
        InternalEventManager.Instance.OnGridLinesIntensityChanged -= this.onGridLinesIntensityChanged;
    }

    private void onGridLinesIntensityChanged()
    {
        this.gridLight.intensity = Settings.Instance.gridLineIntensity;
    }

    public void setGridTexture(Texture gridTexture)
    {
        this.gridLight.cookie = gridTexture;
    }

    public void setGridSubdivision(float gridSubdivision)
    {
        this.gridSubdivision = gridSubdivision;
        // A larger subdivision shrinks the cookie: 2 gives a 0.5 cell, and 4 gives 0.25.
        this.gridLight.cookieSize = 1f / gridSubdivision;
    }

    public void setHighIntensityEnabled(bool enabledFromBuilder)
    {
        this.highIntensityEnabled = enabledFromBuilder;
        
        this.updateEnabledState();
    }
    
    public void setCurrentlyEnabled(bool currentlyEnabled)
    {
        this.currentlyEnabled = currentlyEnabled;

        this.updateEnabledState();
    }

    protected void updateEnabledState()
    {
        this.gameObject.SetActive(this.isEnabled());
        
        if (this.highIntensityEnabled)
        {
            // Example: a setting of 0.5 yields intensity 1 while high intensity is on.
            this.gridLight.intensity = Settings.Instance.gridLineIntensity * 2f;
        }
        else
        {
            this.gridLight.intensity = Settings.Instance.gridLineIntensity;
        }
    }

    /// <summary>
    /// Virtual so subclasses can add reasons to show the grid; TerrainGridProjector adds a settings
    /// flag.
    /// </summary>
    protected virtual bool isEnabled()
    {
        return this.currentlyEnabled || this.highIntensityEnabled;
    }
}
