/*
 * Shows the park's statistics in categories, each drawn as a header, one row per stat key, and a
 * spacer. Enabling renders at once and then re-renders every five seconds. Each render destroys
 * all existing rows and builds them again. Values come from the park's achievement controller and
 * are read as int or float according to each stat's type.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

namespace Parkitect.UI
{
    public class StatWindow : UIWindow
    {
        [SerializeField]
        private Transform entriesTransform;
        [SerializeField]
        private GameObject header;
        [SerializeField]
        private GameObject spacer;
        [SerializeField]
        private GameObject entry;
        
        /// <summary>
        /// categories and stats are parallel arrays: category i titles stats[i], so both must keep
        /// the same length and order.
        /// </summary>
        private string[] categories = new string[] {
            I18N.GetString("Management"),
            I18N.GetString("Guests"),
            I18N.GetString("Building"),
            I18N.GetString("Shops"),
            I18N.GetString("Staff")
        };
        /// <summary>
        /// Each key is used both to look up the stat's type and display name through Stats.getStat
        /// and to read its values from the achievement controller.
        /// </summary>
        private string[][] stats = new string[][] {
            new string[] {
                "TOTAL_INCOME",
                "TOTAL_EXPENSES",
                "AVERAGE_INCOME",
                "HIGHEST_MONEY",
                "LOAN_TAKEN",
                "LOAN_PAID",
                "WAGES_PAID",
                "TOTAL_MAINTENANCE",
                "RIDE_REVENUE",
                "SHOP_REVENUE",
                "ADVERTISEMENTS_RAN",
                "UNLOCKED_RIDES"
            },
            new string[]
            {
                "TOTAL_GUESTS",
                "AVERAGE_GUESTS",
                "HIGHEST_GUESTS",
                "GUESTS_DROWNED",
                "GUESTS_CRASHED",
                "PARKITECT_STAFF_VISITS"
            },
            new string[]
            {
                "BUILT_FLATRIDES",
                "BUILT_COASTERS",
                "BUILT_SHOPS",
                "BUILT_DECO"
            },
            new string[]
            {
                "SOLD_BALLOONS",
                "SOLD_FOOD",
                "SOLD_DRINKS",
                "TOILET_VISITS",
                "CASH_WITHDRAWN"
            },
            new string[]
            {
                "TOTAL_JANITORS",
                "TOTAL_HAULERS",
                "TOTAL_MECHANICS",
                "TOTAL_SECURITY",
                "TOTAL_ENTERTAINERS",
                "PUKES_CLEANED",
                "RIDES_REPAIRED",
                "VANDALS_BANNED",
                "CRATES_DELIVERED",
                "TOILETS_CLEANED",
                "GUESTS_ENTERTAINED",
                "BINS_EMPTIED"
            }
        };
        
        protected override void OnEnable()
        {
            base.OnEnable();
            RenderStats();
            // Renders immediately, then the coroutine repeats the render every 5 seconds.
            StartCoroutine(Rerender());
        }
        
        private IEnumerator Rerender()
        {
            while (true)
            {
                yield return new WaitForSeconds(5);
                RenderStats();
            }
        }

        private void RenderStats()
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are appended after them.
            foreach (Transform t in entriesTransform)
            {
                Destroy(t.gameObject);
            }
            for (int i = 0; i < stats.Length; i++)
            {
                GameObject head = Instantiate(header);
                head.GetComponent<StatHeader>().setName(categories[i]);
                head.transform.SetParent(entriesTransform, false);
                foreach (string key in stats[i])
                {
                    Stat s = Stats.getStat(key);
                    GameObject e = Instantiate(entry);
                    StatEntry stat = e.GetComponent<StatEntry>();
                    // INT stats use the long overload; every other type, MONEY included, goes
                    // through the float path.
                    if (s.getStatType() == Stat.StatType.INT)
                    {
                        int value = GameController.Instance.park.achievementController.getIntStat(key);
                        long global = GameController.Instance.park.achievementController.getGlobalIntStat(key);
                        stat.setValues(s.getDisplayName(), value, global);
                    }
                    else
                    {
                        float value = GameController.Instance.park.achievementController.getFloatStat(key);
                        double global = GameController.Instance.park.achievementController.getGlobalFloatStat(key);
                        if (s.isMovingAverage())
                        {
                            // Moving-average stats are multiplied by 300 for display, both the
                            // park's value and the global one; a stored 0.5 shows as 150.
                            value *= 300f;
                            global *= 300;
                        }
                        // Money formatting applies only to MONEY stats; others show two decimals.
                        bool formatMoney = s.getStatType() == Stat.StatType.MONEY;
                        stat.setValues(s.getDisplayName(), value, global, formatMoney);
                    }
                    e.transform.SetParent(entriesTransform, false);
                }
                // A spacer follows every category, including the last.
                Instantiate(spacer).transform.SetParent(entriesTransform, false);
            }
        }
    }
}
