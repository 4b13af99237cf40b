/*
 * Defines every achievement once as a static instance, each paired with the string constant used
 * as its name. Progress achievements take a stat name (the _PROGRESS constant), their unlock name,
 * ascending progress ticks and an unlock value; the campaign ones also take delegates into
 * CampaignProgress. The other achievements take their name and one or more thresholds. The
 * instances do nothing on their own: AchievementsTracker lists them, initializes them and saves
 * them. The name constants also appear in code, so renaming one changes the key under which
 * progress is stored and looked up.
 */
using System;

internal class Achievements
{
    #region Progress achievements
    public const String EARNED_X_MONEY_PROGRESS = "EARNED_X_MONEY_PROGRESS";
    /// <summary>
    /// Several progress achievements pass unlock-name constants declared further down. That works
    /// because const values are compiled in; a static readonly field referring to a readonly field
    /// declared below it would still see null during type initialization.
    /// </summary>
    public static readonly EarnedXMoneyAchievement earnedXMoney = new EarnedXMoneyAchievement(EARNED_X_MONEY_PROGRESS,
        EARNED_X_MONEY,
        new uint[]
        {
            1000000,
            25000000,
            50000000
        },
        100000000);

    public const String BUILD_X_RIDES_PROGRESS = "BUILD_X_RIDES_PROGRESS";
    /// <summary>
    /// Its stat is BUILD_X_RIDES_PROGRESS, while the tracker finds it by BUILD_X_RIDES. Notices
    /// appear at 1, 25 and 50, against an unlock value of 100.
    /// </summary>
    public static readonly BuildXRides buildXRides = new BuildXRides(BUILD_X_RIDES_PROGRESS,
        BUILD_X_RIDES,
        new uint[] { 1, 25, 50 },
        100);

    public const String SELL_X_FOOD_PROGRESS = "SELL_X_FOOD_PROGRESS";
    public static readonly SellXFoodsAchievement sellXFoods = new SellXFoodsAchievement(SELL_X_FOOD_PROGRESS,
        SELL_X_FOOD,
        new uint[]
        {
            50,
            1000,
            5000
        },
        10000);

    public const String RESEARCH_X_RIDES_PROGRESS = "RESEARCH_X_RIDES_PROGRESS";
    public static readonly ResearchXRidesAchievement researchXRides = new ResearchXRidesAchievement(RESEARCH_X_RIDES_PROGRESS,
        RESEARCH_X_RIDES,
        new uint[] { 1, 25, 50 },
        100);

    public const String HIRE_X_EMPLOYEES_PROGRESS = "HIRE_X_EMPLOYEES_PROGRESS";
    public static readonly HireXEmployeesAchievement hireXEmployees = new HireXEmployeesAchievement(HIRE_X_EMPLOYEES_PROGRESS,
        HIRE_X_EMPLOYEES,
        new uint[] { 1, 25, 50 },
        100);

    public const String CAMPAIGN_MODE_COMPLETED_PROGRESS = "CAMPAIGN_MODE_COMPLETED_PROGRESS";
    /// <summary>
    /// The method group is bound to the CampaignProgress.Instance that exists when this type is
    /// first initialized, so a later replacement of that instance is not seen by these delegates.
    /// </summary>
    public static readonly CampaignModeCompletedAchievement campaignModeCompleted = new CampaignModeCompletedAchievement(
        CAMPAIGN_MODE_COMPLETED_PROGRESS,
        CAMPAIGN_MODE_COMPLETED,
        new uint[]
        {
            1,
            5,
            10,
            15,
            20
        },
        26,
        CampaignProgress.Instance.getMainCampaignCompletedScenariosCount);

    public const String CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS = "CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS";
    public static readonly CampaignModeFullyCompletedAchievement campaignModeFullyCompleted = new CampaignModeFullyCompletedAchievement(
        CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS,
        CAMPAIGN_MODE_FULLY_COMPLETED,
        new uint[]
        {
            26,
            27,
            28,
            29,
            30,
            31,
            32,
            33,
            34,
            35,
            36,
            37,
            38,
            39,
            40,
            41,
            42,
            43,
            44,
            45,
            46,
            47,
            48,
            49,
            50,
            51
        },
        52,
        CampaignProgress.Instance.getMainCampaignTokenCount,
        CampaignProgress.Instance.isMainCampaignCompleted);

    public const String CAMPAIGN_MODE_DLC1_COMPLETED_PROGRESS = "CAMPAIGN_MODE_DLC1_COMPLETED_PROGRESS";
    public static readonly CampaignModeCompletedAchievement campaignModeDLC1Completed = new CampaignModeCompletedAchievement(
        CAMPAIGN_MODE_DLC1_COMPLETED_PROGRESS,
        CAMPAIGN_MODE_DLC1_COMPLETED,
        new uint[]
        {
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10
        },
        10,
        CampaignProgress.Instance.getDLC1CampaignCompletedScenariosCount);

