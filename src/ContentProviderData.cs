using System.Collections.Generic;

/// <summary>
/// Values a content provider keeps about one piece of content, such as the id it was published
/// under, by key.
/// </summary>
public class ContentProviderData
{
	private readonly Dictionary<string, object> values = new Dictionary<string, object>();

	public void set(string key, object value)
	{
		values[key] = value;
	}

	/// <summary>
	/// The value under key, or default(T) when there is none of that type.
	/// </summary>
	public T get<T>(string key)
	{
		tryGet(key, out T value);
		return value;
	}

	public bool tryGet<T>(string key, out T value)
	{
		if (values.TryGetValue(key, out object stored) && stored is T typed)
		{
			value = typed;
			return true;
		}

		value = default(T);
		return false;
	}
}
