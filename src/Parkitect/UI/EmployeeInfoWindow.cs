/*
 * Employee info window; all its behaviour comes from PersonInfoWindow<Employee>.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class EmployeeInfoWindow : PersonInfoWindow<Employee>
    {       
    }
}
