/*
 * Records a guest using a cash machine. The description shows the machine's customised name, or
 * "?" when none is stored. No isEqualTo override, so any two entries of this type match.
 */
using UnityEngine;

public class UsedCashMachineExperience : Experience
{
    public UsedCashMachineExperience()
    {
    }

    public UsedCashMachineExperience(Vector3 position, CashMachine cashMachine) : base(position)
    {
        this.cashMachine = cashMachine;
    }

    public override string getDescription()
    {
        string text = "?";
        if (cashMachine != null)
        {
            text = cashMachine.getCustomizedColorizedName();
        }
        return I18N.GetString("Used {0}", new object[]
        {
            text
        });
    }

    [SerializedReference]
    public CashMachine cashMachine
    {
        get;
        private set;
    }
}
