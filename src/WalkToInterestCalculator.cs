/// <summary>
/// Contract that scores how interesting a Block is to a Person, with a per-person check on a new
/// block trigger.
/// </summary>
public interface WalkToInterestCalculator
{
  float calculateInterest(Block block, Person person);

  bool enforceTriggerOnReachNewBlock(Person person);
}
