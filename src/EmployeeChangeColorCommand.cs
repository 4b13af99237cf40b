/*
 * Sets custom colors for one costume of an employee type and repaints the spawned employees that
 * wear that costume. The colors are stored park-wide in a map keyed by the costume's reference
 * name, and each matching employee is then told to update.
 */
using System.Linq;
using UnityEngine;


public  class EmployeeChangeColorCommand : OrderedBufferedCommand
{    
    [SerializeField]
    private Prefabs employeePrefab;
    
    [SerializeField]
    private int costumeIndex;

    [SerializeField]
    private Color[] colors;

    public override bool triggerOnSend()
    {
        return true;
    }

    /// <summary>
    /// The context ID is only the costume index, so the same index under two employee prefabs gives
    /// the same ID; a negative index wraps, e.g. -1 becomes 4294967295.
    /// </summary>
    public override uint getContextId()
    {
        return (uint) this.costumeIndex;
    }

    public EmployeeChangeColorCommand()
    {
    }

    public EmployeeChangeColorCommand(Prefabs employeePrefab, int costumeIndex, Color[] colors)
    {
        this.employeePrefab = employeePrefab;
        this.costumeIndex = costumeIndex;
        this.colors = colors;
    }

    public override void run()
    {
        Employee employee = ScriptableSingleton<AssetManager>.Instance.getPrefab<Employee>(this.employeePrefab);
        // Drops the command if the prefab is missing, has no costumes, or the index is outside
        // 0..Count-1.
        if (employee == null || employee.costumes == null || this.costumeIndex < 0 || this.costumeIndex >= employee.costumes.Count())
        {
            Debug.LogWarning("Dropped change employee color command. Costume index " + this.costumeIndex + " not found");
            return;
        }

        // Any earlier colors for this costume name are replaced, and the array is stored as it was
        // received.
        GameController.Instance.park.employeeCostumeNameColorAssoc[employee.costumes[this.costumeIndex].getReferenceName()] = this.colors;

        foreach (Employee spawn in GameController.Instance.park.getEmployees())
        {
            // An employee must match both the prefab type and the exact costume object taken from
            // the prefab.
            if (spawn.getPrefabType() == this.employeePrefab && spawn.costume == employee.costumes[this.costumeIndex])
            {
                spawn.updateCustomColors();
            }
        }
    }
}