    public const String CAMPAIGN_MODE_DLC1_FULLY_COMPLETED_PROGRESS = "CAMPAIGN_MODE_DLC1_FULLY_COMPLETED_PROGRESS";
    /// <summary>
    /// This has the same shape as the main campaign entry, with ticks 10 to 19 and unlock value 20,
    /// and two delegates bound at type initialization.
    /// </summary>
    public static readonly CampaignModeFullyCompletedAchievement campaignModeDLC1FullyCompleted = new CampaignModeFullyCompletedAchievement(
        CAMPAIGN_MODE_DLC1_FULLY_COMPLETED_PROGRESS,
        CAMPAIGN_MODE_DLC1_FULLY_COMPLETED,
        new uint[]
        {
            10,
            11,
            12,
            13,
            14,
            15,
            16,
            17,
            18,
            19
        },
        20,
        CampaignProgress.Instance.getDLC1CampaignTokenCount,
        CampaignProgress.Instance.isDLC1CampaignCompleted);
    #endregion

    #region Non progress achievements
    /// <summary>
    /// The achievements from here on have no progress ticks; each is built from its name and the
    /// thresholds its own class interprets.
    /// </summary>
    public const String GUEST_IN_PARK_FOR_X_TIME = "GUEST_IN_PARK_FOR_X_TIME";
    public static readonly GuestInParkForXTimeAchievement guestInParkForXTimeAchievement = new GuestInParkForXTimeAchievement(
        GUEST_IN_PARK_FOR_X_TIME, 
        36000);

    public const String COASTER_X_INTENSITY = "COASTER_X_INTENSITY";
    public static readonly CoasterWithXIntensityWithXVisitorsAchivement coasterWithXIntensity = new CoasterWithXIntensityWithXVisitorsAchivement(
        COASTER_X_INTENSITY,
        0.75f,
        500);

    public const String PROFIT_FOR_X_MONTHS = "PROFIT_FOR_X_MONTHS";
    public static readonly ProfitForXMonthsAchievement profitForXMonths = new ProfitForXMonthsAchievement(PROFIT_FOR_X_MONTHS, 
        6);

    /// <summary>
    /// The three tiers share one class and differ only in threshold and name; each is a separate
    /// achievement and must be listed in the tracker on its own.
    /// </summary>
    public const String EARN_X_IN_YEAR_TIER_1 = "EARN_X_IN_YEAR_TIER_1";
    public static readonly EarnXInYearAchievement earnXInYearTier1 = new EarnXInYearAchievement(EARN_X_IN_YEAR_TIER_1, 
        10000f);

    public const String EARN_X_IN_YEAR_TIER_2 = "EARN_X_IN_YEAR_TIER_2";
    public static readonly EarnXInYearAchievement earnXInYearTier2 = new EarnXInYearAchievement(EARN_X_IN_YEAR_TIER_2,
        25000f);

    public const String EARN_X_IN_YEAR_TIER_3 = "EARN_X_IN_YEAR_TIER_3";
    public static readonly EarnXInYearAchievement earnXInYearTier3 = new EarnXInYearAchievement(EARN_X_IN_YEAR_TIER_3,
        50000f);

    public const String PAYBACK_X_LOANS = "PAYBACK_X_LOANS";
    public static readonly PaybackXLoansAchievement paybackXLoansAchievement = new PaybackXLoansAchievement(
        PAYBACK_X_LOANS, 
        10);
    
    public const String HAVE_X_MONEY = "HAVE_X_MONEY";
    public static readonly HaveXMoneyAchievement haveXMoney = new HaveXMoneyAchievement(HAVE_X_MONEY, 
        100000f);

    /// <summary>
    /// This constant has no instance of its own; it is the unlock name given to earnedXMoney above,
    /// and the same holds for the other bare constants in this region.
    /// </summary>
    public const String EARNED_X_MONEY = "EARNED_X_MONEY";

    public const String BUILD_X_RIDES = "BUILD_X_RIDES";

    public const String SELL_X_FOOD = "SELL_X_FOOD";

    public const String MR_BONES = "MR_BONES";
    public static readonly MrBonesAchievement mrBones = new MrBonesAchievement(MR_BONES,
        3600);

    public const String RUN_X_CAMPAIGNS = "RUN_X_CAMPAIGNS";
    public static readonly RunXTvCampaignsAchievement runXTvCampaigns = new RunXTvCampaignsAchievement(RUN_X_CAMPAIGNS,
        10);

