/*
 * Turns child transforms whose names start with seat or treadmill into training slots that
 * employees reserve and release by index. getAvailableTrainingSlotIndex begins its search at a
 * random slot and wraps around, and the returned index then serves for the position, rotation and
 * treadmill queries. Preview rooms build no slots.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The building where employees go to train. Its seats and treadmills are used as training slots.</summary>
public class TrainingRoom : UtilityBuilding
{
    /// <summary>
    /// Taken from the same GameObject in Awake.
    /// </summary>
    public Waypoints waypoints { get; private set; }

    /// <summary>
    /// Seats come first and treadmills after them. The order is fixed once built, so slot indices
    /// stay stable.
    /// </summary>
    private TrainingSlot[] trainingSlots;

    protected override void Awake()
    {
        base.Awake();
        waypoints = GetComponent<Waypoints>();
    }

    public override void Initialize()
    {
        base.Initialize();
        initTrainingSlots();
    }

    private void initTrainingSlots()
    {
        // Previews return here, leaving trainingSlots unset.
        if (isPreview)
            return;
        
        var trainingSlots = new List<TrainingSlot>();
        var objects = new List<Transform>();
        // Collects every descendant whose name starts with seat into objects.
        Utility.recursiveFindTransformsStartingWith("seat", transform, objects);

        foreach (var slot in objects)
        {
            var trainingslot = new TrainingSlot();
            trainingslot.position = slot.position;
            trainingslot.rotation = slot.rotation;
            trainingSlots.Add(trainingslot);
        }
       
        // The list is cleared and reused for the treadmill search.
        objects.Clear();
        Utility.recursiveFindTransformsStartingWith("treadmill", transform, objects);
        
        foreach (var treadmill in objects)
        {
            var trainingslot = new TrainingSlot();
            trainingslot.position = treadmill.position;
            trainingslot.rotation = treadmill.rotation;
            trainingslot.isTreadmill = true;
            trainingSlots.Add(trainingslot);
        }

        this.trainingSlots = trainingSlots.ToArray();
    }
    
    public override bool onOpenInfoWindow() 
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.UtilityBuildingInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trainingRoomInfoWindowGO, this).setObject(this);
        return true;
    }
    
    public void reserveTrainingSlotIndex(int index, Employee employee)
    {
        // First come, first served. If the slot is taken the call does nothing, and the caller is
        // not told.
        if (trainingSlots[index].reservedByEmployee == null)
        {
            trainingSlots[index].reservedByEmployee = employee;
        }
    }

    public void releaseTrainingSlotIndex(int index, Employee employee)
    {
        // Only the employee holding the slot can free it; any other caller is ignored.
        if (trainingSlots[index].reservedByEmployee == employee)
        {
            trainingSlots[index].reservedByEmployee = null;
        }
    }

    public int getAvailableTrainingSlotIndex()
    {
        //Employees may not select the same spot to train
        int offset = RandomGenerator.Instance().Range(0, trainingSlots.Length);
        // With 4 slots and offset 2, slots are checked in the order 2, 3, 0, 1.
        for (int i = 0; i < trainingSlots.Length; i++)
        {
            int slotIndex = (i + offset) % trainingSlots.Length;
            if (trainingSlots[slotIndex].reservedByEmployee == null)
            {
                return slotIndex;
            }
        }

        // Returned when every slot is reserved or the room has no slots.
        return -1;
    }

    public int getTrainingStaffCount()
    {
        var count = 0;
        for (var i = 0; i < trainingSlots.Length; i++)
        {
            // A reserved slot counts only while its holder is training.
            if (trainingSlots[i].reservedByEmployee != null && trainingSlots[i].reservedByEmployee.isTraining)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// True while the employee holds one of this room's slots and is training, as getTrainingStaffCount counts them.
    /// </summary>
    public bool isTrainingIn(Employee employee)
    {
        for (var i = 0; i < trainingSlots.Length; i++)
        {
            if (trainingSlots[i].reservedByEmployee == employee && employee.isTraining)
            {
                return true;
            }
        }

        return false;
    }

    public Vector3 getPositionForTrainingSlot(int index)
    {
        return trainingSlots[index].position;
    }

    public Quaternion getRotationForTrainingSlot(int index)
    {
        return trainingSlots[index].rotation;
    }

    public bool isTrainingSlotTreadmill(int index)
    {
        return trainingSlots[index].isTreadmill;
    }

    public bool isOccupied()
    {
        // True when every slot is reserved. A room with zero slots also counts as occupied.
        foreach (var slot in trainingSlots)
        {
            if(slot.reservedByEmployee == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// A class, so reservations change the instance stored in the array.
    /// </summary>
    private class TrainingSlot
    {
        public Vector3 position;
        public Quaternion rotation;

        public Employee reservedByEmployee;
        public bool isTreadmill;
    }
}
