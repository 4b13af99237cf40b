// Stand-in for the PostFX tilt-shift camera effect: keeps the size of the sharp area it is given and
// renders nothing.
using UnityEngine;

namespace PostFX
{
    public class TiltShift : MonoBehaviour
    {
        public float Area = 1f;
    }
}
