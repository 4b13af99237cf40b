/*
 * Shared static helpers for rendering, picking, randomness and platform services. Material
 * overrides go through a MaterialReplacementManager on each MeshRenderer: the attach methods add
 * that component when needed and push an entry under a tag, and the destroy methods pop that tag
 * again. Each attach is therefore undone by a pop with the same tag. Mouse picking casts one
 * camera ray through up to three stages: a mesh test for people, MouseCollisions, and optional
 * Physics layers. Each stage is limited to the nearest distance found so far.
 * getTemperaturePreferenceFit builds on normalizedSigmoid, which builds on tanh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Abstract only so it cannot be instantiated; every member is static.
/// </summary>
public abstract class Utility
{
    /// <summary>
    /// HSB bounds used by RandomSaturatedColor: hue spans the whole wheel, saturation stays in
    /// [0.8, 1] and brightness in [0.75, 1].
    /// </summary>
    private const float randomSaturatedColorMinSaturation = 0.8f;
    private const float randomSaturatedColorMaxSaturation = 1f;
    private const float randomSaturatedColorMinBrightness = 0.75f;
    private const float randomSaturatedColorMaxBrightness = 1f;

    /// <summary>
    /// Pool read by getRandomListTraversalPrime; it holds 50 entries, all above 100000.
    /// </summary>
    private static readonly int[] listTraversalPrimes = new int[] { 100003, 100019, 100043, 100049, 100057, 100069, 100103, 100109, 100129, 100151, 100153, 100169, 100183, 100189, 100193, 100207, 100213, 100237, 100267, 100271, 100279, 100291, 100297, 100313, 100333, 100343, 100357, 100361, 100363, 100379, 100391, 100393, 100403, 100411, 100417, 100447, 100459, 100469, 100483, 100493, 100501, 100511, 100517, 100519, 100523, 100537, 100547, 100549, 100559, 100591};

    /// <summary>
    /// Overwrites every material slot of each child renderer with one material. sharedMaterials
    /// returns a copy, so the array is edited and then assigned back. Renderers on layer 1 and
    /// particle or trail renderers are left as they are, and nothing here keeps the old materials
    /// for a later restore.
    /// </summary>
    public static void turnIntoMaterial(Transform transform, Material material)
    {
        foreach (var renderer in transform.GetComponentsInChildren<Renderer>())
        {
            if (renderer.gameObject.layer == 1)
                continue;

            if (renderer is ParticleSystemRenderer || renderer is TrailRenderer)
                continue;

            var materials = renderer.sharedMaterials;
            for (var i = 0; i < materials.Length; i++)
            {
                materials[i] = material;
            }
            renderer.sharedMaterials = materials;
        }
    }

    public static MaterialReplacementManager.ReplacementEntry attachMaterialManager(Transform transform, string tag,
        Material material, MaterialPropertyBlock[] materialPropertyBlocks, bool rendererEnabled = true)
    {
        // Only the MeshRenderer on this transform is used, not those on its children; if there is
        // none, the overload below returns null.
        return attachMaterialManager(transform.GetComponent<MeshRenderer>(), tag, material, materialPropertyBlocks, rendererEnabled);
    }

    public static void attachMaterialManagerRecursive(Transform transform, string tag, Material material, MaterialPropertyBlock[] materialPropertyBlocks, bool dontAttachToSubSMB = false)
    {
        MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>();
        // Here a renderer is set to null when its nearest SerializedMonoBehaviour sits on another
        // transform, and the single-renderer overload skips null. Renderers with no
        // SerializedMonoBehaviour above them are still included.
        if (dontAttachToSubSMB)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                SerializedMonoBehaviour smb = renderers[i].GetComponentInParent<SerializedMonoBehaviour>();
                if (smb != null && smb.transform != transform)
                {
                    renderers[i] = null;
                }
            }
        }
        foreach (var renderer in renderers)
        {
            attachMaterialManager(renderer, tag, material, materialPropertyBlocks);
        }
    }

    public static MaterialReplacementManager.ReplacementEntry attachMaterialManager(MeshRenderer meshRenderer, string tag,
        Material material, MaterialPropertyBlock[] materialPropertyBlocks, bool rendererEnabled = true)
    {
        // Null renderers and renderers on layer 1 give a null result, so callers must accept null
        // entries.
        if (meshRenderer == null || meshRenderer.gameObject.layer == 1)
            return null;

        var materialReplacementManager = meshRenderer.GetComponent<MaterialReplacementManager>();

        if (materialReplacementManager == null)
        {
            materialReplacementManager = meshRenderer.gameObject.AddComponent<MaterialReplacementManager>();
        }

        // An existing manager is reused, so each call pushes another entry onto the same
        // component.
        return materialReplacementManager.pushReplacementMaterial(material, materialPropertyBlocks, tag, rendererEnabled);
    }

    /// <summary>
    /// Pops the tagged entry from the managers on this transform, or on it and all its descendants
    /// when recursive is set; the components themselves stay attached.
    /// </summary>
    public static void destroyMaterialManager(Transform transform, string tag, bool recursive)
    {
        MaterialReplacementManager[] materialReplacementManagers;
        if (recursive)
            materialReplacementManagers = transform.GetComponentsInChildren<MaterialReplacementManager>();
        else
            materialReplacementManagers = transform.GetComponents<MaterialReplacementManager>();

        foreach (var materialReplacementManager in materialReplacementManagers)
        {
            materialReplacementManager.popReplacementMaterial(tag);
        }
    }

    /// <summary>
    /// Only renderers whose nearest SerializedMonoBehaviour is rootObject are touched, so nested
    /// objects with their own SerializedMonoBehaviour keep their materials.
    /// </summary>
    public static void attachMaterialManagerByObjectForSelection(SerializedMonoBehaviour rootObject, string tag,
        Material material, bool rendererEnabled = true)
    {
        var meshRenderers = rootObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            var smb = meshRenderer.GetComponentInParent<SerializedMonoBehaviour>();
            if (smb != rootObject)
                continue;

            if (meshRenderer.sharedMaterial == null)
                continue; //Meshes without materials are usually able to transportation (food, objects and such) and should not be included.

            // One property block per material slot. When the slot's material has a _MainTex, that
            // texture is passed to the replacement material as _PreviewTex.
            var materialPropertyBlocks = new MaterialPropertyBlock[meshRenderer.sharedMaterials.Length];
            for (int i = 0; i < meshRenderer.sharedMaterials.Length; i++)
            {
                materialPropertyBlocks[i] = new MaterialPropertyBlock();

                Texture mainTexture = null;
                if (meshRenderer.sharedMaterials[i] != null && meshRenderer.sharedMaterials[i].HasProperty("_MainTex"))
                    mainTexture = meshRenderer.sharedMaterials[i].GetTexture("_MainTex");

                if (mainTexture != null)
                    materialPropertyBlocks[i].SetTexture("_PreviewTex", mainTexture);
            }

            attachMaterialManager(meshRenderer, tag, material, materialPropertyBlocks, rendererEnabled);
        }
    }

    public static void attachMaterialManagerByObject(SerializedMonoBehaviour rootObject, string tag,
        Material material, MaterialPropertyBlock[] materialPropertyBlocks, bool rendererEnabled = true)
    {
        var meshRenderers = rootObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            var smb = meshRenderer.GetComponentInParent<SerializedMonoBehaviour>();
            if (smb != rootObject)
                continue;

            attachMaterialManager(meshRenderer, tag, material, materialPropertyBlocks, rendererEnabled);
        }
    }

    /// <summary>
    /// Finds targets through MeshFilters using the same ownership test as the attach methods. It
    /// pops the tag non-recursively on each filter's transform, which is the object that got the
    /// manager when the filter and its renderer share a GameObject.
    /// </summary>
    public static void destroyMaterialManagerByObject(SerializedMonoBehaviour rootObject, string tag)
    {
        var meshFilters = rootObject.GetComponentsInChildren<MeshFilter>();
        foreach (var meshFilter in meshFilters)
        {
            var smb = meshFilter.GetComponentInParent<SerializedMonoBehaviour>();
            if (smb != rootObject)
                continue;

            destroyMaterialManager(meshFilter.transform, tag, false);
        }
    }

    /// <summary>
    /// Only the first manager found on this transform or its descendants is checked; the result is
    /// true only when that manager's active entry has the given tag.
    /// </summary>
    public static bool isMaterialManagerApplied(Transform transform, string tag)
    {
        var materialReplacementManager = transform.GetComponentInChildren<MaterialReplacementManager>();
        if (materialReplacementManager == null)
            return false;

        var activeReplacementEntry = materialReplacementManager.getActiveReplacementEntry();
        return activeReplacementEntry != null && activeReplacementEntry.replacementTag.Equals(tag);
    }

    public static MaterialReplacementManager getMaterialManager(Transform transform)
    {
        return transform.GetComponentInChildren<MaterialReplacementManager>();
    }

    /// <summary>
    /// mesh.uv returns a copy, so the shifted array must be assigned back. For example, offset
    /// (0.5, 0) moves uv (0.2, 0.3) to (0.7, 0.3).
    /// </summary>
    public static void offsetMeshUVs(Mesh mesh, Vector2 uvOffset)
    {
        var uv = mesh.uv;
        for (var i = 0; i < uv.Length; i++)
        {
            uv[i] += uvOffset;
        }
        mesh.uv = uv;
    }

    /// <summary>
    /// Result of a pick. hitLayerMask is a single-bit mask of the hit layer (layer 9 gives 512), or
    /// 0 when nothing is selected. When hitObject is null, hitPosition, hitDistance and hitNormal
    /// may still describe the nearest blocking hit.
    /// </summary>
    public struct ObjectBelowMouseInfo
    {
        public bool hitSomething;
        public IMouseSelectable hitObject;
        public Vector3 hitPosition;
        public Vector3 hitNormal;
        public float hitDistance;
        public int hitLayerMask;
    }

    public static ObjectBelowMouseInfo getObjectBelowMouse()
    {
        // Picks any IMouseSelectable with no extra layer mask beyond the one added for underground
        // mode.
        return getObjectBelowMouse<IMouseSelectable>(default);
    }

    /// <summary>
    /// Every stage considers a hit only at or before the current hitDistance, and an accepted hit
    /// becomes the new limit. A selectable T becomes hitObject. A hit with nothing selectable, or
    /// with a non-T selectable, clears hitObject, so a nearer object hides a farther T. Hits whose
    /// selectable refuses canBeSelected neither block nor select. The result is therefore the
    /// nearest qualifying hit, whatever order each cast returns its hits in.
    /// </summary>
    public static ObjectBelowMouseInfo getObjectBelowMouse<T>(int additionalLayerMasksFlag = 0) where T : IMouseSelectable
    {
        var objectBelowMouseInfo = new ObjectBelowMouseInfo();
        objectBelowMouseInfo.hitDistance = float.MaxValue;
        objectBelowMouseInfo.hitObject = null;

        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
       
        //Special case for Guest/Staff because they are selected using the mesh and not a collider, because colliders would cost too much performance otherwise...
        if (typeof(T).IsAssignableFrom(typeof(Person)))
        {
            // The person test runs first, so its distance caps the ray length of both later casts.
            var raycastHit = Collisions.Instance.checkSelectables(ray, out objectBelowMouseInfo.hitDistance);
            if(raycastHit != null)
            {
                var personHit = raycastHit.GetComponentInParent<T>();
                if (personHit != null && personHit.canBeSelected())
                {
                    objectBelowMouseInfo.hitObject = personHit;
                    objectBelowMouseInfo.hitPosition = ray.GetPoint(objectBelowMouseInfo.hitDistance);
                    objectBelowMouseInfo.hitLayerMask = 1 << personHit.gameObject.layer;
                }
                else
                {
                    objectBelowMouseInfo.hitDistance = float.MaxValue; //Invalidate the person distance so that stuff in front of the guests can be selected
                }
            }
        }

        foreach (var mouseRaycastHit in MouseCollisions.Instance.raycastAll(ray, objectBelowMouseInfo.hitDistance))
        {
            // raycastAll is already capped at the starting hitDistance; this check also drops hits
            // beyond a nearer hit accepted earlier in the same loop.
            if(mouseRaycastHit.hitDistance <= objectBelowMouseInfo.hitDistance)
            {
                var mouseSelectable = mouseRaycastHit.hitObject.GetComponentInParent<IMouseSelectable>();
                if (mouseSelectable == null || mouseSelectable.canBeSelected())
                {
                    var gotTheObject = false;
                    //Always prioritize the object we are selecting
                    if(mouseSelectable is T)
                    {
                        objectBelowMouseInfo.hitObject = mouseSelectable;
                        objectBelowMouseInfo.hitLayerMask = 1 << mouseRaycastHit.hitObject.layer;
                        gotTheObject = true;
                    }

                    //Continue if it is something else, or if it is the object we want (which always has priority)
                    if(!(mouseSelectable is T) || gotTheObject)
                    {
                        objectBelowMouseInfo.hitPosition = mouseRaycastHit.hitPosition;
                        objectBelowMouseInfo.hitDistance = mouseRaycastHit.hitDistance;
                        objectBelowMouseInfo.hitNormal = mouseRaycastHit.hitNormal;
                    }

                    //If we found something but it isn't what we wanted, invalidate it. We still need it above to see if it was in front of our unwanted object
                    if (!(mouseSelectable is T))
                    {
                        objectBelowMouseInfo.hitObject = null;
                        objectBelowMouseInfo.hitLayerMask = 0;
                    }
                }
            }
        }

        //Apply additional layer masks
        var additionalLayerMasks = additionalLayerMasksFlag;
        // 4096 is 1 << 12, so bit 12 is added to the mask whenever underground mode is off.
        if(!GameController.Instance.park.isInUndergroundMode())
            additionalLayerMasks |= 4096; //Do not raycast underground if not in that mode

        if(additionalLayerMasks != 0)
        {
            // Physics.RaycastAll does not sort its hits, which the <= check below tolerates just
            // as in the loop above.
            var hits = Physics.RaycastAll(ray, objectBelowMouseInfo.hitDistance, additionalLayerMasks);
            foreach(var raycastHit in hits)
            {
                if (raycastHit.distance <= objectBelowMouseInfo.hitDistance)
                {
                    var mouseSelectable = raycastHit.collider.GetComponentInParent<T>();
                    var gotTheObject = false;
                    if (mouseSelectable != null && mouseSelectable.canBeSelected())
                    {
                        objectBelowMouseInfo.hitObject = mouseSelectable;
                        objectBelowMouseInfo.hitLayerMask = 1 << raycastHit.collider.gameObject.layer;
                        gotTheObject = true;
                    }

                    if(mouseSelectable == null || gotTheObject)
                    {
                        objectBelowMouseInfo.hitPosition = raycastHit.point;
                        objectBelowMouseInfo.hitDistance = raycastHit.distance;
                        objectBelowMouseInfo.hitNormal = raycastHit.normal;
                    }

                    if(mouseSelectable == null)
                    {
                        objectBelowMouseInfo.hitObject = null;
                        objectBelowMouseInfo.hitLayerMask = 0;
                    }
                }
            }
        }
        // hitSomething only reports whether a T was found, not whether the ray hit any collider.
        objectBelowMouseInfo.hitSomething = objectBelowMouseInfo.hitObject != null;

        return objectBelowMouseInfo;
    }

    public static void recursiveFindTransformsStartingWith(string name, Transform parentTransform, List<Transform> transforms)
    {
        // Searches the whole hierarchy, including inactive objects and parentTransform itself. The
        // prefix comparison ignores case and uses the invariant culture, and matches are appended
        // without clearing the caller's list.
        foreach (Transform transform in parentTransform.GetComponentsInChildren<Transform>(true))
        {
            if (transform.name.StartsWith(name, true, CultureInfo.InvariantCulture))
            {
                transforms.Add(transform);
            }
        }
    }

    public static Color RandomSaturatedColor(RandomState randomState)
    {
        // Each overload takes hue from its source's unit value and bounds saturation and
        // brightness with the constants above; the overloads differ only in where the random
        // numbers come from.
        return ToColor((float)randomState.value, randomState.Range(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation), randomState.Range(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    public static Color RandomSaturatedColor(System.Random randomGenerator)
    {
        return ToColor((float)randomGenerator.NextDouble(), randomGenerator.NextFloat(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation), randomGenerator.NextFloat(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    public static Color RandomSaturatedColor()
    {
        return ToColor(UnityEngine.Random.value, UnityEngine.Random.Range(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation), UnityEngine.Random.Range(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    public static Color RandomSaturatedColorSynchronized()
    {
        return ToColor(UnityEngine.Random.value, RandomGenerator.Instance().Range(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation), RandomGenerator.Instance().Range(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    /// <summary>
    /// Converts HSB with inputs in [0, 1] to RGB. d is the largest channel (the brightness), e is
    /// the chroma b * s, and f is the smallest channel b - e. Hue becomes degrees, and one of six
    /// 60-degree sectors ramps the middle channel linearly between f and d. Example h 0.5, s 1, b
    /// 1: e is 1, f is 0, and h 180 falls in the 180-240 sector, giving r 0, g 1, b 1 (cyan).
    /// </summary>
    public static Color ToColor(float h, float s, float b)
    {
        var r = b;
        var g = b;

        // With zero saturation all three channels equal b, a grey. Otherwise b is reused below as
        // the blue output once its value is saved in d.
        if(s != 0)
        {
            float d = b;
            float e = b * s;
            float f = b - e;

            h *= 360f;
            if (h < 60f)
            {
                r = d;
                g = h * e / 60f + f;
                b = f;
            }
            else if (h < 120f)
            {
                r = -(h - 120f) * e / 60f + f;
                g = d;
                b = f;
            }
            else if (h < 180f)
            {
                r = f;
                g = d;
                b = (h - 120f) * e / 60f + f;
            }
            else if (h < 240f)
            {
                r = f;
                g = -(h - 240f) * e / 60f + f;
                b = d;
            }
            else if (h < 300f)
            {
                r = (h - 240f) * e / 60f + f;
                g = f;
                b = d;
            }
            else if (h <= 360f)
            {
                r = d;
                g = f;
                b = -(h - 360f) * e / 60f + f;
            }
            else
            {
                // A hue above 1, that is above 360 degrees, gives black.
                r = 0f;
                g = 0f;
                b = 0f;
            }
        }
        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b));
    }
    /// <summary>
    /// Merges source into target. Trailing separators are trimmed first, so "a/" and "a" count as
    /// the same path and the call returns without doing anything. Files are grouped by directory,
    /// and each directory is recreated by replacing sourcePath with targetPath in its path. A file
    /// already in the target is deleted before the move, so source files win. Only directories that
    /// contain files are recreated, and the whole source tree is deleted at the end.
    /// </summary>
    public static void MoveDirectory(string source, string target)
    {
        var sourcePath = source.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        var targetPath = target.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        if (sourcePath.Equals(targetPath))
            return;

        var files = from path in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories)
                    group System.IO.Path.GetFileName(path) by System.IO.Path.GetDirectoryName(path) into folder
                    select new { Source = folder.Key, Files = folder };
        foreach (var folder in files)
        {
            var targetFolder = folder.Source.Replace(sourcePath, targetPath);
            Directory.CreateDirectory(targetFolder);
            foreach (var file in folder.Files)
            {
                var sourceFile = System.IO.Path.Combine(folder.Source, file);
                var targetFile = System.IO.Path.Combine(targetFolder, file);
                if (File.Exists(targetFile))
                    File.Delete(targetFile);
                File.Move(sourceFile, targetFile);
            }
        }

        Directory.Delete(source, true);
    }

    public static float expovariate(float max)
    {
        // Dividing by 1/max multiplies by max, and Mathf.Epsilon is lost next to 1 in float, so
        // this is -ln(1 - u) * max. For example, u = 0.5 gives about 0.693 * max, and u = 0 gives
        // 0.
        return -Mathf.Log(1 + Mathf.Epsilon - RandomGenerator.Instance().value) / (1f / max);
    }

    /// <summary>
    /// Calculates the chance of an event occuring within timePassed (in seconds) when timeUntilHappens is the time in seconds
    /// (on average) until that events occurs. This returns the chance that the event happended within timePassed.
    /// </summary>
    public static float randomChanceForEventWithinTimespan(float timeUntilHappens, float timePassed)
    {
        // Example: an event expected every 10 s gives 1 - e^-1 ≈ 0.632 after 10 s, and about 0.393
        // after 5 s.
        return 1.0f - Mathf.Exp((-1.0f / timeUntilHappens) * timePassed);
    }

    /// <summary>
    /// Weights a random value between 0 and 1 (inclusive). Given an exp &gt; 0, the result tends towards 0, given
    /// an exp &lt; 0, the result tends towards 1. For example: Values between [0, 1], exp = 2: 0.343 --&gt; 0.067
    /// exp = 1: 0.05 --&gt; 0.002 exp = 0: 0.05 --&gt; 0.05 exp = -1: 0.05 --&gt; 0.95 exp = -2: 0.343 --&gt; 0.933
    /// </summary>
    public static float weightRandomValue(float value, float exp)
    {
        // The sign of exp picks the direction, and its size plus one is the power. Value 0.5 with
        // exp 1 gives 0.5^2 = 0.25, with exp -1 gives 1 - 0.25 = 0.75, and exp 0 returns the value
        // unchanged.
        var expNeg = exp < 0;

        exp = Mathf.Abs(exp) + 1;
        var ret = Mathf.Pow(value, exp);

        if (!expNeg)
            return ret;

        return 1f - ret;
    }

    /// <summary>
    /// x is the span and y works out to the midpoint min + x/2, so the tanh argument is 4 * (value
    /// - midpoint) / x. The midpoint maps to 0.5, min to about 0.018 and max to about 0.982. For
    /// min 0 and max 25, a value of 5 gives tanh(-1.2) ≈ -0.834 and a result of about 0.083.
    /// </summary>
    public static float normalizedSigmoid(float min, float max, float value)
    {
        var x = max - min;
        float shift = -x / 2;
        var y = min - shift;
        return (Utility.tanh( (value * 4)/x - (4 * y)/x ) + 1) / 2;
    }

    public static float tanh(float v)
    {
        // Uses tanh(v) = 1 - 2 / (e^(2v) + 1) with e rounded to 2.71828; v = 0 gives 0, and large
        // |v| approaches ±1.
        return 1 - (2f / (Mathf.Pow(2.71828f, 2 * v) + 1));
    }

    /// <summary>
    /// Treats percent as a linear ratio where 1 is full level: 1 gives 0 dB, 0.5 about -6 dB and
    /// 0.1 gives -20 dB. Zero or negative input returns -80 instead of taking the log of a
    /// non-positive number.
    /// </summary>
    public static float percentToDb(float percent)
    {
        if(percent <= 0)
        {
            return -80;
        }
        return 20f * Mathf.Log10(percent);
    }

    /// <summary>
    /// Builds a width by height quad centred on the origin in the XY plane, with UVs from 0 to 1.
    /// In doubleSided mode both triangles are repeated with reversed winding so the back face is
    /// drawn too; all four normals point along -Z in either mode.
    /// </summary>
    public static Mesh BuildQuad(float width, float height, bool doubleSided = false)
    {
        var result = new Mesh();
        result.name = "Quad";

        var vertices = new Vector3[4];

        float halfHeight = height * 0.5f;
        float halfWidth = width * 0.5f;

        // Vertices are specified in counter clock-wise order to define the front face.
        vertices[0] = new Vector3(-halfWidth, -halfHeight, 0.0f);
        vertices[1] = new Vector3(-halfWidth, halfHeight, 0.0f);
        vertices[2] = new Vector3(halfWidth, -halfHeight, 0.0f);
        vertices[3] = new Vector3(halfWidth, halfHeight, 0.0f);

        var uv = new Vector2[vertices.Length];
        uv[0] = new Vector2(0.0f, 0.0f);
        uv[1] = new Vector2(0.0f, 1.0f);
        uv[2] = new Vector2(1.0f, 0.0f);
        uv[3] = new Vector2(1.0f, 1.0f);

        int[] triangles;

        if(!doubleSided)
        {
            triangles = new[] { 0, 1, 2, 3, 2, 1 };
        }
        else
        {
            triangles = new[] { 0, 1, 2, 3, 2, 1, 0, 2, 1, 3, 1, 2 };
        }

        var normals = new Vector3[vertices.Length];
        for (int i = 0; i < normals.Length; i++)
        {
            normals[i] = Vector3.back;
        }

        result.vertices = vertices;
        result.uv = uv;
        result.triangles = triangles;
        result.normals = normals;
        return result;
    }

    const float waterWaveHeight = 0.06f;
    public static float getWaveOffset(Vector3 position)
    {
        // Each sine lies in [-1, 1], so their average does too. Scaling by 0.06 / 2 and shifting
        // by -0.05 keeps the offset between -0.08 and -0.02, and the different frequencies per
        // sine and per axis keep nearby positions out of step.
        var time = ThreadTime.wrappedTime;

        var res = (Mathf.Sin(time + position.x * 1.69f)
                 + Mathf.Sin(time * 0.7f - position.x * 0.18f - position.z * 0.34f)
                 + Mathf.Sin(time * 1.6f + position.z * 1.51f)
                 )/3f * waterWaveHeight / 2f + -0.05f;

        return res; //Ponds
    }

    /// <summary>
    /// Returns 1 when there is no weather controller, or when the preference is neither HOT nor
    /// COLD. HOT follows normalizedSigmoid over 0 to 25, which is 0.5 at 12.5, and COLD is its
    /// complement. At temperature 5, HOT is about 0.083 and COLD about 0.917; with rain, COLD
    /// becomes 1.375, which the clamp cuts to 1.
    /// </summary>
    public static float getTemperaturePreferenceFit(TemperaturePreference temperaturePreference)
    {
        if(GameController.Instance.park.weatherController == null)
        {
            return 1;
        }

        if (temperaturePreference == TemperaturePreference.HOT)
        {
            float fit = normalizedSigmoid(0, 25, GameController.Instance.park.weatherController.Temperature);
            if (GameController.Instance.park.weatherController.IsRaining)
            {
                //People don't like hot and rainy weather
                fit *= 0.5f;
            }
            return Mathf.Clamp01(fit);
        }
        else if (temperaturePreference == TemperaturePreference.COLD)
        {
            float fit = 1 - normalizedSigmoid(0, 25, GameController.Instance.park.weatherController.Temperature);
            if (GameController.Instance.park.weatherController.IsRaining)
            {
                //But people do like cold and rainy weather
                fit *= 1.5f;
            }
            return Mathf.Clamp01(fit);
        }

        return 1;
    }

    /// <summary>
    /// Finds every transform whose name starts with "Seat", ignoring case and including the root
    /// and inactive children, and draws a sitting-guest mesh at each one.
    /// </summary>
    public static void drawSeatsGizmo(Transform transform)
    {
        var seats = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith("Seat", transform, seats);

        Gizmos.color = new Color(1f, 1f, 0f, 0.4f);
        foreach (Transform seat in seats)
        {
            Utility.drawSittingPersonGizmo(seat);
        }
    }

    /// <summary>
    /// Draws the mesh twice, once with each of the first two passes of the ghost material, at the
    /// transform's position and rotation; its scale is not applied.
    /// </summary>
    public static void drawSittingPersonGizmo(Transform transform)
    {
        Mesh mesh = ScriptableSingleton<AssetManager>.Instance.guestSittingMesh;
        ScriptableSingleton<AssetManager>.Instance.sceneViewGhostMaterial.SetPass(0);
        Graphics.DrawMeshNow(mesh, transform.position, transform.rotation);
        ScriptableSingleton<AssetManager>.Instance.sceneViewGhostMaterial.SetPass(1);
        Graphics.DrawMeshNow(mesh, transform.position, transform.rotation);
    }

    /// <summary>
    /// Tries the Steam overlay first, then the GOG Galaxy overlay when the user is signed in and
    /// the overlay can be used, and otherwise falls back to Application.OpenURL.
    /// </summary>
    public static void openURL(string url)
    {
        if (SteamManager.Initialized)
        {
            Steamworks.SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        else if (GogGalaxyManager.Initialized && GogGalaxyManager.Instance.IsSignedIn(false) && GogGalaxyManager.Instance.CanUseOverlay())
        {
            GogGalaxyManager.Instance.openURL(url);
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    ///<summary>
    /// Uses the appropriate external client to open the file browser. 
    /// This will not work on Linux.
    ///</summary>
    public static void openFileBrowser(string filePath)
    {
        // The path is turned into a file URL and logged before it is handed to
        // Application.OpenURL.
        filePath = "file://" + filePath;
        Debug.Log(filePath);
        Application.OpenURL(filePath);
    }

    public static int getRandomListTraversalPrime()
    {
        // The index comes from the shared RandomGenerator with Range(0, length), not from
        // UnityEngine.Random.
        return listTraversalPrimes[RandomGenerator.Instance().Range(0, listTraversalPrimes.Length)];
    }
}

/// <summary>
/// Reverses the default comparer by swapping its arguments, so sorting with it gives descending
/// order: 1, 3, 2 becomes 3, 2, 1.
/// </summary>
internal class DescComparer<T> : IComparer<T>
{
    public int Compare(T x, T y)
    {
        return Comparer<T>.Default.Compare(y, x);
    }
}
