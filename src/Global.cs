/*
 * Holds shared tuning values in one static-only class. Mutable static fields cover debug drawing
 * switches, optimisation and display toggles, multiplayer diagnostics and gameplay balance
 * numbers. Compile-time constants cover guests, attractions, maintenance, calendar, refunds and
 * unit conversion. Mutable fields are process-wide state that any code can read or overwrite at
 * runtime, and later readers see any change. The const members are copied into every place that
 * uses them at compile time, so changing one means rebuilding the code that refers to it.
 */
using UnityEngine;

/// <summary>
/// Declared abstract and given only static members, so it is never instantiated; every member is
/// reached through the type name.
/// </summary>
public abstract class Global
{
    #region flags

    // debug flags

    public static bool CAN_BUILD_OUTSIDE_PARKBOUNDS = false;

    /// <summary>
    /// Each debug flag here starts false and, being a static field rather than a const, can be
    /// switched on while the game runs without recompiling.
    /// </summary>
    public static bool NO_TRACKBUILDER_RESTRICTIONS = false;

    public static bool ALLOW_IMPOSSIBLE_TRACKBUILDER_SEGMENTS = false;

    public static bool CULL_ONSCREEN = false;

    public static bool CONTROL_ZOOM_UNLOCKED = false;

    // generic debug

    public static bool DRAW_COORDS_AT_MOUSE = false;

    public static bool DRAW_STATION_INFO = false;

    public static bool DRAW_TRACK_CONTROLPOINTS = false;

    public static bool DRAW_TRACK_SPAWNLOCATIONS = false;

    public static bool DRAW_TRACK_TUNNEL_BOUNDS = false;

    public static bool DRAW_TRAIN_INFO = false;

    public static bool DRAW_CAR_INFO = false;

    public static bool DRAW_FLATRIDE_INFO = false;

    public static bool DRAW_PERSON_INFO = false;

    public static bool DRAW_JANITOR_PATROL_ROUTES = false;

    public static bool DRAW_HANDYMAN_PATROL_ROUTES = false;

    public static bool DRAW_MECHANIC_PATROL_ROUTES = false;

    public static bool DRAW_ENTERTAINER_PATROL_ROUTES = false;

    public static bool DRAW_SECURITY_PATROL_ROUTES = false;

    public static bool DRAW_PERSON_LOOKAT = false;

    public static bool DRAW_PERSON_WALKTO = false;

    public static bool DRAW_PERSON_PATHS = false;

    public static bool DRAW_PERSON_BINS = false;

    public static bool DRAW_SECURITY_PATROL_TIMES = false;

    public static bool DRAW_COLLIDER_BOUNDS = false;

    public static bool DRAW_TRANSLATING_SEGMENTS = false;

    public static bool DRAW_SHOCKWAVES = false;

    public static bool DRAW_CONNECTIVITY_GUESTS = false;

    public static bool DRAW_CONNECTIVITY_STAFF = false;

    public static bool DRAW_MOUSE_COLLIDER_TRIANGLES = false;

    public static bool DRAW_WATER_BODIES = false;

    public static bool DRAW_WATER_HEIGHTS = false;

    public static bool DRAW_VISIBILITY_OCTREE_BOUNDS = false;

    public static bool DRAW_VISIBILITY_OCTREE_OBJECTS = false;

    public static bool DRAW_COLLISION_OCTREE_BOUNDS = false;

    public static bool DRAW_COLLISION_OCTREE_OBJECTS = false;

    public static bool DRAW_DECO_OCTREE_BOUNDS = false;

    public static bool DRAW_DECO_OCTREE_OBJECTS = false;

    public static bool DRAW_VISIBILITY_ATTRACTION_TRACKERS = false;

    public static bool DRAW_VISIBILITY_UPDATES = false;

    public static bool DRAW_SOLID_COVER_HEIGHTS = false;

    public static bool DRAW_VISIBILITY_RANGE = false;

    // optimizations

    public static bool USE_RUNTIME_BATCHER = false;

    /// <summary>
    /// Of the two optimisation switches, this one is on by default while USE_RUNTIME_BATCHER is
    /// off; they are independent fields, and nothing here stops both being true.
    /// </summary>
    public static bool USE_CHUNKED_INSTANCING = true;

    // gameplay

    public static bool GUESTS_LIKE_EVERY_RIDE = false;

    // "display" this is controlled by the user in the settings menu, it needs
    // to be NOT set by code
    public static bool PERSON_USE_BAKED_ANIMATIONS = true;

    public static bool PERSON_FORCE_BAKED_ANIMATIONS = false;

    public static bool PERSON_FOOTPRINTS_ENABLED = true;

    public static bool PERSON_HEADLOOK_ENABLED = true;

