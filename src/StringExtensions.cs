/// <summary>
/// A hash of a string that stays the same across runs and machines (string.GetHashCode may change
/// per process), for seeds and values compared between multiplayer clients.
/// </summary>
public static class StringExtensions
{
    public static int GetStableHashCode(this string text)
    {
        // FNV-1a over the UTF-16 characters.
        unchecked
        {
            uint hash = 2166136261;
            for (int i = 0; i < text.Length; i++)
            {
                hash = (hash ^ text[i]) * 16777619;
            }
            return (int)hash;
        }
    }
}
