/*
 * Counts staff served and staff currently inside, and raises an event on each change to either
 * count. While the entrance has any connection, each update raises fanSpeed by 2; otherwise it
 * lowers it by 4, clamped to 0 through 500, and turns the fan by that many degrees per second.
 * OnBecameVisible and OnBecameInvisible switch the component's enabled flag, and eventStart sets
 * it to disabled at the start.
 */
using UnityEngine;

/// <summary>This building is where employees can go to wash up or freshup</summary>
public class StaffRoom : UtilityBuilding, IUpdateEvent, IEventedObject
{
    /// <summary>
    /// Neither count is kept in blueprints or scenarios, so copies start at zero.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int staffServedCount { get; private set; }
    
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int staffInsideCount { get; private set; }

    /// <summary>this transform spins up while the entrance of the staff room is connected</summary>
    public Transform fan;
    /// <summary>how fast the fan is currently spinning</summary>
    private float fanSpeed;

    public MainThreadEvent OnStaffServedCountChanged = new MainThreadEvent();
    public MainThreadEvent OnStaffInsideCountChanged = new MainThreadEvent();
    
    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    public override void eventStart()
    {
        base.eventStart();
        // Calls the invisibility handler directly, so the component starts disabled until it
        // becomes visible.
        OnBecameInvisible();
    }

    public void eventUpdate()
    {
        if (entrance != null && entrance.getConnected().Length > 0)
        {
            // From rest, 250 connected updates reach the 500 cap. After disconnection, 125 updates
            // bring the fan to a stop.
            fanSpeed += 2f;
        }
        else
        {
            fanSpeed -= 4f;
        }

        if (fanSpeed > 500f) fanSpeed = 500f;
        if (fanSpeed < 0f) fanSpeed = 0f;
    
        // Scaling by deltaTime makes fanSpeed a rate in degrees per second about the vertical
        // axis.
        fan.Rotate(Vector3.up, fanSpeed * Time.deltaTime);
    }
    
    
    private void OnBecameVisible()
    {
        this.enabled = true;
    }
    
    private void OnBecameInvisible()
    {
        this.enabled = false;
    }

    public override bool onOpenInfoWindow()
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.staffRoomInfoWindowGO, this).setObject(this);
        return true;
    }

    public void increaseStaffServedCount()
    {
        ++staffServedCount;
        OnStaffServedCountChanged.raise();
    }

    public void increaseStaffInsideCount()
    {
        ++staffInsideCount;
        OnStaffInsideCountChanged.raise();
    }

    public void decreaseStaffInsideCount()
    {
        // Not clamped at zero. The count stays right only if every decrease pairs with an earlier
        // increase.
        --staffInsideCount;
        OnStaffInsideCountChanged.raise();
    }

    public override string getAdditionalStatsString()
    {
        return I18N.GetString("<b>Staff served:</b> {0}", TextUtility.formatNumber(staffServedCount));
    }
}
