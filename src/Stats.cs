/// <summary>
/// Interface to track and ever update the achiemement progress || Also known under stats in the achievement id
/// </summary>

using System.Collections.Generic;

/// <summary>
/// A static registry that maps stat keys to their definitions.
/// </summary>
public class Stats
{
    public static Stat getStat(string name)
    {
        // Throws KeyNotFoundException for a name that has no entry in the table.
        return stats[name];
    }

    /// <summary>
    /// SET replaces the stored value; ADD adds the given amount to it.
    /// </summary>
    public enum StatMode
    {
        SET,
        ADD,
    }

    #region Achievement Constants

    /// <summary>
    /// The constant values are the stored keys. Several differ from their field names, such as
    /// REVENUE, which is stored as TOTAL_INCOME, so renaming a value changes which stat is read.
    /// </summary>
    public const string TEST_STAT = "TEST_STAT"; // test stat for mods
    public const string TEST_STAT_AVG = "TEST_STAT_AVG"; // test stat for mods
    public const string REVENUE = "TOTAL_INCOME"; // revenue achievements
    public const string EXPENSES = "TOTAL_EXPENSES"; // cost saver achievements
    public const string LOAN_TAKEN = "LOAN_TAKEN"; // loan bank achievements
    public const string LOAN_PAID = "LOAN_PAID"; // loan expert achievements
    public const string WAGES_PAID = "WAGES_PAID"; // manager boss achievements
    public const string TOTAL_MAINTENANCE = "TOTAL_MAINTENANCE"; // maintenance achievements
    public const string RIDE_REVENUE = "RIDE_REVENUE"; // entrepreneur achievements
    public const string SHOP_REVENUE = "SHOP_REVENUE"; // entrepreneur achievements
    public const string AVERAGE_PROFIT = "AVERAGE_INCOME"; // average income achievements
    public const string BUILT_FLATRIDES = "BUILT_FLATRIDES"; // architect achievements
    public const string BUILT_COASTERS = "BUILT_COASTERS"; // architect achievements
    public const string UNLOCKED_RIDES = "UNLOCKED_RIDES"; // research achievements
    public const string SOLD_BALLOONS = "SOLD_BALLOONS"; // balloon achievements
    public const string SOLD_FOOD = "SOLD_FOOD"; // snack achievements
    public const string SOLD_DRINKS = "SOLD_DRINKS"; // thirst achievements
    public const string TOILET_VISITS = "TOILET_VISITS"; // toilet achievements
    public const string CASH_WITHDRAWN = "CASH_WITHDRAWN"; // cash withdrawn achievements
    public const string BUILT_SHOPS = "BUILT_SHOPS"; // capitalist achievements
    public const string PUKES_CLEANED = "PUKES_CLEANED"; // puke cleaning achievements
    public const string RIDES_REPAIRED = "RIDES_REPAIRED"; // repair achievements
    public const string VANDALS_BANNED = "VANDALS_BANNED"; // security achievements
    public const string CRATES_DELIVERED = "CRATES_DELIVERED"; // shipper achievements
    public const string TOILETS_CLEANED = "TOILETS_CLEANED"; // cleanliness achievements
    public const string GUESTS_ENTERTAINED = "GUESTS_ENTERTAINED"; // entertainer achievements
    public const string BINS_EMPTIED = "BINS_EMPTIED"; // recycling achievements
    public const string TOTAL_JANITORS = "TOTAL_JANITORS"; // janitor achievements
    public const string TOTAL_HAULERS = "TOTAL_HAULERS"; // hauler achievements
    public const string TOTAL_MECHANICS = "TOTAL_MECHANICS"; // mechanic achievements
    public const string TOTAL_SECURITY = "TOTAL_SECURITY"; // security achievements
    public const string TOTAL_ENTERTAINERS = "TOTAL_ENTERTAINERS"; // entertainment achievements
    public const string TOTAL_SHOPKEEPERS = "TOTAL_SHOPKEEPERS"; // shopkeeper achievements
    public const string HIGHEST_GUESTS = "HIGHEST_GUESTS"; // marketing achievements
    public const string HIGHEST_MONEY = "HIGHEST_MONEY";
    public const string TOTAL_GUESTS = "TOTAL_GUESTS"; // host achievements
    public const string AVERAGE_GUESTS = "AVERAGE_GUESTS"; // bustling city achievements
    public const string BUILT_DECO = "BUILT_DECO"; // deco achievements
    public const string GUESTS_DROWNED = "GUESTS_DROWNED"; // drowning
    public const string GUESTS_CRASHED = "GUESTS_CRASHED"; // crashing
    public const string PARKITECT_STAFF_VISITS = "PARKITECT_STAFF_VISITS"; // parkitect staff
    public const string ADVERTISEMENTS_RAN = "ADVERTISEMENTS_RAN"; // promotion achievements

