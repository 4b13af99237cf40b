/*
 * Component holding one public Bounds value for other code to set and read.
 */
using UnityEngine;

namespace Parkitect.UI
{
  public class PreviewBounds : MonoBehaviour
  {
    public Bounds bounds;
  }
}
