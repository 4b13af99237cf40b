// Stand-in for the engine's small utilities: frustum planes and plane/box tests computed for real from a camera,
// colour to HTML text, and static batching (a drawing optimisation, so it does nothing here).
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }

        // Left, right, bottom, top, near, far; normals point into the frustum.
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Quaternion r = camera.transform.rotation;
            Vector3 p = camera.transform.position;
            float a = camera.aspect;
            if (camera.orthographic)
            {
                float s = camera.orthographicSize;
                planes[0] = new Plane(r * Vector3.right, p + r * new Vector3(-s * a, 0f, 0f));
                planes[1] = new Plane(r * Vector3.left, p + r * new Vector3(s * a, 0f, 0f));
                planes[2] = new Plane(r * Vector3.up, p + r * new Vector3(0f, -s, 0f));
                planes[3] = new Plane(r * Vector3.down, p + r * new Vector3(0f, s, 0f));
            }
            else
            {
                float h = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), w = h * a;
                planes[0] = new Plane(r * new Vector3(1f, 0f, w), p);
                planes[1] = new Plane(r * new Vector3(-1f, 0f, w), p);
                planes[2] = new Plane(r * new Vector3(0f, 1f, h), p);
                planes[3] = new Plane(r * new Vector3(0f, -1f, h), p);
            }
            planes[4] = new Plane(r * Vector3.forward, p + r * new Vector3(0f, 0f, camera.nearClipPlane));
            planes[5] = new Plane(r * Vector3.back, p + r * new Vector3(0f, 0f, camera.farClipPlane));
        }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (plane.GetDistanceToPoint(c) + reach < 0f) return false;
            }
            return true;
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }

    /// <summary>
    /// Both overloads do nothing in this stub, unlike Unity, which combines the meshes under the
    /// root for static batching.
    /// </summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
