/*
 * Turns game events into achievement stats. The constructor takes the park's achievement
 * controller and subscribes one handler per event. Each handler then passes a count, a sum, a
 * running maximum or a monthly sample to that controller, keyed by stat name. Most handlers add 1
 * with StatMode.ADD. Money handlers add amounts, and HIGHEST_* stats are written with SET only
 * when the live value beats the stored one. The constructor needs GameController's park and
 * EventManager to exist. stop() must be called to detach the handlers, since subscribed events
 * keep this tracker referenced.
 */
using System.Collections.Generic;

public class StatTracker
{
    /// <summary>
    /// Captured once at construction; every stat update made by this tracker goes to this one
    /// controller.
    /// </summary>
    private readonly AchievementController achievementController;
    /// <summary>
    /// Caches the isFood() answer per consumable name, so each name is classified once; entries are
    /// never removed, and products sharing a name share the first answer.
    /// </summary>
    private Dictionary<string, bool> foods = new Dictionary<string, bool>();

    /// <summary>
    /// Both GameController.Instance.park and EventManager.Instance are dereferenced here, so they
    /// must exist first; every subscription added here must also be removed in stop().
    /// </summary>
    public StatTracker()
    {
        achievementController = GameController.Instance.park.achievementController;

        EventManager.Instance.OnTransaction += OnTransaction;

        EventManager.Instance.OnAttractionRepaired += OnAttractionRepaired;
        EventManager.Instance.OnGuestEnteredPark += OnGuestEnter;
        EventManager.Instance.OnToiletCleaned += ToiletCleaned;
        EventManager.Instance.OnToiletUsed += OnToiletVisit;
        EventManager.Instance.OnTrashCleaned += OnTrashCleaned;
        EventManager.Instance.OnVandalBanned += OnVandalBanned;
        EventManager.Instance.OnGuestEntertained += OnGuestEntertained;
        EventManager.Instance.OnBinEmptied += OnBinEmptied;
        EventManager.Instance.OnCrateDelivered += OnCrateDelivered;
        EventManager.Instance.OnBuildableObjectBuilt += BuildableObjectBuilt;
        EventManager.Instance.OnResearchUnlock += OnResearchUnlock;
        EventManager.Instance.OnCampaignEnded += OnCampaignEnded;
        EventManager.Instance.OnMoneyWithdrawn += OnMoneyWithdrawn;
        EventManager.Instance.OnProductBought += OnProductBought;
        EventManager.Instance.OnEmployeeHired += OnEmployeeHired;
        EventManager.Instance.OnMonthChanged += OnMonthChange;
        EventManager.Instance.OnPersonDied += OnPersonDied;
    }

    /// <summary>
    /// Detaches the same set of handlers the constructor attached; if EventManager no longer exists
    /// nothing is detached, and removing a handler that is not attached does nothing, so a second
    /// call is harmless.
    /// </summary>
    public void stop()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnTransaction -= OnTransaction;

