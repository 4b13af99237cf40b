/*
 * Handles a guest at a cash machine: onReachNewBlock either turns the guest around, when no more
 * money is needed or the machine can't be used (60-second cooldown), or switches to this
 * behaviour. Initialize credits the machine's debitMoney once on a fresh start and faces the
 * machine. tick then counts a random 1–3 second timer down before turning the guest around.
 */
using UnityEngine;

//This is put as the current behaviour to use a normal cash machine that the guest is already at.
//This behaviour just stays at the center of the cash machine until some time has passed.
//Then the guest turns around.
public class UseCashMachineBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    
    /// <summary>
    /// Not serialized; Initialize finds it again from the current block.
    /// </summary>
    private CashMachine cashMachine;
    [Serialized] private float useTimer;

    protected override void Initialize(bool isDeserialized, SerializationContext serializationContext) {
        base.Initialize(isDeserialized, serializationContext);

        this.cashMachine = person.currentBlock as CashMachine;
        // If the block is not a cash machine, the guest goes back to roaming.
        if (!cashMachine.exists()) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        // Money is credited only on a fresh start, so loading a save does not pay out twice.
        if (!isDeserialized) {
            person.Money += cashMachine.debitMoney();
            person.neededMoreMoneyTimes = 0;

            person.setAnimationSpeedFromWalkingSpeed(0);
            person.currentRotation = Quaternion.LookRotation(this.cashMachine.centerPosition - person.currentPosition);
            this.person.experienceLog.addExperience(new UsedCashMachineExperience(person.interpolatedPosition, cashMachine));
            useTimer = RandomGenerator.Instance().Range(1f, 3f);
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);
        useTimer -= deltaTime;
        // Once the timer drops below zero, the guest turns away; the interval of 50 ticks controls
        // how often this check runs.
        if(useTimer < 0) {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
        }
    }

    public float calculateInterest(Block block, Person person) {
        CashMachine cashMachine = block as CashMachine;
        if (!cashMachine.exists()) {
            return 0;
        }
        if (!cashMachine.canBeUsed()) {
            return 0;
        }
        if (person.hasCooldownOn(cashMachine)) {
            return 0;
        }
        // Guests who want to leave the park are not drawn to cash machines.
        if(person is Guest && (person as Guest).wantsToLeave) {
            return 0;
        }
        return cashMachine.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        return person.currentBlock is CashMachine;
    }

    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            if(person.calculateNeedForMoreMoney() <= 0) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            } else {
                CashMachine cashMachine = (person.currentBlock as CashMachine);
                if(!cashMachine.canBeUsed()) {
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    person.setCooldownOn(cashMachine, 60);
                    return;
                }
                person.instantlyChangeBehaviour<UseCashMachineBehaviour>();
            }
        }
    }

    public override int getTickInterval() {
        return 50;
    }

    public override string getDescription() {
        if (cashMachine.exists()) {
            return I18N.GetString("Using {0}", cashMachine.getCustomizedColorizedName());
        } else {
            return base.getDescription();
        }
    }
}
