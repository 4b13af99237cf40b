/// <summary>
/// Serializable file size in bytes and duration in seconds for an MP3 clip.
/// </summary>
public class MP3AudioClipData : SerializedRawObject
{
	[Serialized]
	public long fileSize { get; set; }

	[Serialized]
	public float duration { get; set; }
}
