// Stand-in for the Lutify colour-grading library: the camera effect keeps its blend amount and draws nothing.
using UnityEngine;

namespace Lutify
{
    public class Lutify : MonoBehaviour
    {
        public float Blend = 1f;
    }
}
