/*
 * Makes a mesh blink by switching its _Color between an on color held for a long random time and
 * an off color held briefly. It only ticks while its renderer is visible to a camera. Colors go
 * through a per-renderer MaterialPropertyBlock, so the shared material keeps its own values.
 */
using System;
using UnityEngine;

public class RandomMaterialBlink : MonoBehaviour
{
    private void Awake()
    {
        this.meshRenderer = base.GetComponent<MeshRenderer>();
        this.propertyIDColor = Shader.PropertyToID("_Color");
        this.timer = UnityEngine.Random.Range(this.blinkOnDurationMin, this.blinkOnDurationMax);
        this.materialProperties = new MaterialPropertyBlock();
    }

    private void Start()
    {
        // Disables the component at once, so Update stays off until Unity calls OnBecameVisible.
        this.OnBecameInvisible();
    }

    private void Update()
    {
        this.timer -= Time.deltaTime;
        if (this.timer < 0f)
        {
            this.blinking = !this.blinking;
            // Reading the current block first keeps any other properties already set on this
            // renderer.
            this.meshRenderer.GetPropertyBlock(this.materialProperties);
            // blinking true means the off color is showing, for 0.2 to 0.4 seconds with the
            // default fields.
            if (this.blinking)
            {
                this.timer = UnityEngine.Random.Range(this.blinkOffDurationMin, this.blinkOffDurationMax);
                this.materialProperties.SetColor(this.propertyIDColor, this.offColor);
            }
            else
            {
                this.timer = UnityEngine.Random.Range(this.blinkOnDurationMin, this.blinkOnDurationMax);
                this.materialProperties.SetColor(this.propertyIDColor, this.onColor);
            }
            this.meshRenderer.SetPropertyBlock(this.materialProperties);
        }
    }

    private void OnBecameVisible()
    {
        base.enabled = true;
    }

    private void OnBecameInvisible()
    {
        base.enabled = false;
    }

    public float blinkOnDurationMin = 10f;
    public float blinkOnDurationMax = 20f;
    public float blinkOffDurationMin = 0.2f;
    public float blinkOffDurationMax = 0.4f;
    public Color onColor = Color.white;
    public Color offColor = Color.black;
    private bool blinking;
    private float timer;
    private MeshRenderer meshRenderer;
    private int propertyIDColor;
    private MaterialPropertyBlock materialProperties;
}
