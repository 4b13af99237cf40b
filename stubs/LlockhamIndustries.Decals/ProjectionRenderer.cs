// Stand-in for the dynamic decals library: a projected decal keeps the colours and tiling it is
// given and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class ProjectionRenderer : MonoBehaviour
    {
        public Vector2 Tiling = Vector2.one;

        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int index, Color color)
        {
            colors[index] = color;
        }

        /// <summary>Would hand the colours and tiling to the renderer.</summary>
        public void UpdateProperties()
        {
        }
    }
}

namespace LlockhamIndustries.ExtensionMethods
{
    // The game's files name this namespace in a using directive and call nothing in it.
    internal static class NamespaceHolder
    {
    }
}

namespace DynamicDecals
{
    // The game's files name this namespace in a using directive and call nothing in it.
    internal static class NamespaceHolder
    {
    }
}
