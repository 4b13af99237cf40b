/*
 * Hiring tab for security staff, reusing the generic employee tab with the security prefab.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SecurityManagementTab : EmployeeManagementTab<Security>
    {
        protected override Prefabs getEmployeePrefab()
        {
            return Prefabs.Security;
        }
    }
}
