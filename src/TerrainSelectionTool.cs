/*
 * Mouse tool for dragging a rectangle over the terrain. A press records the hit point, each frame
 * tracks the cursor's hit point and draws the floored tile rectangle with a pulsing ghost
 * material, and release reports inclusive tile ranges through OnSelected. Setting interactable
 * registers the tool with GameController. Enabling lazily creates the material copy and highlight,
 * and disabling destroys them. A drag can be cancelled through the EscapeHierarchy.
 */
using UnityEngine;

public class TerrainSelectionTool : MonoBehaviour, IMouseTool
{
    public Material ghostMaterial;

    /// <summary>
    /// Checked in order; the first button pressed in a frame starts the drag.
    /// </summary>
    public int[] mouseIndices = {0, 1};
    /// <summary>
    /// -1 means no drag is in progress; otherwise it holds the button that started the drag.
    /// </summary>
    private int downButton = -1;

    private TerrainAreaHighlightRectangle landSelectionHighlight;

    private Material ghostMaterialInstance;

    private Vector3 mouseDownWorldPosition;
    private Vector3 currentMouseWorldPosition;

    private float ghostPulse;

    public bool canEscape;

    private bool __interactable;

    public bool interactable
    {
        get { return this.__interactable; }
        set
        {
            this.__interactable = value;
            if (value)
            {
                GameController.Instance.enableMouseTool(this);
            }
            else
            {
                GameController.Instance.removeMouseTool(this);
            }
        }
    }

    public event OnSelectedHandler OnSelected;
    public event OnDisabledHandler OnDisabled;
    public event OnEnabledHandler OnEnabled;

    public delegate void OnSelectedHandler(int mouseButton, int fromX, int toX, int fromZ, int toZ);

    public delegate void OnDisabledHandler();

    public delegate void OnEnabledHandler();

    public void onMouseToolEnable()
    {
        if (this.ghostMaterialInstance == null)
        {
            this.ghostMaterialInstance = Instantiate(this.ghostMaterial);
            this.ghostMaterialInstance.renderQueue = 3001;

            this.landSelectionHighlight =
                Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
            this.landSelectionHighlight.setMaterial(this.ghostMaterialInstance);
        }

        this.enabled = true;
        if (this.OnEnabled != null) this.OnEnabled();
    }

    public void onMouseToolDisable()
    {
        // A destroyed Unity object tests as false here, so enabled is only set on a live
        // component.
        if (this)
        {
            this.enabled = false;
        }
    }

    public void onMouseToolRemove()
    {
    }

    void Awake()
    {
        // Update stays off until onMouseToolEnable creates the ghost material that Update writes
        // to.
        this.enabled = false;
    }

    public bool canEscapeMouseTool()
    {
        return this.canEscape;
    }

    public GameController.GameFeature getDisallowedFeatures()
    {
        return GameController.GameFeature.Picking;
    }

    void OnDestroy()
    {
        this.interactable = false;
    }

    void OnDisable()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        // The material and highlight are destroyed and nulled, so the next enable recreates them.
        EscapeHierarchy.Instance.remove(this.escapeDrag);

        if (this.ghostMaterialInstance != null)
        {
            Destroy(this.ghostMaterialInstance);
            this.ghostMaterialInstance = null;
        }

        if (this.landSelectionHighlight != null)
        {
            Destroy(this.landSelectionHighlight.gameObject);
            this.landSelectionHighlight = null;
        }

        if (this.OnDisabled != null) this.OnDisabled();
    }

    private BuilderMousePositionInfo getHitInfo()
    {
        var hitInfo = new BuilderMousePositionInfo();
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
    
        RaycastHit info;
        // Only colliders on layer 12 are hit; a miss leaves hitSomething false.
        if (Physics.Raycast(ray, out info, Mathf.Infinity,
            1 << 12))
        {
            hitInfo.hitPosition = info.point;
            hitInfo.hitSomething = true;
            hitInfo.hitObject = info.collider.gameObject;
            hitInfo.hitLayerMask = 1 << info.collider.gameObject.layer;
        }
    
        return hitInfo;
    }

    private void escapeDrag()
    {
        // Clears the held button and removes this handler, so one Escape ends the drag.
        this.downButton = -1;

        EscapeHierarchy.Instance.remove(this.escapeDrag);
    }

    private void drawSelectionHighlight()
    {
        if (this.downButton != -1)
        {
            // Flooring min and max gives inclusive tile bounds. Example: a press at (3.7, 2.2) and
            // a cursor at (1.2, 5.9) give x 1 to 3 and z 2 to 5.
            var fromX = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
            var toX = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
            var fromZ = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
            var toZ = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
            this.landSelectionHighlight.setRectangle(fromX, fromZ, toX, toZ);
        }
        else
        {
            this.landSelectionHighlight.clear();
        }

        this.landSelectionHighlight.render();
    }

    private void Update()
    {
        // Unscaled time keeps the pulse moving when the time scale is zero. Alpha swings between
        // 130/255 and 170/255, with a period of about 1.26 seconds.
        this.ghostPulse += Time.unscaledDeltaTime * 5f;
        var alpha = (150f + Mathf.Sin(this.ghostPulse) * 20f) / 255f;
        var c = this.ghostMaterialInstance.color;
        c.a = alpha;
        this.ghostMaterialInstance.color = c;

        var buttonDown = -1;
        foreach (var mouseIndex in this.mouseIndices)
        {
            if (Input.GetMouseButtonDown(mouseIndex))
            {
                buttonDown = mouseIndex;
                break;
            }
        }

        if (!UIUtility.isMouseOverUIElement() && buttonDown != -1)
        {
            EscapeHierarchy.Instance.push(this.escapeDrag);

            this.downButton = buttonDown;

            var mouseInfo = this.getHitInfo();
            if (mouseInfo.hitSomething)
            {
                this.mouseDownWorldPosition = mouseInfo.hitPosition +
                                              new Vector3(0.0001f, 0f,
                                                  0.0001f); // in case of flat terrain
            }
            else
            {
                // A press that misses the terrain starts no drag.
                this.escapeDrag();
            }
        }

        // Also runs in the press frame, so a click without movement yields a one-tile rectangle.
        // When the ray misses, the last hit point is kept.
        if (this.downButton != -1)
        {
            BuilderMousePositionInfo mouseInfo = this.getHitInfo();
            if (mouseInfo.hitSomething)
            {
                this.currentMouseWorldPosition = mouseInfo.hitPosition +
                                                 new Vector3(0.0001f, 0f,
                                                     0.0001f); // in case of flat terrain
            }
        }

        // Drawn before the release check, so the release frame still shows the final rectangle;
        // the next frame clears it.
        this.drawSelectionHighlight();

        if (this.downButton != -1 && Input.GetMouseButtonUp(this.downButton))
        {
            EscapeHierarchy.Instance.remove(this.escapeDrag);

            if (this.OnSelected != null)
            {
                // Uses the same flooring as the highlight, so the reported ranges match what was
                // drawn and fit the inclusive loops of TerrainCollection.add and remove.
                int fromX = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
                int toX = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.x, this.currentMouseWorldPosition.x));
                int fromZ = Mathf.FloorToInt(Mathf.Min(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));
                int toZ = Mathf.FloorToInt(Mathf.Max(this.mouseDownWorldPosition.z, this.currentMouseWorldPosition.z));

                this.OnSelected(this.downButton, fromX, toX, fromZ, toZ);
            }

            this.downButton = -1;
        }
    }
}
