/*
 * A sound bank asset, creatable from the editor menu, holding weather and crowd sound objects.
 */
using UnityEngine;

namespace Caldavo 
{
    [CreateAssetMenu(fileName = "SoundBank", menuName = "Caldavo/SoundBank", order = 10)]
    public class SoundBank : MBank
    {
        public MObject Weather;
        public MObject Crowd;
    }
}
