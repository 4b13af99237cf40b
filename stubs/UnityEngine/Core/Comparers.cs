// Stand-in for the engine's assertion comparers: a float comparer that treats values within an error as equal.
using System.Collections.Generic;

namespace UnityEngine.Assertions.Comparers
{
    public class FloatComparer : IEqualityComparer<float>
    {
        public const float kEpsilon = 0.00001f;

        public bool Equals(float a, float b)
        {
            return Mathf.Abs(a - b) <= kEpsilon;
        }

        public int GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }
}
