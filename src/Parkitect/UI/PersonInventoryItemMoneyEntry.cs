using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// The row for a person's cash in the inventory list, made from the prefab held by the UI asset
    /// manager.
    /// </summary>
    public class PersonInventoryItemMoneyEntry : MonoBehaviour
    {
    }
}
