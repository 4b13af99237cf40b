/*
 * Describes one fireworks type as a FireworksLaunch paired with an optional FireworksExplosion,
 * along with the limits the UI may apply. Its nested Settings holds the per-entry user choices,
 * and each setter raises a change event only when the value differs. execute creates a launch
 * handle and hands it to executeByLaunchHandle. That method builds a container object, runs the
 * launch unless the launch is stationary, then either runs the explosion at the launch's end
 * position or waits additionalLaunchLifetime, and finally stops the visual effects and destroys
 * the container. Shader property ids are cached lazily in static fields.
 */
using UnityEngine;
using UnityEngine.VFX;

public class Fireworks : ReferenceableMonoBehaviour, IExtractString {
  public class Settings : EffectEntry.AbstractSettings {
  
    public delegate void OnFireworksChangedHandler();

    public delegate void OnLaunchVisualizerChangedHandler();

    public delegate void OnLaunchHeightChangedHandler();

    public delegate void OnLaunchOffsetChangedHandler();

    public delegate void OnColorChangedHandler(int channel);

    public delegate void OnSizeScaleChangedHandler();

    public event OnFireworksChangedHandler onFireworksChanged;
    public event OnLaunchVisualizerChangedHandler onLaunchVisualizerChanged;
    public event OnLaunchHeightChangedHandler onLaunchHeightChanged;
    public event OnLaunchOffsetChangedHandler onLaunchOffsetChanged;
    public event OnColorChangedHandler onColorChanged;
    public event OnSizeScaleChangedHandler onSizeScaleChanged;

    [Serialized] public Fireworks fireworks { get; private set; }

    [Serialized] public FireworksLaunchVisualizer launchVisualizer { get; private set; }

    [Serialized] public float launchHeight { get; private set; }

    [Serialized] public Vector2 launchOffset { get; private set; } = Vector2.zero;

    [Serialized] public Color color1 { get; private set; } = Color.white;
    [Serialized] public Color color2 { get; private set; } = Color.white;

    [Serialized] public float sizeScale { get; private set; } = 1f;
    public bool ignoreSmoke;
    public float duration;

    /// <summary>
    /// Builds a new instance with the listed values; subscribers to this instance's events are not
    /// carried over.
    /// </summary>
    public override EffectEntry.AbstractSettings copy() {
      return new Settings() {
        fireworks = fireworks,
        launchVisualizer = launchVisualizer,
        launchHeight = launchHeight,
        launchOffset = launchOffset,
        color1 = color1,
        color2 = color2,
        sizeScale = sizeScale,
        ignoreSmoke = ignoreSmoke,
      };
    }

    public void setFireworks(Fireworks fireworks) {
      if (this.fireworks != fireworks) {
        this.fireworks = fireworks;
        onFireworksChanged?.Invoke();
      }
    }

    public void setLaunchVisualizer(FireworksLaunchVisualizer launchVisualizer) {
      if (this.launchVisualizer != launchVisualizer) {
        this.launchVisualizer = launchVisualizer;
        onLaunchVisualizerChanged?.Invoke();
      }
    }

    public void setLaunchHeight(float launchHeight) {
      if (this.launchHeight != launchHeight) {
        this.launchHeight = launchHeight;
        onLaunchHeightChanged?.Invoke();
      }
    }

    public void setLaunchOffset(Vector2 launchOffset) {
      if (this.launchOffset != launchOffset) {
        this.launchOffset = launchOffset;
        onLaunchOffsetChanged?.Invoke();
      }
    }

    /// <summary>
    /// Only channels 1 and 2 exist; any other number throws, and an unchanged color raises no
    /// event.
    /// </summary>
    public void setColor(int channel, Color color) {
      switch (channel) {
        case 1: {
          if (color1 != color) {
            color1 = color;
            onColorChanged?.Invoke(1);
          }

          break;
        }
        case 2: {
          if (color2 != color) {
            color2 = color;
            onColorChanged?.Invoke(2);
          }

          break;
        }
        default: throw new System.Exception("Invalid color channel: " + channel);
      }
    }

    public Color getColor(int channel) {
      switch (channel) {
        case 1: return color1;
        case 2: return color2;
        default: throw new System.Exception("Invalid color channel: " + channel);
      }
    }

    public void setSizeScale(float sizeScale) {
      if (this.sizeScale != sizeScale) {
        this.sizeScale = sizeScale;
        onSizeScaleChanged?.Invoke();
      }
    }
  }

  [SerializeField]
  private string displayName;
  [SerializeField]
  private FireworksLaunch fireworksLaunch;
  [SerializeField]
  private FireworksExplosion fireworksExplosion;
  [SerializeField]
  [Tooltip("Minimum additional lifetime if no explosion is used")]
  [Range(0, 10)]
  private float additionalLaunchLifetime;

  [Tooltip("Can effect duration be changed in the game UI?")]
  public bool canChangeDuration = false;
  [OnlyVisibleIf("canChangeDuration", true)]
  [Tooltip("Minimum duration")]
  public float durationMin = 0.5f;
  [OnlyVisibleIf("canChangeDuration", true)]
  [Tooltip("Maximum duration")]
  public float durationMax = 60f;

  public float sizeMin = 0.5f;
  public float sizeMax = 1.5f;

  private static bool propertiesInited = false;
  private static int __propertyVelocityId;
  private static int __propertyColor1Id;
  private static int __propertyColor2Id;
  private static int __propertySizeId;
  private static int __propertyLifetimeId;

