/*
 * Builder tab listing path attachment assets that are available and pass the theme filters. It
 * minimizes along with an active builder, and also while the object pipette button is in use.
 */
namespace Parkitect.UI
{
  public class PathAttachmentsBuilderTab : ThemedBuilderTab
  {
    [UnityEngine.SerializeField]
    private ObjectPipetteButton objectPipetteButton;

    protected override void Awake()
    {
      base.Awake();
      minimizeWithActiveBuilder = true;
    }

    protected override void addItems()
    {
      foreach (PathAttachment pathAttachmentObject in ScriptableSingleton<AssetManager>.Instance.getPathAttachmentObjects())
      {
        if (pathAttachmentObject.isAvailable() && !themeFiltersBar.isFilteredOut(pathAttachmentObject))
          addItem(pathAttachmentObject);
      }
    }

    protected override bool shouldBeMinimized() => base.shouldBeMinimized() || objectPipetteButton.isInUse();
  }
}
