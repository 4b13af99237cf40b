/*
 * Lets objects provide debug text and extract strings with their context and source.
 */
using System.Collections.Generic;

public interface IExtractDebugInfo
{
	string getDebugInfo();
}
public interface IExtractString
{
	IEnumerable<object> extractString();
}
public struct ExtractedString
{
	public string context;
	public string @string;
	public string source;
}