    public const String RUN_X_MARKET_RESEARCHES = "RUN_X_MARKET_RESEARCHES";
    public static readonly RunXMarketResearches runXMarketResearches = new RunXMarketResearches(RUN_X_MARKET_RESEARCHES, 
        5);

    public const String TEAM_VISITED = "TEAM_VISITED";
    public static readonly ParkitectTeamVisitedAchievement teamVisited = new ParkitectTeamVisitedAchievement(
        TEAM_VISITED);

    public const String RESEARCH_X_RIDES = "RESEARCH_X_RIDES";

    public const String COASTER_X_EXCITEMENT = "COASTER_X_EXCITEMENT";
    public static readonly CoasterXExcitementAchievement coasterXExcitement = new CoasterXExcitementAchievement(
        COASTER_X_EXCITEMENT,
        0.75f,
        0.4f,
        0.4f);

    public const String BUILD_EVERY_RIDE = "BUILD_EVERY_RIDE";
    public static readonly BuildEveryRideAchievement buildEveryRide = new BuildEveryRideAchievement(BUILD_EVERY_RIDE);

    /// <summary>
    /// The three guest tiers are three instances of one class, with thresholds 500, 1000 and 1500.
    /// </summary>
    public const string GET_X_GUESTS_TIER_1 = "GET_X_GUESTS_TIER_1";
    public static readonly GetXGuestsAchievement getXGuestsAchievementTier1 = new GetXGuestsAchievement(GET_X_GUESTS_TIER_1,
        500);
    public const string GET_X_GUESTS_TIER_2 = "GET_X_GUESTS_TIER_2";
    public static readonly GetXGuestsAchievement getXGuestsAchievementTier2 = new GetXGuestsAchievement(GET_X_GUESTS_TIER_2,
        1000);
    public const string GET_X_GUESTS_TIER_3 = "GET_X_GUESTS_TIER_3";
    public static readonly GetXGuestsAchievement getXGuestsAchievementTier3 = new GetXGuestsAchievement(GET_X_GUESTS_TIER_3,
        1500);

    public const string GET_X_GUESTS_TOTAL = "GET_X_GUESTS_TOTAL";
    public static readonly GetXGuestsTotalAchievement getXGuestsTotal = new GetXGuestsTotalAchievement(GET_X_GUESTS_TOTAL,
        100000);

    public const String HIRE_X_EMPLOYEES = "HIRE_X_EMPLOYEES";

    public const String BAN_X_VANDALS = "BAN_X_VANDALS";
    public static readonly BanXVandalsAchievement banXVandals = new BanXVandalsAchievement(BAN_X_VANDALS,
        50);

    public const String CLEAN_X_SHOPS = "CLEAN_X_SHOPS";
    public static readonly CleanXShopsAchievement cleanXShops = new CleanXShopsAchievement(CLEAN_X_SHOPS,
        50);

    public const String X_PARK_RATING = "X_PARK_RATING";
    public static readonly XParkRatingAchievement xParkRating = new XParkRatingAchievement(X_PARK_RATING,
        0.9f);

    /// <summary>
    /// There are two balloon tiers, one with threshold 1 and one with 50, again as separate
    /// instances with their own names.
    /// </summary>
    public const String POP_X_BALLOONS_TIER_1 = "POP_X_BALLOONS_TIER_1";
    public static readonly PopXBalloonsAchievement popXBalloonsTier1 = new PopXBalloonsAchievement(POP_X_BALLOONS_TIER_1,
        1);
    public const String POP_X_BALLOONS_TIER_2 = "POP_X_BALLOONS_TIER_2";
    public static readonly PopXBalloonsAchievement popXBalloonsTier2 = new PopXBalloonsAchievement(POP_X_BALLOONS_TIER_2,
        50);

    public const String POP_BALLOON_DRINK = "POP_BALLOON_DRINK";
    public static readonly PopBalloonDrinkAchievement popBalloonDrink = new PopBalloonDrinkAchievement(POP_BALLOON_DRINK);

    public const String HAPPINESS_OVERLAY = "HAPPINESS_OVERLAY";
    public static readonly HappinessOverlayAchievement happinessOverlay = new HappinessOverlayAchievement(HAPPINESS_OVERLAY);

    public const String CAMPAIGN_MODE_COMPLETED = "CAMPAIGN_MODE_COMPLETED";

    public const String CAMPAIGN_MODE_FULLY_COMPLETED = "CAMPAIGN_MODE_FULLY_COMPLETED";

    public const String CAMPAIGN_MODE_DLC1_COMPLETED = "CAMPAIGN_MODE_DLC1_COMPLETED";

    public const String CAMPAIGN_MODE_DLC1_FULLY_COMPLETED = "CAMPAIGN_MODE_DLC1_FULLY_COMPLETED";
    #endregion
}