  /// <summary>
  /// The first read of any of the five property getters fills all five ids at once.
  /// </summary>
  private static void initPropertyIds() {
    __propertyVelocityId = Shader.PropertyToID("Velocity");
    __propertyColor1Id = Shader.PropertyToID("Color1");
    __propertyColor2Id = Shader.PropertyToID("Color2");
    __propertySizeId = Shader.PropertyToID("Size");
    __propertyLifetimeId = Shader.PropertyToID("Lifetime");
    propertiesInited = true;
  }

  public static int propertyVelocityId {
    get {
      if (!propertiesInited) initPropertyIds();
      return __propertyVelocityId;
    }
  }

  public static int propertyColor1Id {
    get {
      if (!propertiesInited) initPropertyIds();
      return __propertyColor1Id;
    }
  }

  public static int propertyColor2Id {
    get {
      if (!propertiesInited) initPropertyIds();
      return __propertyColor2Id;
    }
  }

  public static int propertySizeId {
    get {
      if (!propertiesInited) initPropertyIds();
      return __propertySizeId;
    }
  }

  public static int propertyLifetimeId {
    get {
      if (!propertiesInited) initPropertyIds();
      return __propertyLifetimeId;
    }
  }

  /// <summary>
  /// Color 1 is editable if either the launch or an existing explosion allows it. Color 2 and size
  /// depend on the explosion alone and are false when there is none.
  /// </summary>
  public bool canChangeLaunchVisualizer => fireworksLaunch.canAddLaunchVisualizer;

  public bool canChangeColor1 => fireworksLaunch.canChangeColor1
                                 || (fireworksExplosion != null && fireworksExplosion.canChangeColor1);

  public bool canChangeColor2 => fireworksExplosion != null && fireworksExplosion.canChangeColor2;

  public bool canChangeSize => fireworksExplosion != null && fireworksExplosion.canChangeSize;

  public string getUnlocalizedName() {
    return displayName;
  }
  
  public string getName() {
    // Looks up displayName through I18N under the context "Fireworks".
    return I18N.GetParticularString("Fireworks", getUnlocalizedName());
  }

  public FireworksLaunch getLaunch() {
    return fireworksLaunch;
  }

  public FireworksExplosion getExplosion() {
    return fireworksExplosion;
  }

  public FireworksLaunch.LaunchHandle createLaunchHandle(Transform spawn,
    Settings fireworksSettings,
    FireworksLaunch.Settings launchSettings) {
    return fireworksLaunch.createLaunchHandle(spawn, fireworksSettings, launchSettings);
  }  

  public System.Collections.IEnumerator execute(
    Transform spawn,
    Settings fireworksSettings,
    FireworksLaunch.Settings launchSettings,
    Transform parentTransform = null) {
    // Keeps running until both the launch and explosion phases have finished, because it forwards
    // the inner enumerator's yields.
    FireworksLaunch.LaunchHandle launchHandle = createLaunchHandle(spawn, fireworksSettings, launchSettings);
    
    System.Collections.IEnumerator execution = executeByLaunchHandle(launchHandle, spawn, fireworksSettings, launchSettings, parentTransform);
    while (execution.MoveNext()) {
      yield return execution.Current;
    }
  }
  
  public System.Collections.IEnumerator executeByLaunchHandle(
    FireworksLaunch.LaunchHandle launchHandle,
    Transform spawn,
    Settings fireworksSettings,
    FireworksLaunch.Settings launchSettings,
    Transform parentTransform = null) {
    GameObject effect = new GameObject("Fireworks Instance " + name);
    // The handle is given the container's transform before any phase runs.
    launchHandle.assignSpawnTransform(effect.transform);

    // With a parent, the container also takes the parent's layer.
    if (parentTransform != null) {
      effect.transform.SetParent(parentTransform);
      effect.layer = parentTransform.gameObject.layer;
    }

    if (!fireworksLaunch.isStationary) {
      System.Collections.IEnumerator launchEnumerator = 
        fireworksLaunch.execute(spawn, launchHandle, effect.transform, false);
      while (launchEnumerator.MoveNext()) {
        yield return launchEnumerator.Current;
      }
    }
    
    if (fireworksExplosion != null) {
      System.Collections.IEnumerator launchEnumerator = 
        fireworksExplosion.execute(launchHandle.calculateEndPosition(), fireworksSettings, effect.transform, launchHandle);
      while (launchEnumerator.MoveNext()) {
        yield return launchEnumerator.Current;
      }
    } else {
      // Without an explosion, a positive additionalLaunchLifetime keeps the container alive for
      // that many seconds.
      if (additionalLaunchLifetime > 0f) {
        yield return new WaitForSeconds(additionalLaunchLifetime);
      }
    }
    
    // Visual effects are stopped and disabled before destruction. DestroyImmediate is used outside
    // play mode, where Unity does not allow Destroy.
    foreach (VisualEffect visualEffect in effect.GetComponentsInChildren<VisualEffect>()) {
      visualEffect.Stop();
      visualEffect.enabled = false;
    }

    if (Application.isPlaying) {
      Destroy(effect);
    } else {
      DestroyImmediate(effect);
    }
  }

  public System.Collections.Generic.IEnumerable<object> extractString() {
    // Yields the context "Fireworks" paired with displayName.
    yield return new[] { "Fireworks", displayName };
  }
}
