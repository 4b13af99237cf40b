/*
 * Manages the park's loan offers. It keeps eight banks, each with random generators for amount and
 * months, and a four-slot LoanPlan array that is serialized with the park. initialize builds the
 * banks, re-subscribes to existing plans, fills the slots when not deserialized and listens for
 * month changes. Every third month generateLoanPlans replaces inactive offers that have been shown
 * long enough. Plan state changes are forwarded as onActiveLoansChanged and replaced offers raise
 * onLoanPlansChanged, while mayTakeAnotherLoan limits active loans to maxLoans.
 */
using System;
using System.Linq;

public class LoanController : SerializedRawObject
{
    public delegate void OnLoanPlansChangedHandler();

    public delegate void OnActiveLoansChangedHandler();

    [Serialized] public LoanPlan[] loanPlans { get; private set; }

    [Serialized] public int totalLoansTaken { get; set; }

    [Serialized] public int totalLoansPayedBack { get; set; }

    public int maxLoans = 2;

    public event OnLoanPlansChangedHandler onLoanPlansChanged;

    public event OnActiveLoansChangedHandler onActiveLoansChanged;

    [Serialized] private int nextLoanPlanID;

    private Bank[] banks;


    /// <summary>
    /// Counts active plans on the controller reached through GameController's park, not on this
    /// instance's array directly.
    /// </summary>
    public int activeLoanCount => GameController.Instance.park.loanController.loanPlans.Count(l => l.isActive);


    public void initialize(Park park)
    {
        // Everything below, including the banks array that getBank and plan generation index into,
        // is set up only when both money and loans are enabled.
        if (!park.settings.moneyEnabled || !park.settings.loansEnabled)
        {
            return;
        }

        // A bank's position in this array equals the index passed to it, which plans store as
        // bankIndex and getBank and getLogo use for lookup.
        banks = new Bank[]
        {
            // Generator: interest, amount, months
            new Bank(0, I18N.GetString("Happy Co. Finance"), new NumberGenerator(0.001f, 14, 20, 0, 10), new NumberGenerator(1000, 8, 14, 0, 8), new NumberGenerator(1, 9, 36)),
            new Bank(1, I18N.GetString("Flathead Bank"), new NumberGenerator(0.001f, 9, 14, 0, 5), new NumberGenerator(1000, 3, 10, 0, 4), new NumberGenerator(1, 6, 24)),
            new Bank(2, I18N.GetString("East River Bank"), new NumberGenerator(0.001f, 10, 22, 0, 10), new NumberGenerator(1000, 5, 10, 0, 6), new NumberGenerator(1, 12, 24)),
            new Bank(3, I18N.GetString("Bank Forward"), new NumberGenerator(0.001f, 9, 16, 0, 5), new NumberGenerator(1000, 5, 11, 0, 6), new NumberGenerator(1, 10, 24)),
            new Bank(4, I18N.GetString("Bank Of Elmwood"), new NumberGenerator(0.001f, 16, 30, 0, 10), new NumberGenerator(1000, 6, 14, 0, 10), new NumberGenerator(1, 12, 30)),
            new Bank(5, I18N.GetString("Currie State Bank"), new NumberGenerator(0.001f, 10, 20, 0, 10), new NumberGenerator(1000, 5, 12, 0, 6), new NumberGenerator(1, 8, 24)),
            new Bank(6, I18N.GetString("Lake National Bank"), new NumberGenerator(0.001f, 10, 24, 0, 10), new NumberGenerator(1000, 5, 10, 0, 5), new NumberGenerator(1, 6, 24)),
            new Bank(7, I18N.GetString("Peoples State Bank Of Commerce"), new NumberGenerator(0.001f, 12, 18, 0, 10), new NumberGenerator(1000, 3, 10, 0, 5), new NumberGenerator(1, 8, 30))
        };

        // A loaded save keeps its plans; otherwise there are four empty slots, and a slot's index
        // serves as its level.
        if (loanPlans == null)
        {
            loanPlans = new LoanPlan[4];
        }

        // Hooks the state-change forwarding onto plans that already exist; null slots are skipped
        // inside initializePlan.
        foreach (LoanPlan loanPlan in loanPlans)
        {
            initializePlan(loanPlan);
        }

        // Without deserialization every slot is still null, so all four are filled here.
        if (!isDeserialized)
        {
            generateLoanPlans();
        }

        EventManager.Instance.OnMonthChanged += onMonthChanged;
    }

    private void onMonthChanged()
    {
        bool changed = false;

        // Only month values divisible by 3 (0, 3, 6, ...) trigger a refresh, and listeners hear
        // only about actual replacements.
        if (Calendar.getMonth() % 3 == 0)
        {
            changed = generateLoanPlans();
        }

        if (changed && onLoanPlansChanged != null)
        {
            onLoanPlansChanged.Invoke();
        }
    }

    public Bank getBank(int index)
    {
        // An out-of-range index falls back to the first bank instead of throwing.
        if (index < 0 || index >= banks.Length)
        {
            return banks[0];
        }

        return banks[index];
    }


