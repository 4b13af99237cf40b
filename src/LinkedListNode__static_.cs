/// <summary>
/// Job interfaces exposing an item or subject, and long operations reporting when finished.
/// </summary>
public interface IItemJob
{
	SerializedMonoBehaviour item { get; }
}
public interface ILongDurationOperation
{
	bool isFinished();
}
public interface ISubjectJob
{
	BuildableObject subject { get; }
}
