using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Small helpers on engine types, callable as extension methods or directly.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Whether the object is there and not killed (SerializedMonoBehaviour.exists as an extension).
    /// </summary>
    public static bool exists(this SerializedMonoBehaviour smb)
    {
        return SerializedMonoBehaviour.exists(smb);
    }

    /// <summary>
    /// Angle in degrees between two rotations.
    /// </summary>
    public static float Angle(this quaternion a, quaternion b)
    {
        return Quaternion.Angle(a, b);
    }

    /// <summary>
    /// Turns from towards to by at most maxDegreesDelta degrees.
    /// </summary>
    public static quaternion RotateTowards(this quaternion from, quaternion to, float maxDegreesDelta)
    {
        return Quaternion.RotateTowards(from, to, maxDegreesDelta);
    }

    /// <summary>
    /// The first transform named name below parent, depth first (parent itself not included), or
    /// null.
    /// </summary>
    public static Transform FindRecursive(this Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;
            Transform found = FindRecursive(child, name);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Whether the point lies in front of the main camera and inside its view.
    /// </summary>
    public static bool IsSeenByCamera(this Vector3 position)
    {
        Camera camera = Camera.main;
        if (camera == null)
            return false;
        Vector3 viewportPoint = camera.WorldToViewportPoint(position);
        return viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
    }

    /// <summary>
    /// Snaps a track segment end to a 1/64 unit grid, so the float error of the curve maths does not
    /// pile up from segment to segment. Piece lengths, the half-unit offsets of curves and diagonals
    /// and the slope steps (down to 1/8 unit per tile) all lie on this grid.
    /// </summary>
    public static Vector3 RoundToValidTracksegmentEndpointPosition(this Vector3 position)
    {
        return new Vector3(Mathf.Round(position.x * 64f) / 64f, Mathf.Round(position.y * 64f) / 64f, Mathf.Round(position.z * 64f) / 64f);
    }

    /// <summary>
    /// Along a grid-aligned direction, moves the end onto a whole unit, the tile edges where
    /// straight pieces meet. Diagonal directions leave the position as it is.
    /// </summary>
    public static Vector3 RoundToEvenEndpointPositionInDirection(this Vector3 position, Vector3 direction)
    {
        if (Mathf.Abs(direction.x) > 0.9f)
            position.x = Mathf.Round(position.x);
        if (Mathf.Abs(direction.z) > 0.9f)
            position.z = Mathf.Round(position.z);
        return position;
    }

    /// <summary>
    /// The corner of the tile the position lies on, at the nearest tile height.
    /// </summary>
    public static Vector3 RoundToTile(this Vector3 position)
    {
        return new Vector3(Mathf.Floor(position.x), MathUtility.roundToTileY(position.y), Mathf.Floor(position.z));
    }

    /// <summary>
    /// The corner of the tile the position lies on, keeping its height.
    /// </summary>
    public static Vector3 RoundToTileAtGivenHeight(this Vector3 position)
    {
        return new Vector3(Mathf.Floor(position.x), position.y, Mathf.Floor(position.z));
    }

    public static Vector3 RotateAroundPivot(this Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return rotation * (point - pivot) + pivot;
    }

    /// <summary>
    /// Angle in degrees from a to b, positive when turning counter-clockwise seen from the tip of
    /// normal.
    /// </summary>
    public static float AngleSigned(this Vector3 a, Vector3 b, Vector3 normal)
    {
        return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(a, b)), Vector3.Dot(a, b)) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// The vector turned counter-clockwise by degrees.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
        return new Vector2(cos * v.x - sin * v.y, sin * v.x + cos * v.y);
    }

    /// <summary>
    /// Puts the object and everything below it on layer, except objects already on exceptLayer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer, int exceptLayer = -1)
    {
        if (gameObject.layer != exceptLayer)
            gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
            child.gameObject.SetLayerRecursively(layer, exceptLayer);
    }

    /// <summary>
    /// World bounds of all renderers below the object, or an empty box at its position if it has
    /// none.
    /// </summary>
    public static Bounds GetRecursiveBounds(this GameObject gameObject)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
            return new Bounds(gameObject.transform.position, Vector3.zero);
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
            bounds.Encapsulate(renderers[i].bounds);
        return bounds;
    }

    /// <summary>
    /// The nearest ancestor with the tag, or null.
    /// </summary>
    public static GameObject FindParentWithTag(this GameObject gameObject, string tag)
    {
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
        {
            if (parent.CompareTag(tag))
                return parent.gameObject;
        }

        return null;
    }

    /// <summary>
    /// World-space box around local bounds of this transform.
    /// </summary>
    public static Bounds TransformBounds(this Transform transform, Bounds localBounds)
    {
        Matrix4x4 matrix = transform.localToWorldMatrix;
        Vector3 min = localBounds.min;
        Vector3 max = localBounds.max;
        Bounds bounds = new Bounds(matrix.MultiplyPoint(min), Vector3.zero);
        for (int i = 1; i < 8; i++)
            bounds.Encapsulate(matrix.MultiplyPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
        return bounds;
    }

    /// <summary>
    /// The names from the root down to this transform, joined by slashes.
    /// </summary>
    public static string GetFullPath(this Transform transform)
    {
        return transform.parent == null ? transform.name : transform.parent.GetFullPath() + "/" + transform.name;
    }

    /// <summary>
    /// Moves a screen-space rect so it lies fully on screen (the left and bottom edges win if it is
    /// larger than the screen).
    /// </summary>
    public static void ClampToScreenBounds(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Vector3 offset = Vector3.zero;
        offset.x = Mathf.Min(0f, Screen.width - corners[2].x);
        offset.y = Mathf.Min(0f, Screen.height - corners[2].y);
        offset.x = Mathf.Max(offset.x, -corners[0].x);
        offset.y = Mathf.Max(offset.y, -corners[0].y);
        rectTransform.position += offset;
    }

    /// <summary>
    /// Whether the layer's current state is the one with this name hash (full path or short name).
    /// </summary>
    public static bool IsInState(this Animator animator, int layerIndex, int stateNameHash)
    {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);
        return stateInfo.fullPathHash == stateNameHash || stateInfo.shortNameHash == stateNameHash;
    }

    public static void attachMaterialManager(this Transform transform, string tag, Material material, MaterialPropertyBlock materialPropertyBlock)
    {
        Utility.attachMaterialManager(transform, tag, material, new MaterialPropertyBlock[] { materialPropertyBlock });
    }

    public static void attachMaterialManagerRecursive(this Transform transform, string tag, Material material, MaterialPropertyBlock materialPropertyBlock, bool dontAttachToSubSMB)
    {
        Utility.attachMaterialManagerRecursive(transform, tag, material, new MaterialPropertyBlock[] { materialPropertyBlock }, dontAttachToSubSMB);
    }

    public static void destroyMaterialManager(this Transform transform, string tag, bool recursive = true)
    {
        Utility.destroyMaterialManager(transform, tag, recursive);
    }

    public static bool isMaterialManagerApplied(this Transform transform, string tag)
    {
        return Utility.isMaterialManagerApplied(transform, tag);
    }

    public static void attachMaterialManagerByObject(this SerializedMonoBehaviour rootObject, string tag, Material material, MaterialPropertyBlock[] materialPropertyBlocks, bool rendererEnabled)
    {
        Utility.attachMaterialManagerByObject(rootObject, tag, material, materialPropertyBlocks, rendererEnabled);
    }

    public static void destroyMaterialManagerByObject(this SerializedMonoBehaviour rootObject, string tag)
    {
        Utility.destroyMaterialManagerByObject(rootObject, tag);
    }
}
