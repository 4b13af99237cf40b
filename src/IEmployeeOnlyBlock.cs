/// <summary>
/// Marks blocks that only employees may walk onto; guests may only step from them.
/// </summary>
public interface IEmployeeOnlyBlock
{
}
