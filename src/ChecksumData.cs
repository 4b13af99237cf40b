/// <summary>
/// Holds a set of checksums together with an array of stack trace strings.
/// </summary>
public class ChecksumData {
	public Checksums checksums;

	public string[] stacktraces;
}
