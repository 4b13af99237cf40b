using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays light shows on a ride: lights are collected into groups, groups into loops; each frame
/// every enabled loop advances its time and its groups write the active effect's colour and
/// intensity into the data streams that the instanced light drawing reads.
/// </summary>
public class LightSequence : MonoBehaviour
{
    public struct LightInstancingData
    {
        public int groupIndex;
        public float twinkleIntensity;
    }

    public struct LightEffectGroupData
    {
        public Vector4 _Color;
        public float _Intensity;
        public float twinkle;
    }

    /// <summary>
    /// The colours that effects with a custom colour type pick by index; players can change them.
    /// </summary>
    public Color[] customColors = new Color[0];

    public List<LightSequenceLight> lights = new List<LightSequenceLight>();
    public List<LightSequenceGroup> groups = new List<LightSequenceGroup>();
    public List<LightSequenceLoop> loops = new List<LightSequenceLoop>();

    public Mesh lightMesh;
    public Material lightMaterial;

    private bool lightsEnabled = true;
    private LightInstancingData[] instancingData;
    private LightEffectGroupData[] effectGroupData;
    private Matrix4x4[] lightMatrices;

    private void Start()
    {
        instancingData = new LightInstancingData[lights.Count];
        effectGroupData = new LightEffectGroupData[groups.Count];
        lightMatrices = new Matrix4x4[lights.Count];

        Dictionary<Transform, LightSequenceParent> parents = new Dictionary<Transform, LightSequenceParent>();
        for (int i = 0; i < lights.Count; i++)
        {
            Transform parentTransform = lights[i].parent != null ? lights[i].parent : transform;
            LightSequenceParent parent;
            if (!parents.TryGetValue(parentTransform, out parent))
            {
                parent = new LightSequenceParent { index = parents.Count, transform = parentTransform, meshRenderer = parentTransform.GetComponent<MeshRenderer>() };
                parents.Add(parentTransform, parent);
            }
            lights[i].initialize(i, parent);
        }

        foreach (LightSequenceGroup group in groups)
        {
            group.lights.Clear();
            foreach (int lightIndex in group.lightIndizes)
            {
                group.lights.Add(lights[lightIndex]);
            }
        }

        foreach (LightSequenceLoop loop in loops)
        {
            loop.groups.Clear();
            foreach (int groupIndex in loop.groupIndizes)
            {
                loop.groups.Add(groups[groupIndex]);
                groups[groupIndex].initialize(groupIndex, this, loop, instancingData, effectGroupData);
            }
            loop.resetTime();
        }
    }

    private void Update()
    {
        if (!lightsEnabled || instancingData == null)
        {
            return;
        }

        foreach (LightSequenceLoop loop in loops)
        {
            if (loop.enabled)
            {
                loop.tick(Time.deltaTime);
                loop.fillDataStreams(instancingData, effectGroupData);
            }
        }
    }

    public void setEnabled(bool enabled)
    {
        lightsEnabled = enabled;
    }

    public bool getEnabled()
    {
        return lightsEnabled;
    }

    public void setCustomColors(Color[] colors)
    {
        if (colors != null)
        {
            customColors = (Color[])colors.Clone();
        }
    }

    /// <summary>
    /// Draws the lights for camera; forced draws them even while the lights are switched off.
    /// </summary>
    public void draw(Camera camera, bool forced)
    {
        if ((!lightsEnabled && !forced) || lightMatrices == null || lightMesh == null || lightMaterial == null)
        {
            return;
        }

        for (int i = 0; i < lights.Count; i++)
        {
            lightMatrices[i] = lights[i].lightSequenceParent.transform.localToWorldMatrix * lights[i].transform;
        }
        Graphics.DrawMeshInstanced(lightMesh, 0, lightMaterial, lightMatrices, lightMatrices.Length, null, UnityEngine.Rendering.ShadowCastingMode.Off, false, gameObject.layer, camera);
    }
}
