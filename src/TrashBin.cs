/*
 * A path-side bin that stores a fill amount compared against its volume. Adding, emptying and
 * vandalizing all go through the Contents setter. That setter refreshes a one-step fill display,
 * with a fly swarm, and raises OnContentsChanged only when the value actually changes. Emptying
 * also counts the visit and raises a park-wide event. Vandalizing scatters trash objects onto the
 * path.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;


public class TrashBin : PathAttachment
{
    public delegate void OnContentsChangedHandler();

    public event OnContentsChangedHandler OnContentsChanged;
    
    /// <summary>
    /// With the default volume of 1, a bin needs emptying from a content of 0.8.
    /// </summary>
    public const float contentPercentageThresholdNeedsEmptying = 0.8f;
    
    [SerializedReference]
    [OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    [DontSerializeIfValue(false)]
    public bool reservedForEmptying { get; set; }

    public float volume = 1f;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int timesEmptied { get; private set; }
    
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public float totalCollectedVolume { get; private set; }

    GameObject fillStateDisplay;

    int currentFillStateDisplayValue = 0;

    float _contents;

    FlySwarm flies;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float Contents
    {
        get
        {
            return _contents;
        }
        set
        {
            // Assigning the current value does nothing, so the display and listeners are not
            // triggered again.
            if (_contents != value)
            {
                _contents = value;
                updateFillStateDisplay();
                if (OnContentsChanged != null) OnContentsChanged();
            }
        }
    }

    public void addTrash(Trash trash)
    {
        this.totalCollectedVolume += trash.volume;
        this.Contents += trash.volume;
    }

    /// <summary>
    /// A bin counts as full at or above its volume. Contents can exceed volume, because addTrash
    /// does not clamp the value.
    /// </summary>
    public bool isFull()
    {
        return this.Contents >= this.volume;
    }

    public float getFillPercentage()
    {
        return this.Contents / volume;
    }

    public bool requiresEmptying()
    {
        return this.Contents >= this.volume * contentPercentageThresholdNeedsEmptying;
    }

    /// <summary>
    /// This clears the reservation, counts the visit, zeroes the contents and returns the amount
    /// that was removed.
    /// </summary>
    public float empty()
    {
        this.reservedForEmptying = false;
        var oldContents = this.Contents;
        ++this.timesEmptied;
        this.Contents = 0;
        EventManager.Instance.RaiseOnBinEmptied(this);
        return oldContents;
    }

    /// <summary>
    /// There are only two display states. State 1 means the bin needs emptying and uses the first
    /// prefab in trashBinFillStateGOs.
    /// </summary>
    private void updateFillStateDisplay()
    {
        var fillStateGOs = ScriptableSingleton<AssetManager>.Instance.trashBinFillStateGOs;
        int newState = 0;
        if (this.requiresEmptying())
            newState = 1;
        
       // The display is rebuilt only on a state change, so repeated fills above the threshold do
       // not respawn objects.
       if(newState != currentFillStateDisplayValue)
       {
           currentFillStateDisplayValue = newState;
           
           if (fillStateDisplay != null)
           {
               DestroyPart(fillStateDisplay);
           }

           if (newState > 0)
           {
               fillStateDisplay = Instantiate(fillStateGOs[newState - 1]);
               fillStateDisplay.transform.parent = this.transform;
               fillStateDisplay.transform.localPosition = Vector3.zero;
               fillStateDisplay.transform.localRotation = Quaternion.identity;

               // The swarm is created once, 0.4 units above the bin. It is removed when the state
               // drops back to 0.
               if (flies == null) //spawn new flies!
               {
                   flies = Instantiate(ScriptableSingleton<AssetManager>.Instance.flySwarmGO);
                   flies.transform.position = this.transform.position + Vector3.up * 0.4f;
               }
           }
           else //remove old flies
               if (flies != null)
               {
                   flies.Kill();
                   flies = null;
               }
       }
    }
    
    public override void vandalize()
    {
        base.vandalize();
            
        if (this.Contents > 0)
        {
            // The count is a random term from Range(0, 3) plus one piece per full 0.2 of contents.
            // For example, contents of 0.5 add floor(2.5) = 2 pieces.
            int trashSpawnCount = RandomGenerator.Instance().Range(0, 3) + (int) Mathf.Floor(this.Contents / 0.2f);
            if (trashSpawnCount > 0)
            {
                var vandalTrash = new List<Trash>();
                // Candidate prefabs are the trash objects of every consumable product that defines
                // one.
                var allPossibleProducts = ScriptableSingleton<AssetManager>.Instance.getProductObjects();
                foreach (var product in allPossibleProducts)
                {
                    var productConsumable = product as ConsumableProduct;
                    if (productConsumable != null && productConsumable.trash != null)
                        vandalTrash.Add(productConsumable.trash);
                }

                for (int i = 0; i < trashSpawnCount; ++i)
                {
                    var prefab = vandalTrash[RandomGenerator.Instance().Range(0, vandalTrash.Count - 1)];
                    var trash = Instantiate(prefab).GetComponent<Trash>();
                    trash.Initialize();
                    // Each piece starts 0.3 above the bin. It is tossed to a random spot within
                    // 0.4 of the path centre on x and z, at the path's height.
                    trash.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + 0.3f, this.transform.position.z);
                    trash.toss(new Vector3(this.path.centerPosition.x + RandomGenerator.Instance().Range(-0.4f, 0.4f), this.path.transform.position.y, this.path.centerPosition.z + RandomGenerator.Instance().Range(-0.4f, 0.4f)), false);
                }
            }
        }

        // Vandalizing always empties the bin, through the setter, without counting it as emptied.
        this.Contents = 0;
    }

    /// <summary>
    /// The flies are not parented to the bin, so they must be removed separately.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        if (flies != null)
            flies.Kill();
    }

    /// <summary>
    /// This opens the info window for this bin and titles it with the bin's name, and it reports
    /// the request as handled.
    /// </summary>
    public override bool onOpenInfoWindow()
    {
        TrashBinInfoWindow trashBinInfoWindow =
            UIWindowsController.Instance.spawnWindowFromPrefab<TrashBinInfoWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.trashBinInfoWindowGO, this);
        trashBinInfoWindow.setObject(this);
        UIWindowSettings windowSettings = trashBinInfoWindow.GetComponentInParent<UIWindowSettings>();
        if (windowSettings != null)
        {
            windowSettings.title = this.getName();
        }

        return true;
    }
    
    /// <summary>
    /// This draws a debug panel on the right edge of the screen for inspecting and changing the
    /// bin's contents.
    /// </summary>
    public virtual void drawDebugUI()
    {
        GUILayout.BeginArea(new Rect(Screen.width - 200, 0, 200, Screen.height));
        Global.DEBUG_UI_SCROLLPOSITION = GUILayout.BeginScrollView(Global.DEBUG_UI_SCROLLPOSITION);
        GUILayout.Label(this.getReferenceName());
        GUILayout.Label("Contents: "+this.Contents);
        GUILayout.Label("Reserved for emptying: "+reservedForEmptying);
        // The slider is written back every frame. Because the setter ignores unchanged values,
        // dragging it is the only thing that triggers updates.
        this.Contents = GUILayout.HorizontalSlider(this.Contents, 0, 1);
        if (GUILayout.Button("Fill & Vandalize"))
        {
            this.Contents = 1;
            this.vandalize();
        }
        
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
