/*
 * Base for a piece of game content on disk: it records the path, size, write time and source, plus
 * the content providers it is linked to, each with its own data record created on first request.
 * Deletion branches on the source. Built-in content is refused. External content is unsubscribed
 * from every linked provider. User-created content is removed from disk and, when Steam is
 * running, from Steam remote storage. The outcome is reported through a callback.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using UnityEngine;

public abstract class AbstractGameContent
{
	public enum ContentSource
	{
		BUILT_IN,
		USER_CREATED,
		EXTERNAL
	}

	public delegate void OnDeleteResultHandler(bool successful, string resultMessage);

	public string path = null;

	public long diskSize = 0L;

	public DateTime writeTime = DateTime.MinValue;

	public bool isValidFile = false;

	public AbstractGameContent.ContentSource contentSource = AbstractGameContent.ContentSource.EXTERNAL;

	protected List<IContentProvider> contentProviders = new List<IContentProvider>();

	private Dictionary<IContentProvider, ContentProviderData> contentProviderDataAssoc = new Dictionary<IContentProvider, ContentProviderData>();

	public abstract void onShare(IContentProvider contentProvider, ulong id);

	public abstract ulong getId(IContentProvider contentProvider);

	public abstract bool hasId(IContentProvider contentProvider);

	public abstract Texture2D getPreviewImage();

	public abstract string getName();

	public abstract string getDescription();

	/// <summary>
	/// Keeps the list free of duplicates; adding the same provider twice has no effect.
	/// </summary>
	public void addContentProvider(IContentProvider contentProvider)
	{
		if (!contentProviders.Contains(contentProvider))
		{
			contentProviders.Add(contentProvider);
		}
	}

	public void removeContentProvider(IContentProvider contentProvider)
	{
		contentProviders.Remove(contentProvider);
	}

	public ReadOnlyCollection<IContentProvider> getContentProviders()
	{
		return contentProviders.AsReadOnly();
	}

	/// <summary>
	/// Creates an empty record on first request, so later calls for the same provider get the same
	/// instance back.
	/// </summary>
	public ContentProviderData getContentProviderData(IContentProvider contentProvider)
	{
		if (!contentProviderDataAssoc.ContainsKey(contentProvider))
		{
			contentProviderDataAssoc.Add(contentProvider, new ContentProviderData());
		}
		return contentProviderDataAssoc[contentProvider];
	}

	public virtual void onRecreate(IContentProvider contentProvider)
	{
	}

	public virtual bool canBeDeleted()
	{
		return contentSource != AbstractGameContent.ContentSource.BUILT_IN;
	}

	public virtual void delete(OnDeleteResultHandler onDeleteResultHandler)
	{
		if (!canBeDeleted())
		{
			onDeleteResultHandler(successful: false, I18N.GetString("This can't be deleted."));
			return;
		}
		if (contentSource == AbstractGameContent.ContentSource.EXTERNAL)
		{
			// The handler fires once for each provider's unsubscribe result, so with several
			// providers it can be called several times.
			foreach (IContentProvider contentProvider in contentProviders)
			{
				contentProvider.unsubscribe(this, delegate(IContentProvider unsubscribedContentProvider, AbstractGameContent gameContent, bool successful, string resultMessage, ContentProviderFinishFlag finishFlag)
				{
					onDeleteResultHandler(successful, resultMessage);
				});
			}
			return;
		}
		if (contentSource == AbstractGameContent.ContentSource.USER_CREATED)
		{
			SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.DELETE, path);
			try
			{
				// A folder is removed with all of its contents; otherwise the path is treated as a
				// single file, and its bare file name is also deleted from Steam remote storage.
				if (Directory.Exists(path))
				{
					Directory.Delete(path, recursive: true);
				}
				else
				{
					File.Delete(path);
					if (SteamManager.Initialized)
					{
						SteamRemoteStorage.FileDelete(System.IO.Path.GetFileName(path));
					}
				}
				onDeleteResultHandler(successful: true, string.Empty);
				return;
			}
			catch (Exception ex)
			{
				onDeleteResultHandler(successful: false, I18N.GetString("Failed to delete."));
				Debug.LogError("Failed deleting game content: " + ex);
				return;
			}
		}
		onDeleteResultHandler(successful: false, I18N.GetString("This can't be deleted."));
	}
}
