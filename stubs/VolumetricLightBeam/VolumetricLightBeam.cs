// Stand-in for the volumetric light beam library: a beam component that is switched on and off and
// draws nothing.
using UnityEngine;

namespace VLB
{
    public class VolumetricLightBeam : MonoBehaviour
    {
    }
}
