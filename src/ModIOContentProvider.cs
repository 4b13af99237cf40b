/*
 * Mirrors installed mod.io mods into the game's content list, removes content whose mods
 * disappear, and uploads local content as new or updated mod.io mods. The constructor wires a
 * subscription pull and the browser-closed event to updateInstalledMods, which compares the
 * installed mods against knownModIDs. store creates an UploadHandler, first asking for a login if
 * the token is not valid. The handler stages files in a temp folder, submits the mod profile, then
 * chains dependency and binary requests through a RequestRunner queue that moves on only when a
 * request succeeds. onFinished deletes the temp folder and reports the result to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Parkitect.UI.ContentProvider;
using ModIO;
using NiceIO;
using Parkitect.UI;
using ModIO.API;


/// <summary>
/// knownModIDs is the state shared by every refresh; it is how a later refresh knows which mods are
/// new and which have vanished.
/// </summary>
public class ModIOContentProvider : IContentProvider
{
	public ModIOContentProvider()
	{
		// A refresh caused by the startup subscription pull never triggers install notifications;
		// only the browser-closed refresh below does.
		UserAccountManagement.PullSubscriptionChanges(delegate(List<ModProfile> list)
		{
			this.updateInstalledMods(false);
		}, delegate(global::ModIO.WebRequestError error)
		{
			Debug.LogError("Failed pulling mod.io subscription changes: " + error.errorMessage);
		});
		ContentProviderManager.Instance.OnModIOBrowserClosed += delegate()
		{
			this.updateInstalledMods(true);
		};
	}

	/// <summary>
	/// Starts a coroutine on the manager that downloads the subscribed mods, then refreshes the
	/// installed content when it completes.
	/// </summary>
	private void downloadAndUpdateMods(bool triggerNotifications)
	{
		ContentProviderManager.Instance.StartCoroutine(ModIO.ModManager.DownloadAndUpdateMods_Coroutine(LocalUser.SubscribedModIds, delegate
		{
			this.updateInstalledMods(triggerNotifications);
		}));
	}

	private void updateInstalledMods(bool triggerNotifications)
	{
		// This is a snapshot taken before the query. Each id the callback finds installed is
		// removed from it, so whatever is left is treated as uninstalled.
		HashSet<int> uninstalledModIds = new HashSet<int>(this.knownModIDs);
		ModIO.ModManager.QueryInstalledMods(null, delegate(IList<KeyValuePair<ModfileIdPair, string>> installedMods)
		{
			foreach (KeyValuePair<ModfileIdPair, string> keyValuePair in installedMods)
			{
				// Notifications are raised only for ids not already known. For example, if
				// knownModIDs is {5} and the installed mods are {5, 7}, mod 7 notifies and mod 5
				// is registered again silently. Afterwards knownModIDs is {5, 7}.
				this.registerModsFromPath(keyValuePair.Key.modId, keyValuePair.Value, triggerNotifications && !this.knownModIDs.Contains(keyValuePair.Key.modId));
				this.knownModIDs.Add(keyValuePair.Key.modId);
				uninstalledModIds.Remove(keyValuePair.Key.modId);
			}
		});
		// This loop runs right after QueryInstalledMods returns, so only ids the callback has
		// already removed by then are kept.
		foreach (int id in uninstalledModIds)
		{
			// The int mod id is widened through long to the ulong id the manager uses.
			ContentProviderManager.Instance.removeGameContent(this, (ulong)((long)id));
			this.knownModIDs.Remove(id);
		}
	}

	private void registerModsFromPath(int modId, string modFolderPath, bool installNotifications)
	{
		// Every file under the mod folder, searched recursively, is offered to the manager. Files
		// it does not accept return null and are skipped.
		foreach (NPath path in new NPath(modFolderPath).Files(true))
		{
			AbstractGameContent abstractGameContent = ContentProviderManager.Instance.addGameContent(this, path.ToString(), installNotifications);
			if (abstractGameContent != null)
			{
				// The mod id stored here under the published-file key lets getId, canShow and
				// unsubscribe map the content back to its mod.
				abstractGameContent.getContentProviderData(this).set("ModIOContentProvider_publishedFileID", modId);
			}
		}
	}

	/// <summary>
	/// Returns straight away. The actual upload runs either now or after a successful login, and
	/// its outcome arrives only through storeFinishedHandler.
	/// </summary>
	public ContentProviderProgressReceiver store(ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler)
	{
		if (!LocalUser.isLoaded)
		{
			LocalUser.Load(null);
		}
		ModIOContentProvider.UploadHandler uploadHandler = new ModIOContentProvider.UploadHandler(this, contentProviderItem, storeFinishedHandler);
		// Without a valid token the upload is deferred to the login window's OnLoggedIn event.
		// Cancelling the login reports failure and never starts the handler.
		if (LocalUser.AuthenticationState != ModIO.AuthenticationState.ValidToken)
		{
			ModIOLoginWindow modIOLoginWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ModIOLoginWindow>(ScriptableSingleton<UIAssetManager>.Instance.modIOLoginWindowGO, null);
			modIOLoginWindow.OnLoggedIn += delegate()
			{
				uploadHandler.execute();
			};
			modIOLoginWindow.OnCancelled += delegate()
			{
				storeFinishedHandler(this, contentProviderItem.gameContent, false, I18N.GetString("Failed to upload item - you need to log in first."), ContentProviderFinishFlag.NONE);
			};
		}
		else
		{
			uploadHandler.execute();
		}
		// The progress receiver always reports 0, so callers get no upload progress from this
		// provider.
		return new ContentProviderProgressReceiver(this.uploadProgressReceiver);
	}

	private float uploadProgressReceiver()
	{
		return 0f;
	}

	/// <summary>
	/// The subscription is dropped first, then the local files are uninstalled. The handler's
	/// success flag reflects only the uninstall result.
	/// </summary>
	public void unsubscribe(AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler unsubscribeFinishedHandler)
	{
		UserAccountManagement.UnsubscribeFromMod((int)gameContent.getId(this));
		ModIO.ModManager.UninstallMod((int)gameContent.getId(this), delegate(bool success)
		{
			if (success)
			{
				unsubscribeFinishedHandler(this, gameContent, success, I18N.GetString("Successfully unsubscribed."), ContentProviderFinishFlag.NONE);
				return;
			}
			unsubscribeFinishedHandler(this, gameContent, success, I18N.GetString("Failed unsubscribing."), ContentProviderFinishFlag.NONE);
		});
	}

	/// <summary>
	/// Only content that carries an id from this provider can be shown.
	/// </summary>
	public bool canShow(AbstractGameContent gameContent)
	{
		return gameContent.hasId(this);
	}

	public void showOnline(AbstractGameContent gameContent)
	{
	}

	public RectTransform getProviderSpecificInfoPanel()
	{
		return null;
	}

	public string getProviderName()
	{
		return "mod.io";
	}

	public Texture2D getProviderIcon()
	{
		return ScriptableSingleton<UIAssetManager>.Instance.modIOProviderIcon;
	}

	public string getProviderIdentifier()
	{
		return "mod_io";
	}

	/// <summary>
	/// The same key appears as a literal where ids are stored after registering and after a new
	/// upload.
	/// </summary>
	public const string contentProviderDataPublishedFileID = "ModIOContentProvider_publishedFileID";

	private HashSet<int> knownModIDs = new HashSet<int>();

	/// <summary>
	/// Holds the state for a single store call. A new instance is created for each upload, so the
	/// temp folder and dependency list are never shared between uploads.
	/// </summary>
	private class UploadHandler
	{
		public UploadHandler(ModIOContentProvider contentProvider, ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler)
		{
			this.contentProvider = contentProvider;
			this.contentProviderItem = contentProviderItem;
			this.storeFinishedHandler = storeFinishedHandler;
		}

		public void execute()
		{
			// Content that already has an id from this provider is treated as an update of that
			// mod rather than a new submission.
			if (this.contentProviderItem.gameContent.hasId(this.contentProvider))
			{
				this.upload(true);
				return;
			}
			this.upload(false);
		}

		private void upload(bool isUpdate)
		{
			NPath contentPath = new NPath(this.contentProviderItem.gameContent.path);
			// The GUID makes the folder name unique. The layout is temp/content/<original file
			// name> for the binary and temp/<name>.png for the logo.
			this.tempFolderPath = NPath.CreateTempDirectory("Parkitect_modio_upload_" + Guid.NewGuid().ToString(), Array.Empty<string>());
			NPath tempFolderContentPath = this.tempFolderPath.Combine(new string[]
			{
				"content"
			});
			NPath path = this.tempFolderPath.Combine(new string[]
			{
				contentPath.FileNameWithoutExtension + ".png"
			});
			NPath tempContentPath = tempFolderContentPath.Combine(new string[]
			{
				contentPath.FileName
			});
			try
			{
				this.tempFolderPath.CreateDirectory();
				tempFolderContentPath.CreateDirectory();
				Texture2D previewImage = this.contentProviderItem.gameContent.getPreviewImage();
				if (previewImage != null)
				{
					byte[] pngBytes = null;
					Texture2D modIOBorderBackground = ScriptableSingleton<UIAssetManager>.Instance.modIOBorderBackground;
					Texture2D modIOBorderForeground = ScriptableSingleton<UIAssetManager>.Instance.modIOBorderForeground;
					// Framing happens only when the preview is smaller than the background in
					// either dimension; otherwise the preview is encoded as it is.
					if (previewImage.width < modIOBorderBackground.width || previewImage.height < modIOBorderBackground.height)
					{
						Texture2D framedPreview = new Texture2D(modIOBorderBackground.width, modIOBorderBackground.height);
						framedPreview.SetPixels(modIOBorderBackground.GetPixels());
						// Centres the preview on the background. For example, a 512x288 background
						// and a 256x144 preview give offsetX = 256 - 128 = 128 and offsetY = 144 -
						// 72 = 72.
						int offsetX = Mathf.Max(0, modIOBorderBackground.width / 2 - previewImage.width / 2);
						int offsetY = Mathf.Max(0, modIOBorderBackground.height / 2 - previewImage.height / 2);
						Color frameColor = new Color(0.49019608f, 0.5568628f, 0.69411767f);
						// Fills a rectangle 2 pixels larger than the preview on every side with
						// the frame colour, clamped to the texture. The preview then covers its
						// inner part, which leaves a 2-pixel border.
						for (int i = Mathf.Max(0, offsetX - 2); i < Mathf.Min(framedPreview.width, offsetX + previewImage.width + 2); i++)
						{
							for (int j = Mathf.Max(0, offsetY - 2); j < Mathf.Min(framedPreview.height, offsetY + previewImage.height + 2); j++)
							{
								framedPreview.SetPixel(i, j, frameColor);
							}
						}
						// Copies the preview pixels on top of the frame, clipping any that fall
						// past the background's right or top edge.
						for (int k = 0; k < previewImage.width; k++)
						{
							int pixelX = offsetX + k;
							if (pixelX < modIOBorderBackground.width)
							{
								for (int l = 0; l < previewImage.height; l++)
								{
									int pixelY = offsetY + l;
									if (pixelY >= modIOBorderBackground.height)
									{
										break;
									}
									framedPreview.SetPixel(pixelX, pixelY, previewImage.GetPixel(k, l));
								}
							}
						}
						// The foreground overlay is blended over every pixel using its own alpha,
						// so fully transparent overlay pixels leave the framed image unchanged.
						for (int m = 0; m < framedPreview.width; m++)
						{
							for (int n = 0; n < framedPreview.height; n++)
							{
								Color pixel = modIOBorderForeground.GetPixel(m, n);
								framedPreview.SetPixel(m, n, Color.Lerp(framedPreview.GetPixel(m, n), pixel, pixel.a));
							}
						}
						pngBytes = framedPreview.EncodeToPNG();
						// The framed texture is only needed for encoding and is destroyed once the
						// PNG bytes exist.
						UnityEngine.Object.Destroy(framedPreview);
					}
					else
					{
						pngBytes = previewImage.EncodeToPNG();
					}
					if (pngBytes != null)
					{
						File.WriteAllBytes(path, pngBytes);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.ToString());
				this.onFinished(false, I18N.GetString("Failed accessing data on disk."), ContentProviderFinishFlag.NONE);
				return;
			}
			EditableModProfile editableModProfile = new EditableModProfile();
			// Name and summary are set and marked dirty only for new mods, so an update leaves the
			// existing name and summary on mod.io as they are.
			if (!isUpdate)
			{
				editableModProfile.name.value = this.contentProviderItem.gameContent.getName();
				editableModProfile.name.isDirty = true;
				editableModProfile.summary.value = this.contentProviderItem.description;
				editableModProfile.summary.isDirty = true;
				if (string.IsNullOrEmpty(editableModProfile.summary.value))
				{
					// An empty description becomes the placeholder text. This runs after isDirty
					// is set, so the placeholder is still submitted.
					editableModProfile.summary.value = "No description";
				}
			}
			// The logo always points at the staged PNG path in the temp folder.
			editableModProfile.logoLocator.value = new ImageLocatorData
			{
				url = path
			};
			editableModProfile.logoLocator.isDirty = true;
			editableModProfile.tags.value = ContentProviderHelper.getTags(this.contentProviderItem).ToArray<string>();
			editableModProfile.tags.isDirty = true;
			List<MetadataKVP> metadata = new List<MetadataKVP>();
			// Each key-value tag becomes one metadata entry, in the order the helper returns them.
			foreach (ValueTuple<string, string> valueTuple in ContentProviderHelper.getKeyValueTags(this.contentProviderItem))
			{
				string tagKey = valueTuple.Item1;
				string tagValue = valueTuple.Item2;
				metadata.Add(new MetadataKVP
				{
					key = tagKey,
					value = tagValue
				});
			}
			editableModProfile.metadataKVPs.value = metadata.ToArray();
			editableModProfile.metadataKVPs.isDirty = true;
			// Dependencies are gathered only from savegame and blueprint headers. Only contained
			// mods that carry an id under this provider's identifier count, and each id is
			// narrowed from ulong to int.
			this.modDependencies = new List<int>();
			if (this.contentProviderItem.gameContent is SavegameFile || this.contentProviderItem.gameContent is BlueprintFile)
			{
				FileHeader fileHeader = null;
				if (this.contentProviderItem.gameContent is SavegameFile)
				{
					fileHeader = (this.contentProviderItem.gameContent as SavegameFile).savegameHeader;
				}
				else if (this.contentProviderItem.gameContent is BlueprintFile)
				{
					fileHeader = (this.contentProviderItem.gameContent as BlueprintFile).blueprintHeader;
				}
				if (fileHeader.containsMods())
				{
					foreach (FileHeader.ActiveModEntry activeModEntry in fileHeader.getContainedMods())
					{
						if (activeModEntry.contentProviderIds.ContainsKey(this.contentProvider.getProviderIdentifier()))
						{
							ulong providerModId = activeModEntry.contentProviderIds[this.contentProvider.getProviderIdentifier()];
							this.modDependencies.Add((int)providerModId);
						}
					}
				}
			}
			if (isUpdate)
			{
				// Updates the existing mod by its stored id. The content file is copied into the
				// staging folder only after the profile change is accepted.
				ModIO.ModManager.SubmitModChanges((int)this.contentProviderItem.gameContent.getId(this.contentProvider), editableModProfile, delegate(ModProfile profile)
				{
					try
					{
						contentPath.Copy(tempContentPath);
					}
					catch (Exception ex2)
					{
						Debug.LogError(ex2.ToString());
						this.onFinished(false, I18N.GetString("Failed accessing data on disk."), ContentProviderFinishFlag.NONE);
						return;
					}
					// The queue starts with two requests: fetch dependencies, then upload the
					// binary. Add and delete requests are enqueued later, by the fetch callback,
					// so they run after the binary upload.
					ModIOContentProvider.UploadHandler.RequestRunner requestRunner = new ModIOContentProvider.UploadHandler.RequestRunner();
					requestRunner.addRequest(delegate
					{
					APIClient.GetAllModDependencies(profile.id, RequestFilter.None, new APIPaginationParameters(), delegate(RequestPage<ModDependency> page)
					{
						// Computes the difference from the fetched page. For example, if the
						// wanted ids are {3, 4} and mod.io lists {4, 9}, then added is {3} and
						// removed is {9}. Only the items of the returned page are compared.
						List<int> addedDependencies = new List<int>(this.modDependencies);
						List<int> removedDependencies = new List<int>();
						foreach (ModDependency modDependency in page.items)
						{
							if (!addedDependencies.Remove((int)modDependency.modId))
							{
								removedDependencies.Add((int)modDependency.modId);
							}
						}
						if (addedDependencies.Count > 0)
						{
							requestRunner.addRequest(delegate
							{
								AddModDependenciesParameters addModDependenciesParameters = new AddModDependenciesParameters();
								addModDependenciesParameters.dependencies = addedDependencies.ToArray();
								APIClient.AddModDependencies(profile.id, addModDependenciesParameters, delegate(APIMessage message)
								{
									requestRunner.onRequestSuccess();
								}, delegate(WebRequestError error)
								{
									requestRunner.onRequestFailed(error.displayMessage);
								});
							});
						}
						if (removedDependencies.Count > 0)
						{
							requestRunner.addRequest(delegate
							{
								DeleteModDependenciesParameters deleteModDependenciesParameters = new DeleteModDependenciesParameters();
								deleteModDependenciesParameters.dependencies = removedDependencies.ToArray();
								APIClient.DeleteModDependencies(profile.id, deleteModDependenciesParameters, delegate()
								{
									requestRunner.onRequestSuccess();
								}, delegate(WebRequestError error)
								{
									requestRunner.onRequestFailed(error.displayMessage);
								});
							});
						}
						// Advances the runner only after any follow-up requests have been
						// enqueued, so they join the queue before the runner empties.
						requestRunner.onRequestSuccess();
					}, delegate(WebRequestError error)
					{
						requestRunner.onRequestFailed(error.displayMessage);
					});
					});
					requestRunner.addRequest(delegate
					{
						EditableModfile editableModfile = new EditableModfile();
						ModIO.ModManager.UploadModBinaryDirectory(profile.id, editableModfile, tempFolderContentPath, true, delegate(Modfile modfile)
						{
							requestRunner.onRequestSuccess();
						}, delegate(WebRequestError error)
						{
							requestRunner.onRequestFailed(error.errorMessage);
						});
					});
					requestRunner.OnSuccess += delegate()
					{
						this.onFinished(true, I18N.GetString("Upload successful."), ContentProviderFinishFlag.NONE);
					};
					requestRunner.OnFailed += delegate(string errorMessage)
					{
						Debug.LogError(errorMessage);
						this.onFinished(false, errorMessage, ContentProviderFinishFlag.NONE);
					};
					requestRunner.start();
				}, delegate(WebRequestError error)
				{
					ContentProviderFinishFlag contentProviderFinishFlag = ContentProviderFinishFlag.NONE;
					// This specific error reference maps to the NEED_RECREATE flag, which tells
					// the caller the item must be created again rather than updated.
					if (error.errorReference == 14000)
					{
						contentProviderFinishFlag = ContentProviderFinishFlag.NEED_RECREATE;
					}
					Debug.LogError("Error when trying to change an item on mod.io: " + error.errorMessage);
					this.onFinished(false, error.displayMessage, contentProviderFinishFlag);
				});
				return;
			}
			ModIO.ModManager.SubmitNewMod(editableModProfile, delegate(ModProfile profile)
			{
				// The new mod id is recorded on the content and reported through onShare before
				// the copy. A failure after this point still leaves the content linked to the new
				// mod.
				this.contentProviderItem.gameContent.getContentProviderData(this.contentProvider).set("ModIOContentProvider_publishedFileID", profile.id);
				this.contentProviderItem.gameContent.onShare(this.contentProvider, (ulong)((long)profile.id));
				try
				{
					contentPath.Copy(tempContentPath);
				}
				catch (Exception ex2)
				{
					Debug.LogError(ex2.ToString());
					this.onFinished(false, I18N.GetString("Failed accessing data on disk."), ContentProviderFinishFlag.NONE);
					return;
				}
				ModIOContentProvider.UploadHandler.RequestRunner requestRunner = new ModIOContentProvider.UploadHandler.RequestRunner();
				// A dependency request is queued only when the header listed mods from this
				// provider. The binary upload is always queued after it.
				if (this.modDependencies.Count > 0)
				{
					requestRunner.addRequest(delegate
					{
						AddModDependenciesParameters addModDependenciesParameters = new AddModDependenciesParameters();
						addModDependenciesParameters.dependencies = this.modDependencies.ToArray();
						APIClient.AddModDependencies(profile.id, addModDependenciesParameters, delegate(APIMessage message)
						{
							requestRunner.onRequestSuccess();
						}, delegate(WebRequestError error)
						{
							requestRunner.onRequestFailed(error.errorMessage);
						});
					});
				}
				requestRunner.addRequest(delegate
				{
					EditableModfile editableModfile = new EditableModfile();
					ModIO.ModManager.UploadModBinaryDirectory(profile.id, editableModfile, tempFolderContentPath, true, delegate(Modfile modfile)
					{
						requestRunner.onRequestSuccess();
					}, delegate(WebRequestError error)
					{
						requestRunner.onRequestFailed(error.errorMessage);
					});
				});
				requestRunner.OnSuccess += delegate()
				{
					this.onFinished(true, I18N.GetString("Upload successful."), ContentProviderFinishFlag.NONE);
				};
				requestRunner.OnFailed += delegate(string errorMessage)
				{
					Debug.LogError(errorMessage);
					this.onFinished(false, errorMessage, ContentProviderFinishFlag.NONE);
				};
				requestRunner.start();
			}, delegate(WebRequestError error)
			{
				Debug.LogError("Error when trying to upload an item to mod.io: " + error.errorMessage);
				this.onFinished(false, error.displayMessage, ContentProviderFinishFlag.NONE);
			});
		}

		/// <summary>
		/// Called on every path that ends the upload, whether it succeeds or fails, so the temp
		/// folder is cleaned up before the caller hears the result. A missing temp folder is
		/// skipped.
		/// </summary>
		private void onFinished(bool success, string message, ContentProviderFinishFlag finishFlag = ContentProviderFinishFlag.NONE)
		{
			NPath npath = this.tempFolderPath;
			if (npath != null)
			{
				npath.DeleteIfExists(DeleteMode.Normal);
			}
			this.storeFinishedHandler(this.contentProvider, this.contentProviderItem.gameContent, success, message, finishFlag);
		}

		private ContentProviderItem contentProviderItem;

		private ContentProviderTransactionFinishedHandler storeFinishedHandler;

		private ModIOContentProvider contentProvider;

		private NPath tempFolderPath;

		private List<int> modDependencies;

		/// <summary>
		/// Runs queued requests one at a time in FIFO order. Each request must finish by calling
		/// either onRequestSuccess or onRequestFailed; otherwise the chain stalls and no event
		/// fires.
		/// </summary>
		private class RequestRunner
		{
			public event ModIOContentProvider.UploadHandler.RequestRunner.OnSuccessHandler OnSuccess;

			public event ModIOContentProvider.UploadHandler.RequestRunner.OnFailedHandler OnFailed;

			public void addRequest(ModIOContentProvider.UploadHandler.RequestRunner.Request request)
			{
				this.requests.Enqueue(request);
			}

			/// <summary>
			/// With an empty queue, start raises OnSuccess immediately.
			/// </summary>
			public void start()
			{
				this.runNextRequest();
			}

			/// <summary>
			/// A failure fires OnFailed and stops the chain. Any remaining queued requests stay in
			/// the queue and are never run.
			/// </summary>
			public void onRequestFailed(string errorMessage)
			{
				ModIOContentProvider.UploadHandler.RequestRunner.OnFailedHandler onFailed = this.OnFailed;
				if (onFailed == null)
				{
					return;
				}
				onFailed(errorMessage);
			}

			public void onRequestSuccess()
			{
				this.runNextRequest();
			}

			/// <summary>
			/// Either runs the next request or, when none are left, raises OnSuccess. Requests
			/// added while another one is running are still picked up, because the queue is checked
			/// at each step.
			/// </summary>
			private void runNextRequest()
			{
				if (this.requests.Count > 0)
				{
					this.requests.Dequeue()();
					return;
				}
				ModIOContentProvider.UploadHandler.RequestRunner.OnSuccessHandler onSuccess = this.OnSuccess;
				if (onSuccess == null)
				{
					return;
				}
				onSuccess();
			}

			private Queue<ModIOContentProvider.UploadHandler.RequestRunner.Request> requests = new Queue<ModIOContentProvider.UploadHandler.RequestRunner.Request>();

			public delegate void Request();

			public delegate void OnSuccessHandler();

			public delegate void OnFailedHandler(string errorMessage);
		}
	}
}
