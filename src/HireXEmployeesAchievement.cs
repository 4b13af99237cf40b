/// <summary>
/// Adds one to progress for every hire event, whatever the employee's type. It subscribes on
/// initialize and unsubscribes on deInitialize while EventManager exists.
/// </summary>
class HireXEmployeesAchievement : AbstractIntegerProgressableAchievement
{
    public HireXEmployeesAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnEmployeeHired += check;
    }

    private void check(Employee employee)
    {
        setProgress(progress + 1);
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnEmployeeHired -= check;
        }
    }
}
