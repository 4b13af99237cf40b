/*
 * Shows the guest count with thousands separators and an arrow comparing it with the park's
 * maximum guest count, refreshed on each guest-count event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class GuestCountVisualizer : MonoBehaviour
    {
        [SerializeField] private Image guestTrendArrow;
        private TextMeshProUGUI guestCountText;
        
        
        private void Awake()
        {
            guestCountText = GetComponent<TextMeshProUGUI>();
            guestTrendArrow.gameObject.SetActive(false);
            EventManager.Instance.OnGuestCountChanged += updateGuestCount;
        }

        private void updateGuestCount(int newGuestCount)
        {
            guestCountText.text = newGuestCount.ToString("N0");
            
            int maxIncome = GameController.Instance.park.calculateMaxGuestCount(true);
            // The arrow appears only once the gap reaches 7.5 percent of the maximum, and never
            // below 25 guests: a maximum of 1000 gives 75, and a maximum of 200 gives 25.
            int statusTreshold = Mathf.Max(25,Mathf.RoundToInt(maxIncome * 0.075f));
            int difference = maxIncome - newGuestCount;
            
            if (Mathf.Abs(difference) >= statusTreshold)
            {
                guestTrendArrow.gameObject.SetActive(true);
                
                // A positive gap keeps the arrow upright in the good color, and a negative gap
                // flips it vertically in the bad color; a maximum of 1000 with 900 guests gives a
                // gap of 100, shown upright.
                guestTrendArrow.transform.localScale = new Vector3(1,Mathf.Sign(difference),1);
                if (difference < 0)
                {
                    guestTrendArrow.color = UIAssetManager.Instance.colorStatusBad;
                }
                else
                {
                    guestTrendArrow.color = UIAssetManager.Instance.colorStatusGood;
                }
            }
            else
            {
                guestTrendArrow.gameObject.SetActive(false);
            }
        }
    }
}