    public static bool RIDE_LIGHTS_ENABLED = true;

    #endregion
    #region colors

    /// <summary>
    /// oddColor and evenColor share the same 0.08 alpha and differ only in being white and black,
    /// so each faintly tints what lies beneath it, one lighter and one darker.
    /// </summary>
    public static readonly Color oddColor = new Color(1f, 1f, 1f, 0.08f);

    public static readonly Color evenColor = new Color(0f, 0f, 0f, 0.08f);

    /// <summary>
    /// The three-argument Unity Color constructor sets alpha to 1, so this is an opaque orange
    /// whose green channel is 165/255.
    /// </summary>
    public static readonly Color chatSystemMessageColor = new Color(1f, 0.64705884f, 0f);

    #endregion
    #region multiplayer
    
    /// <summary>
    /// A const string, so its text is copied into every use at compile time; the switches that
    /// follow are ordinary statics that can change at runtime.
    /// </summary>
    public const string MULTIPLAYER_DEBUG_FLAG = "MULTIPLAYER_DEBUG";
    
    /// <summary>
    /// Adaptive tick length is the only multiplayer switch in this region that defaults to true.
    /// </summary>
    public static bool MULTIPLAYER_ADAPTIVE_NETWORK_TICK_LENGTH_ENABLED = true;

    public static bool MULTIPLAYER_DEBUG_UI_ENABLED = false;

    public static int MULTIPLAYER_INTERRUPT_AT_TICK = -1;

    public static bool MULTIPLAYER_INTERRUPT_AT_JOIN = false;

    public static bool MULTIPLAYER_INTERRUPT_EACH_TICK = false;

    /// <summary>
    /// The stack-trace switches are independent booleans, all false by default; the general one and
    /// its per-area variants are not linked to each other in this class.
    /// </summary>
    public static bool MULTIPLAYER_STORE_STACKTRACES = false;
    
    public static bool MULTIPLAYER_STORE_STACKTRACES_DEEP = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_JOBS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_MONEY = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_STATS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_LONG_TERM_PLANS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_BEHAVIOURS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_POSITIONS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_HAPPINESS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_TIREDNESS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_HUNGER = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_THIRST = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_IMMERSION = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_NAUSEA = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_MONEY = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_PRICE_SATISFACTION = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_PEOPLE_CLEANLINESS = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_RANDOM = false;
    
    public static bool MULTIPLAYER_STORE_STACKTRACES_RANDOM_MAIN = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_RANDOM_AI = false;

    public static bool MULTIPLAYER_STORE_STACKTRACES_RANDOM_PATHFINDING = false;

    #endregion
    #region gameplay
    
    /// <summary>
    /// Following the seconds convention of this class's commented durations, 900 is 15 minutes and
    /// 240 is 4 minutes.
    /// </summary>
    public static float PERSON_MAX_QUEUE_WAIT_TIME = 900f;

    public static float PERSON_MIN_QUEUE_WAIT_TIME = 240f;

    /// <summary>
    /// 7 * 60 is 420 and 6 * 60 is 360, so the minimum closed time is one minute shorter than the
    /// penalty time.
    /// </summary>
    public static int PERSON_SPAWN_PENALTY_ON_PARK_CLOSE_TIME = 7 * 60;

    public static int PERSON_SPAWN_PENALTY_ON_PARK_CLOSE_MIN_CLOSED_TIME = 6 * 60;

    public static float PERSON_SPAWN_PENALTY_ON_PARK_CLOSE_EFFECT = 3f;

    public static float AD_MAX_SHOP_INTEREST_INCREASEMENT = 0.2f; // %

    public static float AD_MAX_ATTRACTION_INTEREST_INCREASEMENT = 0.75f; // %

    public static float SHOP_ORDER_AMOUNT = 100f;

    public static float SHOP_ORDER_AT_STOCK_LEFT = 20f;

    public static float SHOP_PRODUCTS_SOLD_UNTIL_DIRTY = 200f;

    // multipliers for happiness etc only affect their discrete 0, 0.25, 0.5, 0.75, 1 levels, not the actual value that will be aggregated in the end, which quickly becomes confusing

    public static bool PERSON_SPAWN = true;

    public static float PERSON_SPAWN_DELAY = 1f;

    /// <summary>
    /// The PERSON_*_MULTIPLICATOR fields all start at 1, so multiplying by any of them changes
    /// nothing until it is set to something else.
    /// </summary>
    public static float PERSON_HUNGER_MULTIPLICATOR = 1f;

    public static float PERSON_THIRST_MULTIPLICATOR = 1f;

    public static float PERSON_TIREDNESS_MULTIPLICATOR = 1f;

