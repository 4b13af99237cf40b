/*
 * Defines a content provider that stores and unsubscribes game content and reports back through
 * one finish handler carrying the provider, the content, success, a message and a flag. Store
 * hands back a progress delegate.
 */
using UnityEngine;

public interface IContentProvider
{
	ContentProviderProgressReceiver store(ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler);

	void unsubscribe(AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler unsubscribeFinishedHandler);

	bool canShow(AbstractGameContent gameContent);

	void showOnline(AbstractGameContent gameContent);

	RectTransform getProviderSpecificInfoPanel();

	string getProviderName();

	Texture2D getProviderIcon();

	string getProviderIdentifier();
}
public enum ContentProviderFinishFlag
{
	NONE,
	NEED_RECREATE
}
/// <summary>
/// Returned by store; callers invoke it to read the store's current progress as a float.
/// </summary>
public delegate float ContentProviderProgressReceiver();

public delegate void ContentProviderTransactionFinishedHandler(IContentProvider contentProvider, AbstractGameContent gameContent, bool successful, string resultMessage, ContentProviderFinishFlag finishFlag);
