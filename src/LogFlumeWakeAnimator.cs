/*
 * Scrolls the wake texture sideways at a rate set from the boat's speed, running only while its
 * renderer is visible.
 */
using UnityEngine;

public class LogFlumeWakeAnimator : MonoBehaviour
{
    Vector2 uvOffset = Vector2.zero;
    Vector2 uvAnimationRate;

    string textureName = "_MainTex";

    Material materialInstance;

    void Awake()
    {
        // Uses a per-renderer material instance; the component starts disabled until it becomes
        // visible.
        materialInstance = GetComponent<Renderer>().material;
        OnBecameInvisible();
    }


    public void Update()
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);
        materialInstance.SetTextureOffset(textureName, uvOffset);
    }

    public void setSpeed(float speedInMpS)
    {
        // Half the speed, negated: 4 gives -2 UV units per second.
        uvAnimationRate.x = -speedInMpS/(2f);
    }

    void OnBecameVisible()
    {
        this.enabled = true;
    }

// Will be called when it becomes invisible
    void OnBecameInvisible()
    {
        this.enabled = false;
    }
}
