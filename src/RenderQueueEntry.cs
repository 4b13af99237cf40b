/// <summary>
/// One render request: a prefab, a completion handler, a caching flag, a downscale threshold and a
/// prepared-instance flag.
/// </summary>
public struct RenderQueueEntry
{
  public UnityEngine.GameObject itemPrefab;
  public PreviewRenderer.OnRendered onRenderedHandler;
  public bool cache;
  public float downscaleBelowSize;
  public bool isManuallyPreparedInstance;
}