    private Bank getRandomBank()
    {
        return banks[RandomGenerator.Instance().Range(0, banks.Length)];
    }


    private LoanPlan generatePlan(int level)
    {
        // The slot index is passed as level, so higher slots draw larger level-scaled amounts from
        // a randomly chosen bank.
        LoanPlan loan = getRandomBank().generatePlan(level);
        initializePlan(loan);
        return loan;
    }

    private void initializePlan(LoanPlan loanPlan)
    {
        if (loanPlan == null)
        {
            return;
        }

        // A new plan starts with id -1 and takes the next serialized counter value; loaded plans
        // keep their id.
        if (loanPlan.id < 0)
        {
            loanPlan.id = nextLoanPlanID;
            nextLoanPlanID++;
        }

        // Each plan's state change is passed on to this controller's onActiveLoansChanged
        // listeners.
        loanPlan.onLoanPlanStateChanged += () =>
        {
            if (onActiveLoansChanged != null)
            {
                onActiveLoansChanged.Invoke();
            }
        };
    }


    public bool mayTakeAnotherLoan()
    {
        return activeLoanCount < maxLoans;
    }

    public bool generateLoanPlans(bool force = false)
    {
        bool changed = false;

        for (int i = 0; i < loanPlans.Length; i++)
        {
            // A slot is replaced when forced, when empty, or when its plan is inactive and has
            // been shown for at least 300 times a factor from Range(2, 6) ParkTime units. A new
            // factor is drawn per slot on every check; with a factor of 3 the threshold is 900.
            // Active loans are only replaced when forced.
            if (force 
                || loanPlans[i] == null 
                || (!loanPlans[i].isActive && (loanPlans[i].isActive || ParkInfo.ParkTime - loanPlans[i].appearedTime >= 300 * RandomGenerator.Instance().Range(2, 6))) 
            )
            {
                loanPlans[i] = generatePlan(i);
                changed = true;
            }
        }

        if (changed)
        {
            // Sorting by amount reorders the slots, so a plan's position no longer matches the
            // level it was generated with. Look plans up by id.
            Array.Sort(loanPlans);
        }

        return changed;
    }

    public LoanPlan getLoanPlan(int loanPlanID)
    {
        foreach (LoanPlan plan in loanPlans)
        {
            // Every slot must hold a plan here. The search is linear by id because sorting moves
            // plans between slots.
            if (plan.id == loanPlanID)
            {
                return plan;
            }
        }

        return null;
    }


    public struct NumberGenerator
    {
        private int randomMin;
        private int randomMax;

        private int levelRandomMin;
        private int levelRandomMax;

        private float multiplier;

        public float generate(int level)
        {
            // Draws a level factor and a base value, then scales both. Example for Flathead's
            // amount, (1000, 3, 10, 0, 4): at level 2 with draws 3 and 5 the result is 1000 × (3 ×
            // 2 + 5) = 11000. Without level bounds the level term is zero times the level.
            return multiplier * (RandomGenerator.Instance().Range(levelRandomMin, levelRandomMax) * level + RandomGenerator.Instance().Range(randomMin, randomMax));
        }

        public NumberGenerator(float multiplier, int randomMin, int randomMax, int levelRandomMin = 0, int levelRandomMax = 0)
        {
            this.randomMin = randomMin;
            this.randomMax = randomMax;
            this.levelRandomMin = levelRandomMin;
            this.levelRandomMax = levelRandomMax;

            this.multiplier = multiplier;
        }
    }

    public struct Bank
    {
        private int bankIndex;

        private string name;

        //multiplying generators
        private NumberGenerator interest;
        private NumberGenerator amount;
        private NumberGenerator months;

        public Bank(int bankIndex, string name, NumberGenerator interest, NumberGenerator amount, NumberGenerator months)
        {
            this.bankIndex = bankIndex;
            this.name = name;

            this.interest = interest;
            this.amount = amount;
            this.months = months;
        }

        public LoanPlan generatePlan(int level)
        {
            // Interest depends on the amount: (amount / 1,000,000 × a random factor between 0.7
            // and 1) raised to 0.825 and rounded to 0.001. For 10000 that is 0.007 to 0.01 before
            // the power, giving about 0.017 to 0.022.
            float amt = amount.generate(level);

            LoanPlan plan = new LoanPlan
            {
                bankIndex = bankIndex,
                amount = amt,
                appearedTime = ParkInfo.ParkTime,
                interest = MathUtility.roundToNearest(UnityEngine.Mathf.Pow((amt / 1000000) * RandomGenerator.Instance().Range(0.7f, 1f), 0.825f), 0.001f),
                months = (int) months.generate(level),
                isActive = false
            };


            return plan;
        }
        
        public string getName()
        {
            return name;
        }

        public UnityEngine.Sprite getLogo()
        {
            // Logos are indexed by bank index; a bank without a matching logo yields null.
            if (bankIndex >= 0 && bankIndex < ScriptableSingleton<UIAssetManager>.Instance.bankLogos.Length)
            {
                return ScriptableSingleton<UIAssetManager>.Instance.bankLogos[bankIndex];
            }

            return null;
        }
    }
}