            EventManager.Instance.OnAttractionRepaired -= OnAttractionRepaired;
            EventManager.Instance.OnGuestEnteredPark -= OnGuestEnter;
            EventManager.Instance.OnToiletCleaned -= ToiletCleaned;
            EventManager.Instance.OnToiletUsed -= OnToiletVisit;
            EventManager.Instance.OnTrashCleaned -= OnTrashCleaned;
            EventManager.Instance.OnVandalBanned -= OnVandalBanned;
            EventManager.Instance.OnGuestEntertained -= OnGuestEntertained;
            EventManager.Instance.OnBinEmptied -= OnBinEmptied;
            EventManager.Instance.OnCrateDelivered -= OnCrateDelivered;
            EventManager.Instance.OnBuildableObjectBuilt -= BuildableObjectBuilt;
            EventManager.Instance.OnResearchUnlock -= OnResearchUnlock;
            EventManager.Instance.OnCampaignEnded -= OnCampaignEnded;
            EventManager.Instance.OnMoneyWithdrawn -= OnMoneyWithdrawn;
            EventManager.Instance.OnProductBought -= OnProductBought;
            EventManager.Instance.OnEmployeeHired -= OnEmployeeHired;
            EventManager.Instance.OnMonthChanged -= OnMonthChange;
            EventManager.Instance.OnPersonDied -= OnPersonDied;
        }
    }

    /// <summary>
    /// Types are tested in order and at most one role counter rises; a Handyman counts toward
    /// TOTAL_HAULERS, and an employee matching none of the six types changes no stat.
    /// </summary>
    private void OnEmployeeHired(Employee employee)
    {
        if (employee is Janitor)
        {
            achievementController.updateStat(Stats.TOTAL_JANITORS, 1, Stats.StatMode.ADD);
        }
        else if (employee is Handyman)
        {
            achievementController.updateStat(Stats.TOTAL_HAULERS, 1, Stats.StatMode.ADD);
        }
        else if (employee is Mechanic)
        {
            achievementController.updateStat(Stats.TOTAL_MECHANICS, 1, Stats.StatMode.ADD);
        }
        else if (employee is Entertainer)
        {
            achievementController.updateStat(Stats.TOTAL_ENTERTAINERS, 1, Stats.StatMode.ADD);
        }
        else if (employee is Shopkeeper)
        {
            achievementController.updateStat(Stats.TOTAL_SHOPKEEPERS, 1, Stats.StatMode.ADD);
        }
        else if (employee is Security)
        {
            achievementController.updateStat(Stats.TOTAL_SECURITY, 1, Stats.StatMode.ADD);
        }
    }

    private void OnMoneyWithdrawn(float amount)
    {
        achievementController.updateStat(Stats.CASH_WITHDRAWN, amount, Stats.StatMode.ADD);
    }

    private void OnResearchUnlock(string referenceName)
    {
        // The unlocked item is looked up by reference name in the current scenario's research, and
        // only Attraction items count toward UNLOCKED_RIDES.
        IResearchable researchable = GameController.Instance.park.scenario.research.getItem(referenceName).researchable;

        if (researchable is Attraction)
        {
            achievementController.updateStat(Stats.UNLOCKED_RIDES, 1, Stats.StatMode.ADD);
        }
    }

    private void OnCrateDelivered(ResourceDelivery delivery)
    {
        achievementController.updateStat(Stats.CRATES_DELIVERED, 1, Stats.StatMode.ADD);
    }

    private void OnBinEmptied(TrashBin bin)
    {
        achievementController.updateStat(Stats.BINS_EMPTIED, 1, Stats.StatMode.ADD);
    }

    private void OnGuestEntertained(Guest entertained)
    {
        achievementController.updateStat(Stats.GUESTS_ENTERTAINED, 1, Stats.StatMode.ADD);
    }

    /// <summary>
    /// Every ban counts the same; the manually flag is ignored.
    /// </summary>
    private void OnVandalBanned(Guest vandal, bool manually)
    {
        achievementController.updateStat(Stats.VANDALS_BANNED, 1, Stats.StatMode.ADD);
    }

    private void OnTrashCleaned(Trash trash)
    {
        // Only Vomit counts; other trash is cleaned without touching any stat.
        if (trash is Vomit)
        {
            achievementController.updateStat(Stats.PUKES_CLEANED, 1, Stats.StatMode.ADD);
        }
    }

    private void ToiletCleaned(Toilet toilet)
    {
        achievementController.updateStat(Stats.TOILETS_CLEANED, 1, Stats.StatMode.ADD);
    }

    private void OnAttractionRepaired(Attraction attraction)
    {
        achievementController.updateStat(Stats.RIDES_REPAIRED, 1, Stats.StatMode.ADD);
    }

    /**
     * Stat TOTAL_INCOME | TOTAL_EXPENSES | AVERAGE_INCOME
     */
    public void OnTransaction(float value, MonthlyTransactions.Transaction transactionType)
    {
        // Every transaction, of any sign or type, feeds the AVERAGE_PROFIT average, with 0 as the
        // third argument, unlike the 300 used for AVERAGE_GUESTS.
        achievementController.updateAvg(Stats.AVERAGE_PROFIT, value, 0);

        // HIGHEST_MONEY keeps the peak park cash seen on any transaction: stored 5000 and cash
        // 5200 sets 5200, while cash 4800 leaves 5000.
        float currentMoney = achievementController.getFloatStat(Stats.HIGHEST_MONEY);

        float newMoney = (float) GameController.Instance.park.parkInfo.money;

        if (currentMoney < newMoney)
        {
            achievementController.updateStat(Stats.HIGHEST_MONEY, newMoney, Stats.StatMode.SET);
        }

        // Splits by sign into two growing totals, with expenses stored as positive amounts: -120
        // adds 120 to EXPENSES, and exactly 0 goes to REVENUE, adding nothing.
        if (value < 0)
        {
            achievementController.updateStat(Stats.EXPENSES, -value, Stats.StatMode.ADD);
        }
        else
        {
            achievementController.updateStat(Stats.REVENUE, value, Stats.StatMode.ADD);
        }

        // These are independent ifs layered on the totals above, but the type groups are disjoint,
        // so each transaction reaches at most one category handler.
        if (transactionType == MonthlyTransactions.Transaction.LOAN)
        {
            OnLoanTransaction(value);
        }

        if (transactionType == MonthlyTransactions.Transaction.WAGES)
        {
            OnWagesTransaction(value);
        }

        if (transactionType == MonthlyTransactions.Transaction.RIDE_MAINTENANCE ||
            transactionType == MonthlyTransactions.Transaction.BUILDING_MAINTENANCE)
        {
            OnMaintenanceTransaction(value);
        }

        if (transactionType == MonthlyTransactions.Transaction.RIDE_ADMISSION)
        {
            OnRideRevenue(value);
        }

        if (transactionType == MonthlyTransactions.Transaction.SHOP_ADMISSION ||
            transactionType == MonthlyTransactions.Transaction.FOOD ||
            transactionType == MonthlyTransactions.Transaction.SOUVENIR)
        {
            OnShopRevenue(value);
        }
    }

    /// <summary>
    /// Loan amounts are signed: a positive value goes to LOAN_TAKEN, and a negative one adds its
    /// magnitude to LOAN_PAID, so -1000 adds 1000.
    /// </summary>
    private void OnLoanTransaction(float value)
    {
        if (value < 0)
        {
            achievementController.updateStat(Stats.LOAN_PAID, -value, Stats.StatMode.ADD);
        }
        else
        {
            achievementController.updateStat(Stats.LOAN_TAKEN, value, Stats.StatMode.ADD);
        }
    }

    private void OnWagesTransaction(float value)
    {
        // The sign is flipped, so a wage transaction of -300 adds 300 to WAGES_PAID.
        achievementController.updateStat(Stats.WAGES_PAID, -value, Stats.StatMode.ADD);
    }

    private void OnMaintenanceTransaction(float value)
    {
        // Same flip as wages: -50 of ride or building maintenance adds 50 to TOTAL_MAINTENANCE.
        achievementController.updateStat(Stats.TOTAL_MAINTENANCE, -value, Stats.StatMode.ADD);
    }

    private void OnShopRevenue(float value)
    {
        // Shop admissions, food and souvenir amounts are all added unchanged to this one total.
        achievementController.updateStat(Stats.SHOP_REVENUE, value, Stats.StatMode.ADD);
    }

    private void OnRideRevenue(float value)
    {
        achievementController.updateStat(Stats.RIDE_REVENUE, value, Stats.StatMode.ADD);
    }

    /// <summary>
    /// Updates the peak guest count, the running guest tally and staff visits for each guest
    /// entering the park.
    /// </summary>
    public void OnGuestEnter(Guest guest)
    {
        int currentHighestGuests = achievementController.getIntStat(Stats.HIGHEST_GUESTS);

        // Uses the park-wide count, not 1: a count of 250 against a stored peak of 240 sets 250,
        // and an equal count leaves the stored value unchanged.
        int newHighestGuests = GameController.Instance.park.getGuestCount();

        if (currentHighestGuests < newHighestGuests)
        {
            achievementController.updateStat(Stats.HIGHEST_GUESTS, newHighestGuests, Stats.StatMode.SET);
        }

        achievementController.updateStat(Stats.TOTAL_GUESTS, 1, Stats.StatMode.ADD);

        // The && short-circuit keeps a uniqueID of -1 out of isParkitectStaff, so only guests with
        // an assigned unique ID can count as staff visits.
        if (guest.uniqueID != -1 && UniquePersonManager.Instance.isParkitectStaff(guest.uniqueID))
        {
            achievementController.updateStat(Stats.PARKITECT_STAFF_VISITS, 1, Stats.StatMode.ADD);
        }
    }

    /**
     * Stat AVERAGE_GUESTS
     */
    public void OnMonthChange()
    {
        int guestCount = GameController.Instance.park.getGuestCount();

        // One sample per month change goes into the AVERAGE_GUESTS average, with 300 as the third
        // argument.
        achievementController.updateAvg(Stats.AVERAGE_GUESTS, guestCount, 300);
    }

    /**
     * Stat SOLD_BALLOONS | SOLD_FOOD | SOLD_DRINKS
     */
    public void OnProductBought(Product product)
    {
        // Balloon is tested first, so a product matching both types counts only as a balloon; any
        // other product changes no stat.
        if (product is Balloon)
        {
            achievementController.updateStat(Stats.SOLD_BALLOONS, 1, Stats.StatMode.ADD);
        }
        else if (product is ConsumableProduct)
        {
            // Each consumable adds one to exactly one of SOLD_FOOD or SOLD_DRINKS, chosen by the
            // cached isFood answer.
            achievementController.updateStat(isFood((ConsumableProduct) product) ? Stats.SOLD_FOOD : Stats.SOLD_DRINKS,
                1, Stats.StatMode.ADD);
        }
    }

    private bool isFood(ConsumableProduct consumable)
    {
        // The first product seen with a given name calls isFood() and stores the result; later
        // products with that name reuse it without calling it again.
        if (!foods.ContainsKey(consumable.name))
        {
            foods[consumable.name] = consumable.isFood();
        }

        return foods[consumable.name];
    }

    /**
     * Stat TOILET_VISITS
     */
    public void OnToiletVisit(Person person)
    {
        achievementController.updateStat(Stats.TOILET_VISITS, 1, Stats.StatMode.ADD);
    }


    /// <summary>
    /// Separate ifs, not else-if, so an object matching several of Deco, FlatRide, Coaster and Shop
    /// raises each matching counter; one matching none changes nothing.
    /// </summary>
    public void BuildableObjectBuilt(BuildableObject buildableObject)
    {
        // deco or rides
        if (buildableObject is Deco)
        {
            achievementController.updateStat(Stats.BUILT_DECO, 1, Stats.StatMode.ADD);
        }

        if (buildableObject is FlatRide)
        {
            achievementController.updateStat(Stats.BUILT_FLATRIDES, 1, Stats.StatMode.ADD);
        }

        if (buildableObject is Coaster)
        {
            achievementController.updateStat(Stats.BUILT_COASTERS, 1, Stats.StatMode.ADD);
        }

        if (buildableObject is Shop)
        {
            achievementController.updateStat(Stats.BUILT_SHOPS, 1, Stats.StatMode.ADD);
        }
    }

    public void OnCampaignEnded(AbstractCampaign campaign)
    {
        // Each ended campaign adds one to ADVERTISEMENTS_RAN, whatever its kind.
        achievementController.updateStat(Stats.ADVERTISEMENTS_RAN, 1, Stats.StatMode.ADD);
    }

    private void OnPersonDied(Person person, DeathReason reason)
    {
        // Only coaster crashes and drownings count, and the person's type is not checked, so any
        // Person dying this way adds to the GUESTS_* stats.
        if (reason == DeathReason.COASTER_CRASHED)
        {
            achievementController.updateStat(Stats.GUESTS_CRASHED, 1, Stats.StatMode.ADD);
        }
        else if (reason == DeathReason.DROWNED)
        {
            achievementController.updateStat(Stats.GUESTS_DROWNED, 1, Stats.StatMode.ADD);
        }
    }
}
