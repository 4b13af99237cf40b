/*
 * Keeps the park's money, monthly ledgers and guest-based ratings. Every money change goes through
 * moneyTransaction, which adds the amount to the last entry of a list of per-month ledgers.
 * finishMonthlyTransactions closes that entry with the end-of-month balance, ratings and
 * population, then opens a new one once the calendar month has changed. Ratings are smoothed
 * values, refreshed on each week change from the current guests and attraction crashes, and
 * getOverallRating combines them. onStartPlayingPark hooks the week and guest events, and the Park
 * setter hooks park state changes so close and reopen times are recorded.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class ParkInfo : SerializedRawObject {
    /// <summary>
    /// Starts at 25000 in the constructor and changes only through moneyTransaction (which also
    /// records a ledger entry) or setMoney (which does not).
    /// </summary>
    [Serialized] public double money { get; private set; }

    //parkEntrance
    [Serialized] public float parkEntranceFee { get; private set; } = 1f;
    [Serialized] public float landTilePrice = 25f;
    public delegate void OnParkEntranceFeeChangedHandler(float oldFee, float newFee);
    /// <summary>
    /// Raised only by setParkEntranceFee, and only when the fee actually changes; handlers receive
    /// the old fee and then the new one.
    /// </summary>
    public event OnParkEntranceFeeChangedHandler OnParkEntranceFeeChanged;

    //guests
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int totalGuests { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int customersMissedLastMonth { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int customersMissedCurrentMonth { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int customersLastMonth { get; private set; }
    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int customersCurrentMonth { get; private set; }
    [Serialized, NonSerialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int guestsLeftCount;
    [Serialized] public int vouchersRedeemed;
    /// <summary>
    /// Created in onStartPlayingPark only if deserialization did not already supply one; it is
    /// initialized on every start either way.
    /// </summary>
    [Serialized] WagesPaymentProcessor wagesPaymentProcessor;
    
    //ratings
    [Serialized] private float ratingPriceSatisfaction = 0.5f;
    [Serialized] private float ratingExperiences = 0.5f;
    [Serialized] private float ratingDecoration = 0.5f;
    [Serialized] private float ratingCleanliness = 0.5f;
    [Serialized] private float ratingHappiness = 0.5f;
    [Serialized] private float ratingTiredness = 0.5f;
    [Serialized] private float ratingHunger = 0.5f;
    [Serialized] private float ratingThirst = 0.5f;
    /// <summary>
    /// 1 means no recent crashes; getOverallRating divides by this, and HasRecentCrashes is true
    /// whenever it differs from 1. It is not saved while it equals 1.
    /// </summary>
    [Serialized, DontSerializeIfValue(1f)] private float ratingRecentCrashes = 1f;
    /// <summary>
    /// A negative value means no sample yet: the first sample replaces it, later ones are blended
    /// in, and the public getters clamp it to 0.
    /// </summary>
    [Serialized] private float averageTimeInPark = -1f;
    [Serialized] private float averageMoneySpent = -1f;
    [Serialized] private float averageRidesVisited = -1f;
    [Serialized] private float averageFoodConsumed = -1f;

    /// <summary>
    /// -1 means the time is not recorded, and the field is then left out of the save.
    /// </summary>
    [Serialized, DontSerializeIfValue(-1)] private int lastClosedTime = -1;
    [Serialized, DontSerializeIfValue(-1)] private int lastReopenedTime = -1;

    //cycle
    private List<MonthlyTransactions> monthlyTransactions = new List<MonthlyTransactions>();
    /// <summary>
    /// Holds at most four ratings, oldest first.
    /// </summary>
    private List<Rating> recentParkRatings = new List<Rating>();

    /// <summary>
    /// Filled once in the constructor with localized names; the getters return "?" for anything not
    /// mapped.
    /// </summary>
    private readonly Dictionary<MonthlyTransactions.Transaction, string> transactionNameMappings = new Dictionary<MonthlyTransactions.Transaction, string>(MonthlyTransactions.TransactionComparer.Instance);
    private readonly Dictionary<MonthlyTransactions.Group, string> transactionGroupNameMappings = new Dictionary<MonthlyTransactions.Group, string>(MonthlyTransactions.GroupComparer.Instance);

    
    public ParkInfo() {
        this.money = 25000; // starting money
        
        // Seeds the ledger for the current calendar month, so moneyTransaction and
        // finishMonthlyTransactions can always read a last entry.
        this.monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));

        //Transaction names
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.FOOD,I18N.GetString("Food/Drinks"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.SOUVENIR,I18N.GetString("Souvenirs"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.SUPPLIES,I18N.GetString("Supplies"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.PARK_ADMISSION,I18N.GetString("Park Admissions"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.SHOP_ADMISSION,I18N.GetString("Shop Admissions"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.RIDE_ADMISSION,I18N.GetString("Ride Admissions"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.CONSTRUCTION,I18N.GetString("Construction"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.WAGES,I18N.GetString("Wages"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.LAND,I18N.GetString("Land"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.RIDE_MAINTENANCE,I18N.GetString("Ride Maintenance"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.LOAN,I18N.GetString("Loan"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.LOAN_FEES,I18N.GetString("Loan Fees"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.STAFF_TRAINING,I18N.GetString("Staff Training"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.ADVERTISING,I18N.GetString("Advertising"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.RESEARCH,I18N.GetString("Research"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.REWARD,I18N.GetString("Rewards"));
        this.transactionNameMappings.Add(MonthlyTransactions.Transaction.BUILDING_MAINTENANCE,I18N.GetString("Building Maintenance"));

        //Group names
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.SHOPS, I18N.GetString("Shops"));
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.RIDES, I18N.GetString("Rides"));
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.PARK, I18N.GetString("Park"));
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.OPERATING, I18N.GetString("Operating"));
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.OTHER, I18N.GetString("Other"));
        this.transactionGroupNameMappings.Add(MonthlyTransactions.Group.OVERALL,I18N.GetString("Overall"));

        // timeOfLastSave is static, so creating a ParkInfo resets the frozen editor clock to 0
        // until deserialize loads a saved time.
        timeOfLastSave = 0.0;
    }

    ~ParkInfo() {
        if (park != null) {
            park.OnStateChanged.mainThreadEvent -= this.onParkStateChanged;
        }
    }

    /// <summary>
    /// A move from OPENED or CLOSED into CLOSING records the close time and clears any reopen time.
    /// A move from CLOSING or CLOSED into OPENED records a reopen only if a close was recorded
    /// first. The current state is read from GameController.Instance.park, not from this.park.
    /// </summary>
    private void onParkStateChanged(Park.State previousState)
    {
        Park.State currentState = GameController.Instance.park.state;
        if ((previousState == Park.State.OPENED || previousState == Park.State.CLOSED) && currentState == Park.State.CLOSING)
        {
            lastClosedTime = ParkTime;
            lastReopenedTime = -1;
        }

        if ((previousState == Park.State.CLOSING || previousState == Park.State.CLOSED) && currentState == Park.State.OPENED && lastClosedTime != -1)
        {
            lastReopenedTime = ParkTime;
        }
    }

    /// <summary>
    /// Set from ParkTime each time onStartPlayingPark runs.
    /// </summary>
    public static int startPlayingParkTime { get; private set; }

    public static int ParkTime {
        // The cast truncates toward zero, so 123.9 becomes 123.
        get { return (int) (ParkTimeDouble); }
    }

    private static double timeOfLastSave;

    /// <summary>
    /// In the scenario editor, or while the park runs a BuildChallengeScenario, the clock stays at
    /// timeOfLastSave. Otherwise it reads the running ThreadTime.
    /// </summary>
    public static double ParkTimeDouble {
        get {
            if (GameController.Instance != null) {
                if (GameController.Instance.isInScenarioEditor || (GameController.Instance.park != null && GameController.Instance.park.scenario is BuildChallengeScenario)) {
                    return ParkInfo.timeOfLastSave; //! no time should pass in the scenario editor
                }
            }

            return ThreadTime.time;
        }
    }

    /// <summary>
    /// Raises the money and rating events right after subscribing, so listeners get the current
    /// values before any change happens.
    /// </summary>
    public void onStartPlayingPark() {
        startPlayingParkTime = ParkTime;

        EventManager.Instance.OnWeekChanged += OnWeekChangedHandler;
        EventManager.Instance.OnGuestEnteredPark += onGuestEntered;
        
        EventManager.Instance.RaiseOnMoneyChanged(this.money);
        EventManager.Instance.RaiseOnParkRatingChanged();

        if (this.wagesPaymentProcessor == null)
            this.wagesPaymentProcessor = new WagesPaymentProcessor();
        wagesPaymentProcessor.initialize();
    }

    /// <summary>
    /// Returns early while the last ledger still matches the calendar month, so extra calls within
    /// a month do nothing. Otherwise the old entry gets its final balance and ratings, and only
    /// then is the new month's entry appended.
    /// </summary>
    public void finishMonthlyTransactions() {
        MonthlyTransactions transactions = this.monthlyTransactions[this.monthlyTransactions.Count - 1];
        if (transactions.month == Calendar.getMonth() && transactions.year == Calendar.getYear())
        {
            return;
        }
        
        transactions.endOfMonthBalance = this.money;
        EventManager.Instance.RaiseOnProfitChanged(transactions.getProfit());
        EventManager.Instance.RaiseOnOperatingProfitChanged(transactions.getOperatingProfit());
        
        transactions.endOfMonthRatingPriceSatisfaction = this.RatingPriceSatisfaction;
        transactions.endOfMonthRatingExperiences = this.RatingExperiences;
        transactions.endOfMonthRatingDecoration = this.RatingDecoration;
        transactions.endOfMonthRatingCleanliness = this.RatingCleanliness;
        transactions.endOfMonthRatingHappiness = this.RatingHappiness;
        transactions.endOfMonthRatingTiredness = this.RatingTiredness;
        transactions.endOfMonthRatingHunger = this.RatingHunger;
        transactions.endOfMonthRatingThirst = this.RatingThirst;
        transactions.endOfMonthRatingOverall = getOverallRating();
        // The population comes from GameController's park, not from this.park.
        transactions.endOfMonthParkPopulation = GameController.Instance.park.getGuestCount();
        
        this.monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));

        // Rolls the monthly counters: for example, 12 missed customers this month become last
        // month's 12, and the current count restarts at 0.
        this.customersMissedLastMonth = this.customersMissedCurrentMonth;
        this.customersMissedCurrentMonth = 0;

        this.customersLastMonth = this.customersCurrentMonth;
        this.customersCurrentMonth = 0;

        EventManager.Instance.RaiseOnMonthlyTransactionsFinished();
    }

    public string getTransactionGroupName(MonthlyTransactions.Group group) {
        if (!this.transactionGroupNameMappings.ContainsKey(group)) {
            return "?";
        }
        return transactionGroupNameMappings[group];
    }
    
    public string getTransactionName(MonthlyTransactions.Transaction transaction) {
        if (!this.transactionNameMappings.ContainsKey(transaction)) {
            return "?";
        }
        return transactionNameMappings[transaction];
    }

    private void OnWeekChangedHandler(int newWeek) {
        triggerRecalculateCurrentRatings();
    }

    /// <summary>
    /// Here value is the cost as a positive number. With money 100, a cost of 150 leaves -50 and is
    /// refused, unless money is disabled in the park settings or the scenario editor is open. A
    /// cost of 0 is always allowed.
    /// </summary>
    public bool mayDoPurchase(float value)
    {
        return value == 0 || (this.money - value) >= 0 || !GameController.Instance.park.settings.moneyEnabled || GameController.Instance.isInScenarioEditor;
    }
    
    // transaction value is positive for income and negative for expenses
    public void moneyTransaction(float value, MonthlyTransactions.Transaction transactionType) {
        // In the scenario editor nothing happens at all: no money change, no ledger entry and no
        // events.
        if (GameController.Instance.isInScenarioEditor)
            return;

        // The lock keeps reading the current ledger, updating money and recording the entry
        // together for concurrent callers; the events are raised while the lock is still held.
        lock (this.monthlyTransactions) {
            MonthlyTransactions transactions =
                this.monthlyTransactions[this.monthlyTransactions.Count - 1];

            this.money += value;

			transactions.addTransaction(transactionType, value);

            EventManager.Instance.RaiseOnTransaction(value, transactionType);
            EventManager.Instance.RaiseOnMoneyChanged(this.money);
        }
    }

    /// <summary>
    /// Returns the live list itself, so callers see later changes and anything they modify changes
    /// the ledger.
    /// </summary>
    public List<MonthlyTransactions> getMonthlyTransactions() {
        return this.monthlyTransactions;
    }

    /// <summary>
    /// Exponential moving average weighted 0.05 toward the new value. For example, 0.5 blended with
    /// 1.0 gives 0.475 + 0.05 = 0.525. A NaN input is logged as an error.
    /// </summary>
    private void addToAverage(ref float average, float newValue) {
        if (float.IsNaN(newValue))
            Debug.LogError("Trying to add a NaN value to an average!");

        average = average * 0.95f + newValue * 0.05f;
    }

    /// <summary>
    /// The first sample replaces the sentinel: a first stay of 600 sets the average to 600, and a
    /// second of 400 then gives 600·0.95 + 400·0.05 = 590. The other three add methods work the
    /// same way.
    /// </summary>
    public void addTimeInParkToAverage(float timeInPark)
    {
        if (averageTimeInPark < 0)
        {
            averageTimeInPark = timeInPark;
            return;
        }
        addToAverage(ref averageTimeInPark, timeInPark);
    }
    
    public void addMoneySpentToAverage(float moneySpent)
    {
        if (averageMoneySpent < 0)
        {
            averageMoneySpent = moneySpent;
            return;
        }
        addToAverage(ref averageMoneySpent, moneySpent);
    }
    
    public void addRidesVisitedToAverage(float ridesVisited)
    {
        if (averageRidesVisited < 0)
        {
            averageRidesVisited = ridesVisited;
            return;
        }
        addToAverage(ref averageRidesVisited, ridesVisited);
    }

    public void addFoodConsumedToAverage(float foodConsumed) {
        if (averageFoodConsumed < 0) {
            averageFoodConsumed = foodConsumed;
            return;
        }
        addToAverage(ref averageFoodConsumed, foodConsumed);
    }

    public int VouchersRedeemed {
        get { return this.vouchersRedeemed; }
    }

    public float RatingPriceSatisfaction {
        get { return this.ratingPriceSatisfaction; }
    }

    public float RatingExperiences {
        get { return this.ratingExperiences; }
    }

    public float RatingDecoration {
        get {return this.ratingDecoration; }
    }
    
    public float RatingCleanliness {
        get { return this.ratingCleanliness; }
    }
    
    public float RatingHappiness {
        get { return this.ratingHappiness; }
    }

    public float RatingTiredness{
        get {return this.ratingTiredness; }
    }
    
    public float RatingHunger {
        get { return this.ratingHunger; }
    }
    
    public float RatingThirst {
        get { return this.ratingThirst; }
    }
    
    /// <summary>
    /// Clamps the -1 "no sample" sentinel to 0 for callers; the next three getters do the same.
    /// </summary>
    public float AverageTimeInPark {
        get { return Mathf.Max(0, this.averageTimeInPark); }
    }
    
    public float AverageMoneySpent {
        get { return Mathf.Max(0, this.averageMoneySpent); }
    }
    
    public float AverageRidesVisited {
        get { return Mathf.Max(0, this.averageRidesVisited); }
    }
    
    public float AverageFoodConsumed {
        get { return Mathf.Max(0, this.averageFoodConsumed); }
    }

    public int LastReopenedTime {
        get { return this.lastReopenedTime; }
    }

    public int LastCloseTime {
        get { return this.lastClosedTime; }
    }

    /// <summary>
    /// Any value other than exactly 1 counts, since rateRecentCrashes only adds to 1 when a crash
    /// is recent.
    /// </summary>
    public bool HasRecentCrashes {
        get { return this.ratingRecentCrashes != 1f; }
    }

    private Park park;

    /// <summary>
    /// Moves the state-change subscription from the previous park to the new one, so only one park
    /// ever calls onParkStateChanged.
    /// </summary>
    public Park Park {
        get {
            return this.park;
        }
        set
        {
            if (park != null) {
                park.OnStateChanged.mainThreadEvent -= this.onParkStateChanged;
            }
            
            park = value;
            park.OnStateChanged.mainThreadEvent += this.onParkStateChanged;
        }
    }

    /// <summary>
    /// Subscribed to the guest-entered event in onStartPlayingPark; counts both the lifetime total
    /// and this month's customers.
    /// </summary>
    public void onGuestEntered(Guest guest) {
        totalGuests++;
        customersCurrentMonth++;
    }
    
    public void incrementVoucherRedeemed() {
        vouchersRedeemed++;
    }
    
    public void addMissedCustomer() {
        this.customersMissedCurrentMonth++;
    }

    /// <summary>
    /// Setting the same fee is a no-op and raises no event.
    /// </summary>
    public void setParkEntranceFee(float parkEntranceFee) {
        if(this.parkEntranceFee == parkEntranceFee) return;
        float oldFee = this.parkEntranceFee;
        this.parkEntranceFee = parkEntranceFee;

        if(this.OnParkEntranceFeeChanged != null) {
            this.OnParkEntranceFeeChanged(oldFee, parkEntranceFee);
        }
    }

    /// <summary>
    /// Runs on every week change. Crashes are rated after the guest needs, and then a
    /// rating-changed event tells listeners to read the new values.
    /// </summary>
    void triggerRecalculateCurrentRatings() {
        rateGuestNeeds();
        rateRecentCrashes();
        EventManager.Instance.RaiseOnParkRatingChanged();
    }

    /// <summary>
    /// Resets only the eight guest-based ratings; the crash factor and the averages are left as
    /// they are.
    /// </summary>
    public void resetRatings() {
        ratingHappiness = 0.5f;
        ratingTiredness = 0.5f;
        ratingHunger = 0.5f;
        ratingThirst = 0.5f;
        ratingCleanliness = 0.5f;
        ratingDecoration = 0.5f;
        ratingExperiences = 0.5f;
        ratingPriceSatisfaction = 0.5f;
    }

    /// <summary>
    /// With fewer than 50 guests, six ratings are set to neutral 0.5, while experiences and price
    /// satisfaction keep their previous values. Otherwise it averages each need over all guests.
    /// </summary>
    void rateGuestNeeds() {
        int guestCount = GameController.Instance.park.getGuests().Count;
        if (guestCount < 50) {
            ratingHappiness = 0.5f;
            ratingTiredness = 0.5f;
            ratingHunger = 0.5f;
            ratingThirst = 0.5f;
            ratingCleanliness = 0.5f;
            ratingDecoration = 0.5f;
            return;
        }

        float happiness = 0;
        float tiredness = 0;
        float hunger = 0;
        float thirst = 0;
        float cleanliness = 0;
        float decoration = 0;
        float experiences = 0;
        float pricesatisfaction = 0;

        int countedForExperiences = 0;
        foreach (Guest guest in GameController.Instance.park.getGuests()) {
            happiness += guest.Happiness;

            // A need above its threshold counts as a full 1; below it, the value is scaled by
            // 0.65. So a tiredness of 0.7 adds 0.455, but 0.71 adds 1.
            if (guest.Tiredness > 0.7f) {
                tiredness += 1f;
            }
            else {
                tiredness += guest.Tiredness * 0.65f;
            }

            if (guest.Hunger > 0.75f) {
                hunger += 1f;
            }
            else {
                hunger += guest.Hunger * 0.65f;
            }
            
            if (guest.Thirst > 0.75f) {
                thirst += 1f;
            }
            else {
                thirst += guest.Thirst * 0.65f;
            }
            
            // Only guests who have been in the park longer than 300 count toward experiences and
            // price satisfaction; all guests count toward cleanliness and decoration.
            if (guest.getTimeSpentInPark() > 300) {
                countedForExperiences++;
                experiences += guest.getExperiencesRating();
                pricesatisfaction += guest.getPriceSatisfactionRating();
            }

            cleanliness += guest.getCleanlinessRating();
            decoration += guest.getDecorationRating();
        }

        // InverseLerp maps each average into 0..1 and clamps it. For example, an average happiness
        // of 0.55 gives (0.55-0.3)/0.5 = 0.5. Tiredness, hunger and thirst are inverted first: an
        // average tiredness of 0.3 becomes 0.7, which rates as (0.7-0.25)/0.55 ≈ 0.82.
        ratingHappiness = Mathf.InverseLerp(0.3f, 0.8f, happiness / guestCount);
        ratingTiredness = Mathf.InverseLerp(0.25f, 0.8f, 1f - tiredness / guestCount);
        ratingHunger = Mathf.InverseLerp(0.2f, 0.8f, 1f - hunger / guestCount);
        ratingThirst = Mathf.InverseLerp(0.2f, 0.8f, 1f - thirst / guestCount);
        // Cleanliness and decoration are replaced by the plain mean, not smoothed.
        ratingCleanliness = cleanliness / guestCount;
        ratingDecoration = decoration / guestCount;

        // Experiences and price satisfaction are blended into their running values through
        // addToAverage, and only when at least one guest qualified.
        if (countedForExperiences > 0) {
            float averageExperiences = experiences / countedForExperiences;
            float averagePricesatisfaction = pricesatisfaction / countedForExperiences;

            rateExperiences(averageExperiences);
            ratePriceSatisfaction(averagePricesatisfaction);
        }

    }

    /// <summary>
    /// Starts from 1 and adds, for each attraction, Lerp(0.75, 0, t), where t is the time since its
    /// last crash divided by 1800 and clamped. A crash just now adds 0.75, one 900 ago adds 0.375,
    /// and one 1800 or more ago adds nothing.
    /// </summary>
    void rateRecentCrashes() {
        ratingRecentCrashes = 1f;

        foreach (Attraction attraction in GameController.Instance.park.getAttractions()) {
            ratingRecentCrashes += Mathf.Lerp(0.75f, 0f, (ParkInfo.ParkTime - attraction.lastCrashTime) / 1800f);
        }
    }

    public void ratePriceSatisfaction(float rating) {
        addToAverage(ref this.ratingPriceSatisfaction, rating);
    }

    public void rateExperiences(float rating) {
        addToAverage(ref this.ratingExperiences, rating);
    }

    public void rateDecoration(float rating) {
        addToAverage(ref this.ratingDecoration, rating);
    }

    public void rateCleanliness(float rating) {
        addToAverage(ref this.ratingCleanliness, rating);
    }

    /// <summary>
    /// The weighted mean is divided by the crash factor. For example, a mean of 0.6 with one
    /// attraction that crashed just now gives 0.6 / 1.75 ≈ 0.34.
    /// </summary>
    public float getOverallRating() {
        return ParkInfo.calculateOverallRating(
            RatingPriceSatisfaction,
            RatingExperiences,
            ratingDecoration,
            ratingCleanliness,
            ratingHappiness,
            ratingTiredness,
            ratingHunger,
            ratingThirst
        ) / ratingRecentCrashes;
    }

    /// <summary>
    /// Weighted mean of the eight ratings using the Global weights; if all weights are equal, it is
    /// their plain average.
    /// </summary>
    public static float calculateOverallRating(float ratingPriceSatisfaction, float ratingExperiences, float ratingDecoration, float ratingCleanliness, float ratingHappiness, float ratingTiredness, float ratingHunger, float ratingThirst) {
        float totalRating = ratingPriceSatisfaction * Global.PARK_RATING_WEIGHT_PRICESATISFACTION;

        totalRating += ratingExperiences * Global.PARK_RATING_WEIGHT_EXPERIENCES;
        totalRating += ratingDecoration * Global.PARK_RATING_WEIGHT_DECORATION;
        totalRating += ratingCleanliness * Global.PARK_RATING_WEIGHT_CLEANLINESS;

        totalRating += ratingHappiness * Global.PARK_RATING_WEIGHT_HAPPINESS;
        totalRating += ratingTiredness * Global.PARK_RATING_WEIGHT_TIREDNESS;
        totalRating += ratingHunger * Global.PARK_RATING_WEIGHT_HUNGER;
        totalRating += ratingThirst * Global.PARK_RATING_WEIGHT_THIRST;

        return totalRating / (
            Global.PARK_RATING_WEIGHT_PRICESATISFACTION +
            Global.PARK_RATING_WEIGHT_EXPERIENCES +
            Global.PARK_RATING_WEIGHT_DECORATION +
            Global.PARK_RATING_WEIGHT_CLEANLINESS +

            Global.PARK_RATING_WEIGHT_HAPPINESS +
            Global.PARK_RATING_WEIGHT_TIREDNESS +
            Global.PARK_RATING_WEIGHT_HUNGER +
            Global.PARK_RATING_WEIGHT_THIRST);
    }

    /// <summary>
    /// Only the person's name, the prices rating and the experiences rating are stored. Adding a
    /// fifth entry drops the oldest one.
    /// </summary>
    public void addParkRatingThought(Person ratingPerson, float cleanlinessRating, float pricesRating, float experiencesRating, float decorationRating) {
        Rating rating = new Rating();
        rating.ratingPersonName = ratingPerson.getName();
        rating.pricesRating = pricesRating;
        rating.experiencesRating = experiencesRating;
        
        this.recentParkRatings.Add(rating);
        if (this.recentParkRatings.Count > 4)
            this.recentParkRatings.RemoveAt(0);

        EventManager.Instance.RaiseOnNewParkRating(rating);
    }

    public List<Rating> getRecentParkRatings() {
        return this.recentParkRatings;
    }

    /// <summary>
    /// Unlike moneyTransaction, this writes no ledger entry, but it still raises the money-changed
    /// event.
    /// </summary>
    public void setMoney(double money)
    {
        this.money = money;
        EventManager.Instance.RaiseOnMoneyChanged(money);
    }

    public override string getReferenceName()
    {
        return "ParkInfo";
    }

    /// <summary>
    /// "time" is written in every context, while the ledgers are saved only outside scenario
    /// context, as protobuf bytes encoded in Base64.
    /// </summary>
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        values.Add("time", ParkTimeDouble);

        if (!context.isContext(SerializationContext.Context.Scenario))
        {
            string transactionsString;
            using (MemoryStream stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, this.monthlyTransactions);
                stream.Flush();
                stream.Position = 0;
                transactionsString = Convert.ToBase64String(stream.ToArray());
            }

            values.Add("transactions", transactionsString);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        
        // The saved time may come back boxed as a double or as a long; the long is converted to
        // int before being stored.
        if(values["time"] is double)
            timeOfLastSave= (double)values["time"];
        else
            timeOfLastSave = (int)(long)values["time"];

        // Restarts ThreadTime from the saved time, so the running clock continues from there and
        // the frozen editor clock shows it as well.
        ThreadTime.reset(timeOfLastSave);

        // If no ledgers were saved, the list from the constructor stays, holding one entry for the
        // current month.
        if (!context.isContext(SerializationContext.Context.Scenario) && values.ContainsKey("transactions"))
        {
            using (MemoryStream stream =
                new MemoryStream(Convert.FromBase64String((string)values["transactions"])))
            {
                stream.Seek(0, SeekOrigin.Begin); //seek from the beginning of the stream
                this.monthlyTransactions = ProtoBuf.Serializer.Deserialize<List<MonthlyTransactions>>(stream);
            }
        }
    }
}

/// <summary>
/// One entry of the recent park ratings list, built by addParkRatingThought.
/// </summary>
public class Rating {
    public string ratingPersonName;
    public float pricesRating;
    public float experiencesRating;
}
