/// <summary>
/// Base for jobs that only the stored person can take, compared with the employee using ==.
/// </summary>
public abstract class SpecificPersonJob : Job
{
    [SerializedReference] protected Person person;

    public SpecificPersonJob()
    {
    }

    public SpecificPersonJob(Person person)
    {
        this.person = person;
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        return employee == person;
    }
}
