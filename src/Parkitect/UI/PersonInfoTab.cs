using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// Base for info tabs of a person: shows the status and money of the person while visible.
    /// </summary>
    public abstract class PersonInfoTab<T> : ObjectInfoTab<T> where T : Person
    {
        [SerializeField] private TextMeshProUGUI statusText;

        [SerializeField] private TextMeshProUGUI moneyText;

        private void Update()
        {
            T person = getObject();
            if (person == null)
            {
                return;
            }
            if (statusText != null)
            {
                statusText.text = person.getStatus().text;
            }
            if (moneyText != null)
            {
                moneyText.text = TextUtility.formatMoney(person.Money);
            }
        }
    }
}