    public static float PERSON_HAPPINESS_MULTIPLICATOR = 1f;

    public static float PERSON_NAUSEA_MULTIPLICATOR = 1f;

    public static float PERSON_SPEED_MULTIPLICATOR = 1f;

    /// <summary>
    /// The eight park-rating weights add up to 5.75; experiences at 2 count forty times as much as
    /// tiredness at 0.05, and happiness at 1.5 thirty times as much.
    /// </summary>
    public static float PARK_RATING_WEIGHT_HAPPINESS = 1.5f;

    public static float PARK_RATING_WEIGHT_TIREDNESS = 0.05f;

    public static float PARK_RATING_WEIGHT_HUNGER = 0.15f;

    public static float PARK_RATING_WEIGHT_THIRST = 0.15f;

    public static float PARK_RATING_WEIGHT_PRICESATISFACTION = 0.75f;

    public static float PARK_RATING_WEIGHT_EXPERIENCES = 2f;

    public static float PARK_RATING_WEIGHT_DECORATION = 0.3f;

    public static float PARK_RATING_WEIGHT_CLEANLINESS = 0.85f;

    /// <summary>
    /// Holds the same 9.81 as the GRAVITY_EARTH const further down, but this copy is a mutable
    /// static, so it can diverge from that value at runtime.
    /// </summary>
    public static float GRAVITY = 9.81f; // in m/s^2

    #endregion

    #region constants

    #region release/demo

    /// <summary>
    /// Build-type switches are bool consts, so the compiler treats conditions on them as constant
    /// and warns about branches they exclude as unreachable; flipping one requires recompiling
    /// every user.
    /// </summary>
    public const bool IS_RELEASE_BUILD = true;

    public const bool IS_DEMO_BUILD = false;

    public const bool YARR = false;

    public const bool ALWAYS_SUNNY = false;
    #endregion

    #region difficulty multiplicators

    // this multipliers can be changed according to the difficulty setting
    // if you plan on changing the default value of 1, make sure to update
    // the difficulty setting accordingly so the displayed value is correct.

    public const float DIFFICULTY_MULTIPLICATOR_MIN = 0.4f;

    /// <summary>
    /// With MIN at 0.4 and MAX at 1.6, the allowed range sits 0.6 either side of the default of 1.
    /// </summary>
    public const float DIFFICULTY_MULTIPLICATOR_MAX = 1.6f;

    #endregion
    #region guests

    /// <summary>
    /// 24 * 4 * 60 gives 5760, which is 96 minutes if counted in seconds.
    /// </summary>
    public const float PERSON_MAX_TIME_IN_PARK = 24 * 4 * 60f;

    public const float PERSON_MAX_NO_MONEY_SPENT_TIME = 600f;

    public const float PERSON_MAX_NO_RIDE_TIME = 18 * 60f;

    /// <summary>
    /// 140 falls inside the 50 to 200 range of PERSON_SPAWN_MONEY_MIN and MAX below, so it lies
    /// above what some guests can start with and below what others can.
    /// </summary>
    public const float PERSON_MAX_MONEY_SPENT_AMOUNT = 140f;

    public const float PERSON_LEAVE_AFTER_TIRED_FOR_TIME = 7 * 60f;

    public const float PERSON_LEAVE_AFTER_ANGRY_FOR_TIME = 4 * 60f;

    public const float PERSONS_ATTRACTED_PER_EXCITEMENT_POINT = 80f;

    public const float PERSONS_ATTRACTED_PER_SHOP = 5f;

    public const float PERSONS_ATTRACTED_BY_TRACKED_RIDES_MULTIPLIER = 2f;

    // determines base hygiene decrease per food item eaten
    public const float PERSON_FOOD_TO_TOILET_CONVERSION = 0.2f;

    // determines base hygiene decrease per drink item eaten
    public const float PERSON_DRINK_TO_TOILET_CONVERSION = 0.4f;

    public const float PERSON_RIDE_INTENSITY_BRACKET_MIN_WIDTH = 0.15F;

    public const float PERSON_RIDE_INTENSITY_BRACKET_MAX_WIDTH = 0.4f;

    public const float PERSON_RIDE_INTENSITY_BRACKET_MAX_INCREASE = 0.075F;

    /// <summary>
    /// Means lie between 0.3 and 0.7, symmetric about 0.5; the standard deviation of 0.4 equals the
    /// maximum bracket width above.
    /// </summary>
    public const float PERSON_RIDE_INTENSITY_MEAN_MIN = 0.3F;

    public const float PERSON_RIDE_INTENSITY_MEAN_MAX = 0.7F;

    public const float PERSON_RIDE_INTENSITY_STD_DEV = 0.4f;

