/// <summary>
/// What is handed to a content provider to share: the content, the description typed for it and
/// extra tags (the provider adds the tags the content implies itself).
/// </summary>
public class ContentProviderItem
{
	public readonly AbstractGameContent gameContent;
	public string description;
	public string[] tags;

	public ContentProviderItem(AbstractGameContent gameContent)
	{
		this.gameContent = gameContent;
	}
}
