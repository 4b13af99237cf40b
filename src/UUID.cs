using System.Text;

/// <summary>
/// Short random identifiers of letters and digits, drawn from the given random state so that
/// synchronized states give every player the same identifier.
/// </summary>
public static class UUID
{
	private const string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

	public static string generate(RandomState randomState, int length)
	{
		StringBuilder builder = new StringBuilder(length);
		for (int i = 0; i < length; i++)
		{
			builder.Append(characters[randomState.Range(0, characters.Length)]);
		}
		return builder.ToString();
	}
}
