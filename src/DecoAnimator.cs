using UnityEngine;

/// <summary>
/// Base for cheap decoration animations that run only while visible and only after the fixed-start
/// event.
/// </summary>
public abstract class DecoAnimator : MonoBehaviour, IFixedStartEvent, IEventedObject {
    protected bool hasBeenInitialized { get; private set; }

    void Awake() {
        ObjectEventManager.Instance.addObject(this);

        // All animated objects and their direct children are moved to layer 29.
        gameObject.layer = 29;
        foreach (Transform child in transform)
        {
           child.gameObject.layer = 29;
        }
        // Starts disabled; becoming visible re-enables Update.
        OnBecameInvisible(); // HACK: Pause when system is initialized during animation to save cycles
    }

    void OnDestroy() {
        if (ObjectEventManager.Exists) {
            ObjectEventManager.Instance.removeObject(this);
        }
    }

    /// <summary>
    /// Method is called FixedUpdate once after animator has finished initializing
    /// </summary>
    public void eventFixedStart()
    {
        onInitialize();
        applyAnimation();
    }

    /// <summary>
    /// Update does nothing until eventFixedStart has run onInitialize.
    /// </summary>
    void Update() {
        if (!this.hasBeenInitialized) {
            return;
        }

        applyAnimation();
    }

    protected abstract void applyAnimation();

    /// <summary>
    /// Called once with the first applying of the animation
    /// </summary>
    protected virtual void onInitialize() {
        this.hasBeenInitialized = true;
    }

    void OnBecameVisible() {
        this.enabled = true;
    }

    void OnBecameInvisible() {
        this.enabled = false;
    }
}
