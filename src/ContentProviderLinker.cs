using System.Collections.Generic;
using System.IO;

/// <summary>
/// Remembers which files of a folder were published to which content provider under which id, in
/// a cache file inside that folder, one "provider, tab, file name, tab, id" line per link. The
/// cache file is named after the folder ("SavegamesContentProviderLinks.cache"), so the caches of
/// different folders keep apart when synchronised by file name.
/// </summary>
public class ContentProviderLinker
{
	public readonly string file;

	private readonly Dictionary<string, ulong> ids = new Dictionary<string, ulong>();

	public ContentProviderLinker(string folderPath)
	{
		string folderName = System.IO.Path.GetFileName(folderPath.TrimEnd('/', '\\'));
		file = System.IO.Path.Combine(folderPath, folderName + "ContentProviderLinks.cache");
		if (!File.Exists(file))
			return;

		foreach (string line in File.ReadAllLines(file))
		{
			int split = line.LastIndexOf('\t');
			if (split > 0 && ulong.TryParse(line.Substring(split + 1), out ulong id))
				ids[line.Substring(0, split)] = id;
		}
	}

	private static string getKey(IContentProvider contentProvider, string fileName)
	{
		return contentProvider.getProviderIdentifier() + "\t" + fileName;
	}

	public void registerContentProviderId(IContentProvider contentProvider, string fileName, ulong id)
	{
		ids[getKey(contentProvider, fileName)] = id;
	}

	public void removeContentProviderId(IContentProvider contentProvider, string fileName)
	{
		ids.Remove(getKey(contentProvider, fileName));
	}

	/// <summary>
	/// 0 when the file was not published to that provider.
	/// </summary>
	public ulong getContentProviderId(IContentProvider contentProvider, string fileName)
	{
		ids.TryGetValue(getKey(contentProvider, fileName), out ulong id);
		return id;
	}

	public void writeCache()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, ulong> link in ids)
			lines.Add(link.Key + "\t" + link.Value);
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
		File.WriteAllLines(file, lines);
	}
}
