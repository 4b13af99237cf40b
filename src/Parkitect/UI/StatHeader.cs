/*
 * Sets the header's TextMeshPro label to the given name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class StatHeader : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI name;

        public void setName(string name)
        {
            this.name.text = name;
        }
    }
}
