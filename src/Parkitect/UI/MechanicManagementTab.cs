/*
 * Hiring tab for mechanics; the generic base does all the work, and this only names the prefab.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MechanicManagementTab : EmployeeManagementTab<Mechanic>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Mechanic;
        }
    }
}
