/*
 * Replaces the thoughts list with up to 15 entries, the most frequent thoughts first, each shown
 * as a count and its text. Old children are destroyed, then a copy of the result's pairs is sorted
 * by count from highest to lowest before the entries are instantiated.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    internal class ThoughtsController : MonoBehaviour
    {
        [SerializeField]
        private GameObject thoughtEntry;

        [SerializeField]
        private GameObject thoughtsList;
        
        public void setThoughts(ThoughtsResult result)
        {
            foreach (Transform t in thoughtsList.transform)
            {
                Destroy(t.gameObject);
            }
            
            List<KeyValuePair<string, int>> thoughtList = new List<KeyValuePair<string, int>>( result.thoughtResults );
            thoughtList.Sort(
                delegate (KeyValuePair<string, int> pair1,
                    KeyValuePair<string, int> pair2)
                {
                    // Comparing pair2 to pair1 gives descending order; for example, counts 3, 9, 5
                    // become 9, 5, 3.
                    return pair2.Value.CompareTo(pair1.Value);
                }
            );

            foreach (KeyValuePair<string, int> pair in thoughtList.Take(15))
            {
                GameObject entry = Instantiate(thoughtEntry);
                // For example, a count of 9 shows as "9x" followed by the thought.
                entry.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("{0}x {1}", pair.Value, pair.Key);
                entry.transform.SetParent(thoughtsList.transform, false);
            }
        }
    }
}
