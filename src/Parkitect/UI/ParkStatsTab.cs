/*
 * Builds the park statistics panel. Each refresh clears the container, assembles the text for five
 * categories (guests, employees, attractions, shops, money) and creates one prefab panel for each
 * category that has text. Each category method chains appendStat calls. These check scenario
 * research unlocks before running the value delegate, so a locked stat is never computed, and a
 * category whose stats are all locked yields null and gets no panel. Values come from park
 * counters, per-employee tallies summed by subtype, monthly transaction sums and per-building
 * histories. A refresh runs in Awake, whenever a guest leaves, and otherwise once more than 30
 * seconds of game time have passed since the last one.
 */
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Needs GameController.Instance.park to exist by Awake, because the park is read there once
    /// and kept for every later call.
    /// </summary>
    public class ParkStatsTab : MonoBehaviour
    {
        /// <summary>
        /// Container that holds the category panels; updateStatistics destroys every RectTransform
        /// below it, but not the container itself, before refilling.
        /// </summary>
        [SerializeField]
        private RectTransform statsPanel;
        
        /// <summary>
        /// Cached in Awake and used by every stat getter, and by OnDestroy to unsubscribe from the
        /// same park it subscribed to.
        /// </summary>
        private Park park;
        /// <summary>
        /// Time.time of the most recent refresh. Every refresh path resets it, so a guest leaving
        /// also restarts the 30 second wait in Update.
        /// </summary>
        private float lastUpdate;
        
        /// <summary>
        /// Prefab cloned once per category with content by appendCategory; its title and text
        /// receive the category name and the joined stat lines.
        /// </summary>
        [SerializeField]
        private ParkStatsPanel parkStatsPanelGO;

        /// <summary>
        /// Builds the first set of panels at once, then subscribes so each departing guest triggers
        /// a rebuild; OnDestroy removes the same handler.
        /// </summary>
        private void Awake()
        {
            this.park = GameController.Instance.park;

            updateStatistics();

            this.park.OnGuestLeft.mainThreadEvent += this.onGuestLeft;
        }

        private void Update()
        {
            // The comparison is strict: with lastUpdate at 100, the refresh happens on the first
            // frame where Time.time exceeds 130.
            if (Time.time - lastUpdate > 30f)
            {
                updateStatistics();
            }
        }

        private void OnDestroy()
        {
            this.park.OnGuestLeft.mainThreadEvent -= this.onGuestLeft;
        }

        /// <summary>
        /// The guest argument is not used; any departure rebuilds all categories.
        /// </summary>
        private void onGuestLeft(Guest guest)
        {
            updateStatistics();
        }

        private void updateStatistics()
        {
            // Stamped first, so the 30 second window counts from the start of this rebuild.
            lastUpdate = Time.time;

            // GetComponentsInChildren includes the container's own RectTransform, hence the check.
            // Unity's Destroy takes effect at the end of the frame, so the old panels still exist
            // while the new ones are added.
            foreach (RectTransform rectTransform in statsPanel.GetComponentsInChildren<RectTransform>())
            {
                if (rectTransform != statsPanel)
                    Destroy(rectTransform.gameObject);
            }

            // Tracks whether any of the first four categories produced a panel. Money is appended
            // but not counted, so when Money is the only category with content, the fallback
            // message still appears after it.
            bool statsAvailable = false;
            statsAvailable |= appendCategory(I18N.GetString("Guests"), getGuestsCategory());
            statsAvailable |= appendCategory(I18N.GetString("Employees"), getEmployeesCategory());
            statsAvailable |= appendCategory(I18N.GetString("Attractions"), getAttractionsCategory());
            statsAvailable |= appendCategory(I18N.GetString("Shops"), getShopsCategory());

            appendCategory(I18N.GetString("Money"), getMoneyCategory());

            if (!statsAvailable)
            {
                // The fallback panel gets a null title and the message as its text.
                appendCategory(null, I18N.GetString("No statistics are available."));
            }
        }

        /// <summary>
        /// Each category builder starts with null and lets appendStat join the lines. If the
        /// scenario has locked every stat, null comes back and appendCategory skips the category.
        /// </summary>
        private string getGuestsCategory()
        {
            string result = null;
            // The first string is the research key that appendStat checks; the second is the
            // localized label shown in bold.
            appendStat(ref result, "statTotalGuests", I18N.GetString("Total guests"), getTotalGuests);
            appendStat(ref result, "statsCustomersLastMonth", I18N.GetString("Customers last month"),
                getCustomersLastMonth);
            appendStat(ref result, "statMissedCustomersLastMonth", I18N.GetString("Missed customers last month"),
                getMissedCustomersLastMonth);
            appendStat(ref result, "statAvgTimeInPark", I18N.GetString("Average time in park"), getTimeInPark);
            appendStat(ref result, "statAvgMoneySpent", I18N.GetString("Average money spent"), getMoneySpent);
            appendStat(ref result, "statVouchersRedeemed", I18N.GetString("Redeemed vouchers"), getVouchersRedeemed);
            appendStat(ref result, "statAvgAttractionsVisited",
                I18N.GetString("Average number of attractions visited"), getAttractionsVisited);
            appendStat(ref result, "statAvgQueueTime", I18N.GetString("Average queue time"), getQueueTime);
            appendStat(ref result, "statAvgFoodConsumed", I18N.GetString("Average amount of food consumed"),
                getFoodConsumed);

            return result;
        }

        /// <summary>
        /// Each getter used here walks all employees and sums one counter from a single subtype,
        /// chosen with an as cast. Other employees add nothing, so a park with no matching staff
        /// sums to 0.
        /// </summary>
        private string getEmployeesCategory()
        {
            string result = null;
            appendStat(ref result, "statTotalFootpathsSwept", I18N.GetString("Total footpaths swept"),
                getFootpathsSwept);
            appendStat(ref result, "statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied"),
                getTrashBinsEmptied);
            appendStat(ref result, "statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed"),
                getToiletsScrubbed);
            appendStat(ref result, "statTotalCratesDelivered", I18N.GetString("Total crates delivered"),
                getCratesDelivered);
            appendStat(ref result, "statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired"),
                getAttractionsRepaired);
            appendStat(ref result, "statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained"),
                getAttractionsMaintained);
            appendStat(ref result, "statTotalPathAttachmentsRepaired",
                I18N.GetString("Total vandalized objects repaired"), getPathAttachmentsRepaired);
            appendStat(ref result, "statTotalVandalsCaught", I18N.GetString("Total vandals caught"), getVandalsCaught);
            appendStat(ref result, "statTotalGuestsEntertained", I18N.GetString("Total guests entertained"),
                getGuestsEntertained);

            return result;
        }

        /// <summary>
        /// Mixes live per-attraction counters with revenue totals summed over the monthly
        /// transaction records.
        /// </summary>
        private string getAttractionsCategory()
        {
            string result = null;
            appendStat(ref result, "statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"),
                getAttractionBreakdowns);
            appendStat(ref result, "statTotalAttractionRevenue", I18N.GetString("Total attraction revenue"),
                getAttractionRevenue);
            appendStat(ref result, "statTotalAttractionProfit", I18N.GetString("Total attraction profit"),
                getAttractionProfit);
            appendStat(ref result, "statTotalAttractionCustomers", I18N.GetString("Total attraction customers"),
                getAttractionCustomers);
            appendStat(ref result, "statMostProfitableAttraction", I18N.GetString("Most profitable attraction"),
                getMostProfitableAttraction);

            return result;
        }

        private string getShopsCategory()
        {
            string result = null;
            appendStat(ref result, "statTotalShopRevenue", I18N.GetString("Total shop revenue"), getShopRevenue);
            appendStat(ref result, "statTotalShopProfit", I18N.GetString("Total shop profit"), getShopProfit);
            appendStat(ref result, "statMostProfitableShop", I18N.GetString("Most profitable shop"),
                getMostProfitableShop);

            return result;
        }

        /// <summary>
        /// For rides, shops and deco, pairs the summed remaining value with the summed construction
        /// price.
        /// </summary>
        private string getMoneyCategory()
        {
            string result = null;
            appendStat(ref result, "statRidesValue", I18N.GetString("Rides remaining value"), getRidesValue);
            appendStat(ref result, "statRidesPrice", I18N.GetString("Rides construction costs"), getRidesPrice);
            appendStat(ref result, "statShopsValue", I18N.GetString("Shops remaining value"), getShopsValue);
            appendStat(ref result, "statShopsPrice", I18N.GetString("Shops construction costs"), getShopsPrice);
            appendStat(ref result, "statDecoValue", I18N.GetString("Deco remaining value"), getDecoValue);
            appendStat(ref result, "statDecoPrice", I18N.GetString("Deco construction costs"), getDecoPrice);

            return result;
        }

        private string getTotalGuests()
        {
            return TextUtility.formatNumber(park.parkInfo.totalGuests);
        }

        private string getMissedCustomersLastMonth()
        {
            return TextUtility.formatNumber(park.parkInfo.customersMissedLastMonth);
        }

        private string getCustomersLastMonth()
        {
            return TextUtility.formatNumber(park.parkInfo.customersLastMonth);
        }

        private string getTimeInPark()
        {
            // The cast truncates the float average toward zero before formatting, so 59.9 becomes
            // 59.
            return TextUtility.formatTime((int) park.parkInfo.AverageTimeInPark);
        }

        private string getMoneySpent()
        {
            return TextUtility.formatMoney(park.parkInfo.AverageMoneySpent);
        }

        private string getVouchersRedeemed()
        {
            return TextUtility.formatNumber(park.parkInfo.VouchersRedeemed);
        }

        private string getAttractionsVisited()
        {
            return TextUtility.formatNumber(park.parkInfo.AverageRidesVisited, 0);
        }

        private string getQueueTime()
        {
            // Unweighted mean of each attraction's own average waiting time, so a rarely used ride
            // counts as much as a busy one. With no attractions the sum stays 0 and no division
            // happens.
            float averageWaitingTime = 0f;
            ReadOnlyCollection <Attraction> attractions = this.park.getAttractions();
            for (int i = 0; i < attractions.Count; i++)
            {
                averageWaitingTime += attractions[i].getAverageWaitingTime();
            }
            if (attractions.Count > 0)
            {
                averageWaitingTime /= (float)attractions.Count;
            }
            // Rounds to the nearest multiple of 15 before formatting. An average of 37 gives 37/15
            // = 2.47, which rounds to 2, so 30 is shown; 38 gives 2.53, which rounds to 3, so 45
            // is shown.
            return TextUtility.formatTime(Mathf.RoundToInt(averageWaitingTime / 15f) * 15);
        }

        private string getFoodConsumed()
        {
            return TextUtility.formatNumber(park.parkInfo.AverageFoodConsumed, 0);
        }

        private string getFootpathsSwept()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Janitor janitor = employees[i] as Janitor;
                if(janitor != null)
                    sum += janitor.footpathsSwept;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getTrashBinsEmptied()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Janitor janitor = employees[i] as Janitor;
                if(janitor != null)
                    sum += janitor.trashBinsEmptied;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getToiletsScrubbed()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Janitor janitor = employees[i] as Janitor;
                if(janitor != null)
                    sum += janitor.toiletsScrubbed;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getCratesDelivered()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Handyman handyMan = employees[i] as Handyman;
                if(handyMan != null)
                    sum += handyMan.cratesDelivered;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getAttractionsRepaired()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Mechanic mechanic = employees[i] as Mechanic;
                if(mechanic != null)
                    sum += mechanic.ridesRepaired;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getAttractionsMaintained()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Mechanic mechanic = employees[i] as Mechanic;
                if(mechanic != null)
                    sum += mechanic.ridesMaintained;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getPathAttachmentsRepaired()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Mechanic mechanic = employees[i] as Mechanic;
                if(mechanic != null)
                    sum += mechanic.pathAttachmentsRepaired;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getVandalsCaught()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Security security = employees[i] as Security;
                if(security != null)
                    sum += security.vandalsCaught;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getGuestsEntertained()
        {
            int sum = 0;
            ReadOnlyCollection<Employee> employees = park.getEmployees();
            for (int i = 0; i < employees.Count; i++)
            {
                Entertainer entertainer = employees[i] as Entertainer;
                if (entertainer != null)
                    sum += entertainer.guestsEntertained;
            }
            return TextUtility.formatNumber(sum);
        }

        private string getAttractionRevenue()
        {
            var sum = 0f;
            // Adds the RIDE_ADMISSION sum from every record that getMonthlyTransactions returns,
            // not only the current month's.
            foreach (var parkInfoMonthlyTransaction in this.park.parkInfo.getMonthlyTransactions())
            {
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
            }

            return TextUtility.formatMoney(sum);
        }

        private string getAttractionProfit()
        {
            // Same walk as getAttractionRevenue, with the RIDE_MAINTENANCE sum added to the
            // admission sum for each record.
            var sum = 0f;
            foreach (var parkInfoMonthlyTransaction in this.park.parkInfo.getMonthlyTransactions())
            {
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.RIDE_MAINTENANCE);
            }

            return TextUtility.formatMoney(sum);
        }

        private string getShopRevenue()
        {
            // Revenue combines the SHOP_ADMISSION, FOOD and SOUVENIR sums across all monthly
            // records; getShopProfit adds SUPPLIES to the same three.
            var sum = 0f;
            foreach (var parkInfoMonthlyTransaction in this.park.parkInfo.getMonthlyTransactions())
            {
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.FOOD);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.SOUVENIR);
            }

            return TextUtility.formatMoney(sum);
        }
        
        private string getShopProfit()
        {
            var sum = 0f;
            foreach (var parkInfoMonthlyTransaction in this.park.parkInfo.getMonthlyTransactions())
            {
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.FOOD);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.SOUVENIR);
                sum += parkInfoMonthlyTransaction.getSum(MonthlyTransactions.Transaction.SUPPLIES);
            }

            return TextUtility.formatMoney(sum);
        }

        private string getAttractionCustomers()
        {
            // Counts only the attractions that getAttractions returns at the time of the call.
            int sum = 0;
            ReadOnlyCollection <Attraction> attractions = park.getAttractions();
            for (int i = 0; i < attractions.Count; i++)
            {
                sum += attractions[i].customersCount;
            }
            return  TextUtility.formatNumber(sum);
        }

        private string getAttractionBreakdowns()
        {
            int sum = 0;
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();
            for (int i = 0; i < attractions.Count; i++)
            {
                sum += attractions[i].breakdowns;
            }
            return  TextUtility.formatNumber(sum);
        }

        /// <summary>
        /// Picks the attraction whose second-to-last history entry has the highest totalProfit;
        /// attractions with fewer than two entries are skipped.
        /// </summary>
        private string getMostProfitableAttraction()
        {
            Attraction result = null;
            double bestProfit = 0f;
            ReadOnlyCollection<Attraction> attractions = park.getAttractions();
            for (int i = 0; i < attractions.Count; i++)
            {
                ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> historyEntries =
                    attractions[i].getTransactionHistories();
                if (historyEntries.Count >= 2)
                {
                    double profit = historyEntries[historyEntries.Count - 2].totalProfit;
                    // The result == null test lets the first qualifying attraction win even with a
                    // negative profit, although bestProfit starts at 0. For example, profits of
                    // -50 and -20 yield -20, not "-". On a tie the earlier attraction stays,
                    // because the comparison is strict.
                    if (result == null || profit > bestProfit)
                    {
                        bestProfit = profit;
                        result = attractions[i];
                    }
                }
            }
            if (result != null)
                return string.Format("{0} ({1})", result.getCustomizedName(), TextUtility.formatMoney(bestProfit));
            // Returned when no attraction has two or more history entries, including when the park
            // has no attractions.
            return "-";
        }
        
        private string getMostProfitableShop()
        {
            Shop result = null;
            float bestProfit = 0f;
            ReadOnlyCollection<Shop> shops = park.getShops();
            for (int i = 0; i < shops.Count; i++)
            {
                // Only ProductShop instances are read for histories; any other Shop is skipped and
                // can never be chosen.
                ProductShop productShop = shops[i] as ProductShop;
                if (productShop == null)
                    continue;
                
                ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> historyEntries = productShop.getTransactionHistories();
                if (historyEntries.Count >= 2)
                {
                    // Profit is a float here, where the attraction version uses a double; the
                    // selection rules are otherwise the same.
                    float profit = historyEntries[historyEntries.Count - 2].totalProfit;
                    if (result == null || profit > bestProfit)
                    {
                        bestProfit = profit;
                        result = productShop;
                    }
                }
            }
            if (result != null)
                return string.Format("{0} ({1})", result.getCustomizedName(), TextUtility.formatMoney(bestProfit));
            return "-";
        }

        private string getRidesValue()
        {
            var ridesRemainingValue = 0f;
            foreach (var attraction in this.park.getAttractions())
            {
                ridesRemainingValue += attraction.getTotalRemainingValue();
            }
            
            return TextUtility.formatMoney(ridesRemainingValue);
        }
        
        private string getRidesPrice()
        {
            var ridesConstructionPrice = 0f;
            foreach (var attraction in this.park.getAttractions())
            {
                ridesConstructionPrice += attraction.getTotalRealPrice();
            }
            return TextUtility.formatMoney(ridesConstructionPrice);
        }
        
        private string getShopsValue()
        {
            var shopsRemainingValue = 0f;
            foreach (var shop in this.park.getShops())
            {
                shopsRemainingValue += shop.getTotalRemainingValue();
            }
            
            return TextUtility.formatMoney(shopsRemainingValue);
        }
        
        private string getShopsPrice()
        {
            var shopsConstructionPrice = 0f;
            foreach (var shop in this.park.getShops())
            {
                shopsConstructionPrice += shop.getTotalRealPrice();
            }
            
            return TextUtility.formatMoney(shopsConstructionPrice);
        }
        
        private string getDecoValue()
        {
            var decoRemainingValue = 0f;
            // Deco is not read from a park list. Both deco getters scan every serialized object
            // from GameController and keep only those that are Deco.
            foreach (var serializedMonoBehaviour in GameController.Instance.getSerializedObjects())
            {
                if (serializedMonoBehaviour is Deco)
                    decoRemainingValue += (serializedMonoBehaviour as Deco).getTotalRemainingValue();
            }
            
            return TextUtility.formatMoney(decoRemainingValue);
        }
        
        private string getDecoPrice()
        {
            var decoConstructionPrice = 0f;
            foreach (var serializedMonoBehaviour in GameController.Instance.getSerializedObjects())
            {
                if (serializedMonoBehaviour is Deco)
                    decoConstructionPrice += (serializedMonoBehaviour as Deco).getTotalRealPrice();
            }
            
            return TextUtility.formatMoney(decoConstructionPrice);
        }

        /// <summary>
        /// When the park has a scenario, the stat is added only if research has unlocked
        /// referenceName; without a scenario every stat is shown. The value delegate runs only
        /// after this check, so a locked stat is never computed.
        /// </summary>
        private void appendStat(ref string result, string referenceName, string name, System.Func<string> value)
        {
            if (this.park.scenario != null)
            {
                if (!this.park.scenario.research.isUnlocked(referenceName))
                    return;
            }

            // Each line is rich text of the form "<b>label:</b> value". Lines are joined with
            // newlines, so two stats give "A\nB" with no trailing newline.
            string append = string.Format("<b>{0}:</b> {1}", name, value());
            if (result == null)
                result = append;
            else
                result = result + "\n" + append;
        }

        /// <summary>
        /// Returns false and creates nothing for null content. Otherwise it clones the prefab,
        /// fills it and returns true, which updateStatistics uses to decide whether to show the
        /// fallback message.
        /// </summary>
        private bool appendCategory(string categoryName, string content)
        {
            if (content == null)
                return false;

            ParkStatsPanel statsPanel = Instantiate(parkStatsPanelGO);
            statsPanel.title = categoryName;
            statsPanel.text = content;
            // SetParent with false keeps the prefab's local layout values instead of preserving
            // its world position under the new parent.
            statsPanel.GetComponent<RectTransform>().SetParent(this.statsPanel, false);
            return true;
        }
    }
}
