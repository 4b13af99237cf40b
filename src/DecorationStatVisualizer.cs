/*
 * Colors every path by its decoration score and marks objects with a negative visual score in
 * striped colors as sources of bad rating, using material managers tagged with visualizerTag. Two
 * coroutines apply the coloring. update() sweeps all serialized objects and then waits 1.5 real
 * seconds. updateFromQueue() handles single cells that the visibility grid reports through
 * scoreChanged. Hovering a tracking object collects the negative-score entries visible from its
 * tracker positions. It draws them with a highlight overlay through a camera command buffer and
 * lists their names in a tooltip. onDestroy undoes the tagging, the event subscription and the
 * command buffer.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;

public class DecorationStatVisualizer : StatVisualizer
{
  /// <summary>
  /// Filled by onScoreChanged and drained by updateFromQueue, which takes one cell per loop step.
  /// </summary>
  private readonly ConcurrentQueue<VisibilityGridCell> updateQueue = new ConcurrentQueue<VisibilityGridCell>();
  /// <summary>
  /// Shared by every attach call; color and stripes are set right before each attach, so each user
  /// must set both values.
  /// </summary>
  private MaterialPropertyBlock materialPropertyBlock;
  private int colorID;
  private int stripesID;
  /// <summary>
  /// Negative-score entries visible from the hovered object; a set, so an entry seen from several
  /// tracker positions is drawn only once.
  /// </summary>
  private HashSet<IVisibilityGridEntry> visibilityGridEntries = new HashSet<IVisibilityGridEntry>();
  /// <summary>
  /// Scratch list reused for every getVisibleObjects call.
  /// </summary>
  private List<IVisibilityGridEntry> visibleObjectsResult = new List<IVisibilityGridEntry>();
  /// <summary>
  /// Names of bad sources, deduplicated on insert and sorted before being joined into the tooltip
  /// text.
  /// </summary>
  private List<string> badDecorationSourceNames = new List<string>();
  /// <summary>
  /// Scratch list for retrieveObjectsBelongingToThis in markUgly, cleared before each use.
  /// </summary>
  private List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();

  /// <summary>
  /// The colored getters return other shades when colorBlindnessMode is set; the setting is read on
  /// every call, so a change affects colors applied afterwards.
  /// </summary>
  private Color getUglyColor()
  {
    return Settings.Instance.colorBlindnessMode
      ? new Color(224 / 255.0f, 105 / 255.0f, 20 / 255.0f)
      : new Color(0.8f, 0.2f, 0.2f);
  }

  private Color getDecoratedColor()
  {
    return Settings.Instance.colorBlindnessMode
      ? new Color(12 / 255.0f, 123 / 255.0f, 220 / 255.0f)
      : new Color(0.2f, 0.6f, 0.2f);
  }

  private Color getBadRatingSourceColor()
  {
    return Settings.Instance.colorBlindnessMode
      ? new Color(211 / 255.0f, 95 / 255.0f, 183 / 255.0f)
      : new Color(0.8f, 0.2f, 0.6f);
  }

  private Color getUndecoratedColor()
  {
    return new Color(0.8f, 0.8f, 0.8f);
  }

  protected override void initialize()
  {
    visualizerTag = "DecorationVis";
    // The queue coroutine runs for the visualizer's lifetime; it never exits on its own.
    StartCoroutine(updateFromQueue());

    legend.addEntry(getUndecoratedColor(), I18N.GetString("No decoration"));
    legend.addEntry(getUglyColor(), I18N.GetString("Bad decoration rating"));
    legend.addEntry(getDecoratedColor(), I18N.GetString("Good decoration rating"));
    // Only this entry carries the stripe pattern, matching the stripes value 1 that markUgly
    // applies to bad sources.
    legend.addEntry(getBadRatingSourceColor(), I18N.GetString("Source of bad decoration rating"),
      ScriptableSingleton<UIAssetManager>.Instance.visualizationPatternStripes);
  }

  private void Awake()
  {
    colorID = Shader.PropertyToID("_Color");
    stripesID = Shader.PropertyToID("_Stripes");
    materialPropertyBlock = new MaterialPropertyBlock();

    // Unsubscribed in onDestroy; events that arrive only enqueue a cell.
    GameController.Instance.park.visibilityGrid.scoreChanged += onScoreChanged;
  }

  protected override void onDestroy()
  {
    // Removes the tag from paths and from negative-score entries, the set that update() can color,
    // plus trash on dirty paths, which gets separate managers.
    foreach (SerializedMonoBehaviour obj in GameController.Instance.getSerializedObjects())
    {
      if (obj is Path || (obj is IVisibilityGridEntry && (obj as IVisibilityGridEntry).getVisualScore().score < 0))
      {
        obj.transform.destroyMaterialManager(visualizerTag);
      }

      if (obj is Path)
      {
        var path = obj as Path;
        if (path.isDirty())
        {
          foreach (Trash trash in path.getTrash())
          {
            trash.transform.destroyMaterialManager(visualizerTag, false);
          }
        }
      }
    }

    GameController.Instance.park.visibilityGrid.scoreChanged -= onScoreChanged;

    // The buffer exists only if something was hovered with tracker positions, so it may never have
    // been added to the camera.
    if (commandBuffer != null)
    {
      Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);
    }
  }

  private void Update()
  {
    legend.showUpdatingIndicator(GameController.Instance.park.visibilityGrid.state !=
                                 VisibilityGrid.UpdateState.UpdatingGrid);

    // The cast yields null when nothing is hit or the hit object does not track visibility, and
    // null clears the hover state.
    var buildableObject = Utility.getObjectBelowMouse<BuildableObject>().hitObject as IVisibilityTrackingObject;
    if (buildableObject != null)
    {
      updateHoveredObject(buildableObject);
    }
    else
    {
      updateHoveredObject(null);
    }
  }

  private CommandBuffer commandBuffer;
  private IVisibilityTrackingObject hoveredObject;
  /// <summary>
  /// Tooltip text; null means no tooltip, and it is set only when at least one bad source was
  /// found.
  /// </summary>
  private string badDecorationSourceNamesString;

  private void updateHoveredObject(IVisibilityTrackingObject visibilityTrackingObject)
  {
    // The tooltip is re-shown every frame while text exists, before the early return, so it stays
    // up while the same object is hovered.
    if (badDecorationSourceNamesString != null)
    {
      UITooltipController.Instance.showTooltip(I18N.GetString("Visible sources of bad decoration rating: {0}", badDecorationSourceNamesString), true);
    }

    // The overlay and name list are rebuilt only when the hovered object changes, so they reflect
    // the scores from the moment hovering began.
    if (visibilityTrackingObject == hoveredObject)
    {
      return;
    }

    hoveredObject = visibilityTrackingObject;

    if (commandBuffer != null)
    {
      // Drops the previous object's recorded draws so its highlight disappears even if the new
      // hover finds nothing.
      commandBuffer.Clear();
    }

    badDecorationSourceNames.Clear();
    badDecorationSourceNamesString = null;

    if (hoveredObject == null)
    {
      return;
    }

    visibilityGridEntries.Clear();
    visibleObjectsResult.Clear();

    var trackerPositions = hoveredObject.getTrackerPositions();
    // Without tracker positions, nothing is highlighted and no tooltip is shown.
    if (trackerPositions == null)
    {
      return;
    }

    for (var i = 0; i < trackerPositions.Count; i++)
    {
      GameController.Instance.park.visibilityGrid.getVisibleObjects(new VisibilityGridCell(trackerPositions[i]),
        visibleObjectsResult);

      foreach (IVisibilityGridEntry entry in visibleObjectsResult)
      {
        // Null entries and entries without a buildable object are skipped.
        if (entry?.getBuildableObject() == null)
        {
          continue;
        }

        // Only entries with a negative visual score count as bad sources.
        if (entry.getVisualScore().score >= 0)
        {
          continue;
        }

        visibilityGridEntries.Add(entry);

        string objectName;
        if (entry.getBuildableObject() is ICustomizableName)
        {
          objectName = (entry.getBuildableObject() as ICustomizableName).getCustomizedName();
        }
        else
        {
          objectName = entry.getBuildableObject().getName();
        }

        // Two objects that share a name appear once in the list.
        if (!badDecorationSourceNames.Contains(objectName))
        {
          badDecorationSourceNames.Add(objectName);
        }
      }
    }

    if (commandBuffer == null)
    {
      // Created once, attached to the main camera after forward transparent rendering, and reused
      // across hovers by clearing it.
      commandBuffer = new CommandBuffer();
      commandBuffer.name = "DecorationStatVisualizer Visible Objects Overlay";

      Camera.main.AddCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);
    }

    var mainTexPropID = Shader.PropertyToID("_MainTex");
    var colorPropID = Shader.PropertyToID("_Color");

    // Every material slot of every qualifying renderer is drawn again with the highlight overlay
    // material.
    foreach (var entry in visibilityGridEntries)
    {
      foreach (var renderer in entry.getBuildableObject().GetComponentsInChildren<Renderer>())
      {
        if (renderer.gameObject.layer == 1)
        {
          continue;
        }

        // Particle, trail and line renderers are left out of the highlight, as are renderers on
        // layer 1.
        if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer)
        {
          continue;
        }

        for (var i = 0; i < renderer.sharedMaterials.Length; i++)
        {
          Texture texture = null;
          if (renderer.sharedMaterials[i].HasProperty(mainTexPropID))
          {
            texture = renderer.sharedMaterials[i].GetTexture(mainTexPropID);
          }

          // Recorded into the buffer before each draw, so each draw uses its own slot's main
          // texture, or null if the material has none.
          commandBuffer.SetGlobalTexture(mainTexPropID, texture);
          commandBuffer.SetGlobalColor(colorPropID, Color.red);

          commandBuffer.DrawRenderer(renderer,
            ScriptableSingleton<AssetManager>.Instance.decoVisibilityHighlightOverlayMaterial, i);
        }
      }
    }

    // For example, names Trash and Bench are sorted to Bench, Trash and become two lines, each
    // starting with a bullet and wrapped in an indent tag for the tooltip's rich text.
    if (badDecorationSourceNames.Count > 0)
    {
      badDecorationSourceNames.Sort();
      var sb = new StringBuilder();
      foreach (string name in badDecorationSourceNames)
      {
        sb.Append("\n• <indent=0.7em>" + name + "</indent>");
      }

      badDecorationSourceNamesString = sb.ToString();
    }
  }

  /// <summary>
  /// Drains queued cells. It waits a frame only when the queue is empty or after 21 counted
  /// updates, because updates++ == 20 compares before incrementing.
  /// </summary>
  private IEnumerator updateFromQueue()
  {
    var updates = 0;
    while (true)
    {
      if (!updateQueue.TryDequeue(out var cell))
      {
        yield return null;
        continue;
      }

      // Looks for a path at the cell origin first, then half a unit below it; cells with neither
      // are skipped.
      var path = GameController.Instance.park.blockData.getBlock(cell.origin) as Path ??
                 GameController.Instance.park.blockData.getBlock(cell.origin - Vector3.up * 0.5f) as Path;
      if (path == null)
      {
        continue;
      }

      if (!path.canBeSerialized() || path is IEmployeeOnlyBlock)
      {
        continue;
      }

      // Only paths whose tag was already applied count toward the frame budget; first-time
      // colorings and skipped cells are processed without yielding.
      if (updateVisualizationFor(path))
      {
        if (updates++ == 20)
        {
          updates = 0;
          // wait for a frame if we have to update many tiles so that we prevent frame rate drops.
          yield return null;
        }
      }
    }
  }

  /// <summary>
  /// Full sweep: colors every non-employee path and stripes every visibility entry with a negative
  /// score. It yields a frame after each object that was already tagged, then waits 1.5 unscaled
  /// seconds before the next sweep.
  /// </summary>
  public override IEnumerator update()
  {
    while (true)
    {
      var serializedObjects = GameController.Instance.getSerializedObjects();
      for (var i = 0; i < serializedObjects.Count; i++)
      {
        var path = serializedObjects[i] as Path;
        if (path != null && !(path is IEmployeeOnlyBlock))
        {
          if (updateVisualizationFor(path))
          {
            // wait for a frame if we have to update many tiles so that we prevent frame rate drops.
            yield return null;
          }
        }
        else if (serializedObjects[i] is IVisibilityGridEntry)
        {
          var score = (serializedObjects[i] as IVisibilityGridEntry).getVisualScore().score;
          // The negative score is passed on as the rating, so a score of -0.5 gives a color
          // halfway to the bad-source shade.
          if (score < 0 && markUgly(serializedObjects[i], score))
          {
            // wait for a frame if we have to update many tiles so that we prevent frame rate drops.
            yield return null;
          }
        }
      }

      yield return new WaitForSecondsRealtime(1.5f);
    }
  }

  private void onScoreChanged(VisibilityGridCell cell)
  {
    updateQueue.Enqueue(cell);
  }

  /// <summary>
  /// Colors one path by its decoration score and returns whether its tag was already applied before
  /// this call. Paths on terrain not belonging to the park are left untouched and return false.
  /// </summary>
  private bool updateVisualizationFor(Path path)
  {
    if (!GameController.Instance.park.getTerrain(path.tilePosition).BelongsToPark)
    {
      return false;
    }

    var isDirty = path.transform.isMaterialManagerApplied(visualizerTag);

    materialPropertyBlock.SetColor(colorID, getRatingColor(path.decoScore));
    // Paths get plain color; markUgly sets stripes to 1 for bad sources.
    materialPropertyBlock.SetFloat(stripesID, 0f);

    if (path.tile != null)
    {
      // The tile gets a non-recursive manager, while the platform gets a recursive one covering
      // its children.
      path.tile.transform.attachMaterialManager(visualizerTag, material, materialPropertyBlock);
    }

    if (path.platform != null)
    {
      path.platform.transform.attachMaterialManagerRecursive(visualizerTag, material,
        materialPropertyBlock, false);
    }


    if (path.getPathAttachmentsCount() > 0)
    {
      var pathAttachmentsArray = path.getPathAttachments();
      // The attachments array is indexed by path side; empty sides are null.
      for (var i = 0; i < (int) PathSide.NUMBER_OF_PATH_SIDES; i++)
      {
        var pathAttachment = pathAttachmentsArray[i];
        if (pathAttachment == null)
        {
          continue;
        }

        if (pathAttachment.hasBeenVandalized)
        {
          // Vandalized attachments are striped at full bad-source color, and intact ones lose any
          // earlier stripe.
          markUgly(pathAttachment, -1f);
        }
        else
        {
          pathAttachment.transform.destroyMaterialManager(visualizerTag);
        }
      }
    }

    if (path.isDirty())
    {
      foreach (Trash trash in path.getTrash())
      {
        // Each piece of trash on a dirty path is striped at full bad-source color.
        markUgly(trash, -1f);
      }
    }

    return isDirty;
  }

  /// <summary>
  /// Positive ratings are curved by a power of 1.5, for example 0.5 becomes about 0.35, so the
  /// green rises slowly. Negative ratings blend linearly toward the bad-rating color. Color.Lerp
  /// clamps, so ratings beyond ±1 give the full color.
  /// </summary>
  private Color getRatingColor(float rating)
  {
    if (rating > 0)
    {
      rating = Mathf.Pow(Mathf.Abs(rating), 1.5f);
    }

    if (rating >= 0)
    {
      return Color.Lerp(getUndecoratedColor(), getDecoratedColor(), rating);
    }

    return Color.Lerp(getUndecoratedColor(), getUglyColor(), -rating);
  }

  /// <summary>
  /// Same curve as getRatingColor, but the negative side blends toward the bad-source color; the
  /// callers' rating of -1 gives that color fully.
  /// </summary>
  private Color getSourceRatingColor(float rating)
  {
    if (rating > 0)
    {
      rating = Mathf.Pow(Mathf.Abs(rating), 1.5f);
    }

    if (rating >= 0)
    {
      return Color.Lerp(getUndecoratedColor(), getDecoratedColor(), rating);
    }

    return Color.Lerp(getUndecoratedColor(), getBadRatingSourceColor(), -rating);
  }

  /// <summary>
  /// Applies a striped bad-source color and returns whether the tag was already applied. Connected
  /// blocks tag their tile and platform recursively. Other objects tag each object that belongs to
  /// them, non-recursively.
  /// </summary>
  private bool markUgly(SerializedMonoBehaviour smb, float rating)
  {
    var isDirty = smb.transform.isMaterialManagerApplied(visualizerTag);

    materialPropertyBlock.SetColor(colorID, getSourceRatingColor(rating));
    materialPropertyBlock.SetFloat(stripesID, 1f);

    if (smb is ConnectedBlock)
    {
      var connectedBlock = smb as ConnectedBlock;
      if (connectedBlock.tile != null)
      {
        connectedBlock.tile.transform.attachMaterialManagerRecursive(visualizerTag,
          material, materialPropertyBlock, false);
      }

      if (connectedBlock.platform != null)
      {
        connectedBlock.platform.transform.attachMaterialManagerRecursive(visualizerTag,
          material, materialPropertyBlock, false);
      }
    }
    else
    {
      belongingObjects.Clear();
      smb.retrieveObjectsBelongingToThis(belongingObjects);

      foreach (SerializedMonoBehaviour belongingSmb in belongingObjects)
      {
        belongingSmb.transform.attachMaterialManager(visualizerTag, material, materialPropertyBlock);
      }
    }

    return isDirty;
  }
}
