using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// One row of a person's experience log, made from the prefab held by the UI asset manager.
    /// </summary>
    public class PersonExperienceLogEntry : MonoBehaviour
    {
    }
}
