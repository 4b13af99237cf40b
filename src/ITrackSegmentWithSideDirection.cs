/// <summary>
/// Track segments that store and return an integer side direction.
/// </summary>
public interface ITrackSegmentWithSideDirection
{
	void setSideDirection(int sideDirection);

	int getSideDirection();
}
