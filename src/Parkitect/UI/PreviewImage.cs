/*
 * Component holding one public Texture reference for other code to set and read.
 */
using UnityEngine;

namespace Parkitect.UI
{
  public class PreviewImage : MonoBehaviour
  {
    public Texture texture;
  }
}
