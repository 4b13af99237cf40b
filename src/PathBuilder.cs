/*
 * Runs the path building tool window for normal paths, employee paths and queues. A type toggle
 * sets pathType, the prefab and the built object, and then loadPathTypes rebuilds the style list
 * from the matching container. It re-selects the style remembered for that type and re-creates the
 * ghost. Selecting a style entry's toggle makes it the current pathStyleEntry, shows the color
 * picker only for custom-color styles, and refreshes the ghost. Drag and single-block builds send
 * commands that carry the current style ID, colors and tunnel flag.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public partial class PathBuilder : ConnectedBlockBuilder
{
    public PathStyleEntry pathStyleEntryGO;
    public Toggle[] pathTypeToggles;
    public ColorPickerButton colorPickerButton;
    public CanvasGroup buildButtonsCanvasGroup;
    public RectTransform pathStyleContentPanel;
    public Material customColorsMaskedDiffuseUnlitMaterial;

    /// <summary>
    /// Has one slot per PathType, indexed by (int)pathType. Each slot holds the panel index of the
    /// last selected style entry. It is static, so it is shared by all builder instances, and slots
    /// start at 0, which is the first style.
    /// </summary>
    public static int[] lastSelectedPathStyle = new int[System.Enum.GetNames(typeof(PathType)).Length];

    private PathType pathType;
    private PathStyleEntry pathStyleEntry;

    private bool alwaysUseTunnels;

    protected override void Awake()
    {
        base.Awake();
        // Selects normal paths as the starting type, which also sets the prefab and loads its
        // styles.
        togglePath(true);
        loadPathTypes();

        colorPickerButton.OnColorChanged += onColorsChangedHandler;
    }

    protected override GhostBlockDrawer instantiateGhostBlockDrawer()
    {
        return new GhostPathDrawer(objectPrefab);
    }

    private enum PathType
    {
        PATH,
        EMPLOYEE_PATH,
        QUEUE
    }

    public Prefabs getPathPrefab()
    {
        return objectPrefab;
    }

    public string getPathStyleID()
    {
        // pathStyleEntry is assigned only by a style toggle's listener, so a style must be
        // selected before this is called.
        return pathStyleEntry.pathStyle.identifier;
    }

    private void loadPathTypes()
    {
        //destroy entries of old pathStyles
        for (int i = pathStyleContentPanel.childCount - 1; i >= 0; i--)
        {
            var child = pathStyleContentPanel.GetChild(i);
            child.SetParent(null);
            Object.Destroy(child.gameObject);
        }

        // Normal paths use the default container, and employee paths and queues replace it.
        PathStyleContainer pathStyleContainer = ScriptableSingleton<AssetManager>.Instance.pathStyles;
        if (pathType == PathType.EMPLOYEE_PATH)
        {
            pathStyleContainer = ScriptableSingleton<AssetManager>.Instance.employeePathStyles;
        }
        else if (pathType == PathType.QUEUE)
        {
            pathStyleContainer = ScriptableSingleton<AssetManager>.Instance.queueStyles;
        }
        
        var pathStyles = pathStyleContainer.getPathStyles();
        
        PathStyleEntry[] entries = new PathStyleEntry[pathStyles.Count];

        int n = 0;
        foreach (PathStyle pathStyle in pathStyles)
        {
            entries[n++] = addPathStyleEntry(pathStyle);
        }

        // The remembered index must be less than the current container's style count. For example,
        // if the third queue style was last chosen, slot 2 holds 2 and the third entry is switched
        // on.
        entries[lastSelectedPathStyle[(int)pathType]].GetComponent<Toggle>().isOn = true;
        
        setToggleColors();

        // The ghost is rebuilt so it uses the new prefab and selection.
        instantiateGhost();
    }

    private void onColorsChangedHandler(int index)
    {
        // Cloning gives the entry its own array, separate from the picker's.
        Color[] colors = (Color[])colorPickerButton.getColors().Clone();

        pathStyleEntry.applyCustomColors(colors, customColorsMaskedDiffuseUnlitMaterial);

        updateGhostPreview();
    }

    public void togglePath(bool enabled)
    {
        if (enabled)
        {
            pathType = PathType.PATH;
            objectPrefab = Prefabs.Path;
            ghostBlockDrawer.setPrefab(objectPrefab);
            setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

            loadPathTypes();

            GetComponentInParent<UIWindowFrame>()?.setTitle(I18N.GetString("Paths"));
        }
    }

    public void toggleEmployeePath(bool enabled)
    {
        if (enabled)
        {
            pathType = PathType.EMPLOYEE_PATH;
            objectPrefab = Prefabs.EmployeePath;
            ghostBlockDrawer.setPrefab(objectPrefab);

            setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

            loadPathTypes();

            GetComponentInParent<UIWindowFrame>()?.setTitle(I18N.GetString("Employee Paths"));
        }
    }

    public void toggleQueue(bool enabled)
    {
        if (enabled)
        {
            pathType = PathType.QUEUE;
            objectPrefab = Prefabs.Queue;
            ghostBlockDrawer.setPrefab(objectPrefab);
            setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);

            loadPathTypes();

            GetComponentInParent<UIWindowFrame>()?.setTitle(I18N.GetString("Queues"));
        }
    }

    public void toggleTunnel()
    {
        alwaysUseTunnels = !alwaysUseTunnels;
    }

    private void setToggleColors()
    {
        foreach (Toggle toggle in pathTypeToggles)
        {
            ColorBlock pathToggleColorBlocky = toggle.colors;
            Color pathToggleColors = pathToggleColorBlocky.normalColor;
            // The active type toggle is fully opaque and the others are at 35% alpha.
            if (toggle.isOn) pathToggleColors.a = 1f;
            else pathToggleColors.a = 0.35f;
            pathToggleColorBlocky.normalColor = pathToggleColors;
            toggle.colors = pathToggleColorBlocky;
        }
    }

    private PathStyleEntry addPathStyleEntry(PathStyle pathStyle)
    {
        PathStyleEntry pathStyleEntry = Instantiate(pathStyleEntryGO);
        pathStyleEntry.setPathStyle(pathStyle);

        if (pathStyleEntry.hasCustomColors())
        {
	        pathStyleEntry.applyCustomColors(pathStyleEntry.getCustomColors(), customColorsMaskedDiffuseUnlitMaterial);
        }
        
        Toggle toggle = pathStyleEntry.GetComponent<Toggle>();
        toggle.group = pathStyleContentPanel.GetComponent<ToggleGroup>();
        // The entry's panel position is stored as the remembered choice for the current type. The
        // entry is adopted only when its toggle turns on.
        toggle.onValueChanged.AddListener(selected =>
        {
            lastSelectedPathStyle[(int)pathType] = pathStyleEntry.transform.GetSiblingIndex();

            if (selected)
            {
                this.pathStyleEntry = pathStyleEntry;

                // The color picker is shown only for styles with custom colors.
                colorPickerButton.gameObject.SetActive(pathStyleEntry.hasCustomColors());

                if (pathStyleEntry.hasCustomColors())
                {
                    colorPickerButton.setPalette(pathStyleEntry.getCustomColors());
                }

                updateGhostPreview();
            }
        });

        // Passing false keeps the entry's local layout values instead of its world position.
        pathStyleEntry.GetComponent<RectTransform>().SetParent(pathStyleContentPanel, false);

        return pathStyleEntry;
    }

    protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance)
    {
        base.onNewGhostInstantiated(builableObjectInstance);

        (builableObjectInstance as Path).changePathStyle(getPathStyleID());
        (builableObjectInstance as Path).setColors(pathStyleEntry.getCustomColors());
    }

    protected override bool isCollidingObjectThatShouldGetHighlighted(BuildableObject buildableObject)
    {
        // Paths that overlap this build are not highlighted as collisions.
        return base.isCollidingObjectThatShouldGetHighlighted(buildableObject) && (!(buildableObject is Path));
    }

    private void updateGhostPreview()
    {
        // Without a ghost the method returns early, and the drawer is not updated.
        if (ghost == null) return;

        Path path = ghost.GetComponentInChildren<Path>();
        if (path != null)
        {
	        path.changePathStyle(getPathStyleID());
	        path.setColors(pathStyleEntry.getCustomColors());
        }
        
        // The drawer is updated too, so ghosts it creates later use the same style and colors.
        GhostPathDrawer drawer = ghostBlockDrawer as GhostPathDrawer;
        drawer.setColors(pathStyleEntry.getCustomColors());
        drawer.setPathStyleID(pathStyleEntry.pathStyle.identifier);
    }

    protected override bool isBlockCorrectTypeForThisBuilder(ConnectedBlock block)
    {
        // Transport system blocks are not treated as blocks this builder works on.
        return base.isBlockCorrectTypeForThisBuilder(block) && !(block is TransportSystem);
    }

    protected override void sendStartDragCommand()
    {
        CommandController.Instance.addCommand(new StartPathDragCommand(objectPrefab, blockDrawer.getStartPosition(), pathStyleEntry.getCustomColors(), pathStyleEntry.pathStyle.identifier));
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        // A delete drag whose start equals its end produces no command.
        if (removeObjects && blockDrawer.getStartPosition() == blockDrawer.getEndPosition()) yield break;
        yield return new PathBuildCommand(builtObjectGO.getReferenceName(), blockDrawer.getStartPosition(), blockDrawer.getEndPosition(), pathStyleEntry.getCustomColors(), getPathStyleID(), removeObjects, buildStraight, alwaysUseTunnels);
    }

    protected override void triggerIndividualBlockBuildCommand()
    {
        CommandController.Instance.addCommand(new PathBuildIndividualCommand(builtObjectGO.getReferenceName(), currentPosition, forward, slopeDeltaHeight, pathStyleEntry.getCustomColors(), getPathStyleID(), alwaysUseTunnels));
    }
}