    public const float PERSON_RIDE_INSTANT_REJOIN_COOLDOWN = 120f;

    public const float PERSON_RIDE_INTENSITY_MATCH_REQUIRED = 0.4F;

    public const float VALUE_OF_EXCITEMENT = 16f;

    public const float PERSON_SPAWN_MONEY_MIN = 50f;

    public const float PERSON_SPAWN_MONEY_MAX = 200f;

    #endregion

    #region attractions

    public const int ATTRACTION_NEW_POPULARITY_BOOST_DURATION = 15 * 60;// 15 minutes

    // every level above 0 adds 10% to the total
    public const float EXTRA_RAISED_BUILDING_COSTS_PERCENTAGE_PER_LEVEL = 10f; // measured in percent

    // every level below 0 adds 20% to the total
    public const float EXTRA_BELOW_GROUND_BUILDING_COSTS_PERCENTAGE_PER_LEVEL = 20f; // measured in percent
    #endregion

    #region maintenance

    /// <summary>
    /// 45 * 60 is 2700 and 20 * 60 is 1200, so the old-ride interval is under half the new-ride
    /// one; the age threshold below is 4 * 60 * 60, or 14400.
    /// </summary>
    public const int ATTRACTION_MAINTENANCE_INTERVAL_REQUIRED_NEW = 45 * 60;

    public const int ATTRACTION_MAINTENANCE_INTERVAL_REQUIRED_OLD = 20 * 60;

    public const int ATTRACTION_MAINTENANCE_DURATION_UNTIL_OLD = 4 * 60 * 60;

    public const float ATTRACTION_CLOSED_MAINTENANCE = 0.1f;

    // 1 hour
    public const int ATTRACTION_BREAKDOWN_RATE = 1 * 60 * 60;

    // 15 minutes
    public const int ATTRACTION_NEW_CANT_BREAK_TIME = 15 * 60; 

    // 30 minutes
    public const int ATTRACTION_CRASH_DECAY_TIME = 30 * 60; 

    // xx% of ride must be covered by a thunderstom protection decorations
    public const float ATTRACTION_THUNDERSTORM_PROTECTION_COVERAGE_PERCENTAGE = 0.8f;

    #endregion

    #region calendar

    /// <summary>
    /// A month is 300, a week is 300 / 4 = 75 by integer division, and 48 weeks make 3600 per year;
    /// a month length not divisible by 4 would have its week truncated.
    /// </summary>
    public const int CALENDAR_SECONDS_PER_MONTH = 5 * 60;

    public const int CALENDAR_WEEKS_PER_YEAR = 48;

    public const int CALENDAR_SECONDS_PER_WEEK = CALENDAR_SECONDS_PER_MONTH / 4;

    #endregion
    #region refund

    /// <summary>
    /// The full-refund span of 300 is one ninth of the 2700 refund span, and 20f / 100f is float
    /// division, giving 0.2.
    /// </summary>
    public const int REFUND_FULL_TIMESPAN = 5 * 60;

    public const int REFUND_TIMESPAN = 45 * 60;

    public const float REFUND_MIN_PERCENTAGE = 20f / 100f;

    #endregion
    #region bankruptcy

    // 10 minute grace period until game over when bankrupt
    public const int BANKRUPTCY_COUNTDOWN_DURATION = 10 * 60;

    #endregion
    #region units to / from meters

    // converts world units to meters
    public const float UNITS_TO_METERS = 3f;

    // converts meters to world units
    public const float METERS_TO_UNITS = 1f / UNITS_TO_METERS;

    #endregion
    #region metric system of measurement

    // converts meters per second to kilometers per hour (metric)
    public const float MS_TO_KMH = 3.6f;

    // converts kilometers per hour (metric) to meters per second
    public const float KMH_TO_MS = 1f / MS_TO_KMH;

    // gravity in earth's gravitational field in meters per second squared
    public const float GRAVITY_EARTH = 9.81f;

    #endregion

    #region terraforming

    /// <summary>
    /// At 0.15 per changed corner, changing 20 corners costs 3.
    /// </summary>
    public const float TERRAFORMING_COST_PER_CHANGED_CORNER = 0.15f;

    #endregion

    #region debug

    /// <summary>
    /// Though it sits inside the constants region, this is a mutable static Vector2, so the scroll
    /// offset it holds is shared and outlives whatever UI writes it.
    /// </summary>
    public static Vector2 DEBUG_UI_SCROLLPOSITION = new Vector2(0f, 0f);

    #endregion

    #region water

    /// <summary>
    /// A small negative Y offset held as a const, so unlike the statics above it cannot be adjusted
    /// at runtime.
    /// </summary>
    public const float waterRenderOffsetY = -0.05f;
    #endregion

    #endregion
}