    #endregion

    /// <summary>
    /// The keys must equal each Stat's getName(), since lookups go by key.
    /// </summary>
    private static Dictionary<string, Stat> stats = new Dictionary<string, Stat>()
    {
        {REVENUE, new TotalRevenueStat()},
        {EXPENSES, new TotalExpensesStat()},
        {LOAN_TAKEN, new LoanTakenStat()},
        {LOAN_PAID, new LoanPaidStat()},
        {WAGES_PAID, new WagesPaidStat()},
        {TOTAL_MAINTENANCE, new TotalMaintenanceStat()},
        {RIDE_REVENUE, new RideRevenueStat()},
        {SHOP_REVENUE, new ShopRevenueStat()},
        {AVERAGE_PROFIT, new AverageProfitStat()},
        {BUILT_FLATRIDES, new BuiltFlatridesStat()},
        {BUILT_COASTERS, new BuiltCoastersStat()},
        {UNLOCKED_RIDES, new UnlockedRidesStat()},
        {SOLD_BALLOONS, new BalloonsSoldStat()},
        {SOLD_FOOD, new FoodSold()},
        {SOLD_DRINKS, new DrinksSoldStat()},
        {TOILET_VISITS, new ToiletsVisitsStat()},
        {CASH_WITHDRAWN, new CashWithdrawnStat()},
        {BUILT_SHOPS, new ShopsBuiltStat()},
        {PUKES_CLEANED, new PukesCleanedStat()},
        {RIDES_REPAIRED, new RidesRepairedStat()},
        {VANDALS_BANNED, new VandalsBannedStat()},
        {CRATES_DELIVERED, new CratesDeliveredStat()},
        {TOILETS_CLEANED, new ToiletsCleanedStat()},
        {GUESTS_ENTERTAINED, new GuestsEntertainedStat()},
        {BINS_EMPTIED, new BinsEmptiedStat()},
        {TOTAL_JANITORS, new TotalJanitorsStat()},
        {TOTAL_HAULERS, new TotalHaulersStat()},
        {TOTAL_MECHANICS, new TotalMechanicsStat()},
        {TOTAL_SECURITY, new TotalSecurityStat()},
        {TOTAL_ENTERTAINERS, new TotalEntertainersStat()},
        {TOTAL_SHOPKEEPERS, new TotalShopkeeperStat()},
        {HIGHEST_GUESTS, new HighestGuestStat()},
        {HIGHEST_MONEY, new HighestMoneyStat()},
        {AVERAGE_GUESTS, new AverageGuestStat()},
        {TOTAL_GUESTS, new TotalGuestStat()},
        {BUILT_DECO, new BuiltDecoStat()},
        {GUESTS_DROWNED, new GuestsDrownedStat()},
        {GUESTS_CRASHED, new GuestsCrashedStat()},
        {PARKITECT_STAFF_VISITS, new ParkitectStaffVisitStat()},
        {ADVERTISEMENTS_RAN, new AdvertisementsRanStat()}
    };
}
