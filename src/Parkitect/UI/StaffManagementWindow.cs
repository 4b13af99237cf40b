/*
 * Staff management window with no behaviour beyond the base UIWindow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class StaffManagementWindow : UIWindow
    {}
}
