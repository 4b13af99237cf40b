using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using I2.Loc;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Renders 256x256 thumbnails of prefabs off-screen with a dedicated camera and caches them by
/// reference name, ignoring case. Requests are queued and worked off in Update, and the object
/// deactivates itself once the queue is empty.
/// </summary>
public class PreviewRenderer : MonoBehaviour
{
	/// <summary>
	/// Created lazily from the asset manager's prefab. OnDestroy clears the field, so the next
	/// access builds a fresh instance.
	/// </summary>
	public static PreviewRenderer Instance
	{
		get
		{
			bool flag = PreviewRenderer.__instance == null;
			if (flag)
			{
				PreviewRenderer.__instance = UnityEngine.Object.Instantiate<PreviewRenderer>(ScriptableSingleton<AssetManager>.Instance.previewRendererGO);
			}
			return PreviewRenderer.__instance;
		}
	}

	private void Awake()
	{
		// Staged items sit 15 units in front of this point, so they are kept far from the park
		// origin.
		base.transform.position = new Vector3(-100f, -100f, -100f);
		// Starts inactive so Update runs only while requests are queued. Queuing a render
		// reactivates it.
		base.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		PreviewRenderer.__instance = null;
		// The cache owns its textures, so they are destroyed together with the renderer.
		foreach (Texture o in this.cache.Values)
		{
			UnityEngine.Object.Destroy(o);
		}
		this.cache.Clear();
	}

	private void Update()
	{
		bool flag = !this.isDone();
		if (flag)
		{
			bool flag2 = true;
			// Keeps dequeuing only while entries are answered from the cache. A real render
			// returns false, so at most one camera render happens per frame.
			while (flag2)
			{
				RenderQueueEntry renderQueueEntry = this.renderQueue.Dequeue();
				flag2 = (this.executeRender(renderQueueEntry) && !this.isDone());
			}
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public bool isDone()
	{
		return this.renderQueue.Count <= 0;
	}

	public void render(GameObject itemPrefab, PreviewRenderer.OnRendered onRenderedHandler)
	{
		this.render(itemPrefab, onRenderedHandler, true, 0f);
	}

	public void render(GameObject itemPrefab, PreviewRenderer.OnRendered onRenderedHandler, bool cache)
	{
		this.render(itemPrefab, onRenderedHandler, cache, 0f);
	}

	// size in m -> entities smaller than this will get rendered as though they have this size at a min, so smaller objects do not get cut off / zoomed too much. (they will be rendered slightly smaller then)
	public void render(GameObject itemPrefab, PreviewRenderer.OnRendered onRenderedHandler, bool cache, float downscaleBelowSize)
	{
		RenderQueueEntry renderQueueEntry = default(RenderQueueEntry);
		renderQueueEntry.itemPrefab = itemPrefab;
		renderQueueEntry.onRenderedHandler = onRenderedHandler;
		renderQueueEntry.cache = cache;
		renderQueueEntry.downscaleBelowSize = downscaleBelowSize;
		this.render(renderQueueEntry);
	}

	/// <summary>
	/// Only drops the entry. The texture is not destroyed, so callers holding it keep a valid
	/// reference.
	/// </summary>
	public void clearFromCache(GameObject itemPrefab)
	{
		string cacheName = this.getCacheName(itemPrefab);
		this.cache.Remove(cacheName);
	}

	public void render(RenderQueueEntry renderQueueEntry)
	{
		// On a cache hit the handler runs synchronously, before this call returns.
		bool flag = !this.returnResultFromCacheIfPossible(renderQueueEntry);
		if (flag)
		{
			this.renderQueue.Enqueue(renderQueueEntry);
			base.gameObject.SetActive(true);
		}
	}

	public Texture fetchFromCache(GameObject itemPrefab)
	{
		string cacheName = this.getCacheName(itemPrefab);
		bool flag = cacheName != null && this.cache.ContainsKey(cacheName);
		Texture result;
		if (flag)
		{
			result = this.cache[cacheName];
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Null when no SerializedMonoBehaviour exists in the hierarchy (inactive children included).
	/// Such prefabs can never be cached.
	/// </summary>
	public string getCacheName(GameObject itemPrefab)
	{
		string result = null;
		SerializedMonoBehaviour componentInChildren = itemPrefab.GetComponentInChildren<SerializedMonoBehaviour>(true);
		bool flag = componentInChildren != null;
		if (flag)
		{
			result = componentInChildren.getReferenceName();
		}
		return result;
	}

	/// <summary>
	/// Only consulted when caching was requested. On a hit, a manually prepared instance is
	/// destroyed, because it will not be staged.
	/// </summary>
	private bool returnResultFromCacheIfPossible(RenderQueueEntry renderQueueEntry)
	{
		bool cache = renderQueueEntry.cache;
		if (cache)
		{
			Texture texture = this.fetchFromCache(renderQueueEntry.itemPrefab);
			bool flag = texture != null;
			if (flag)
			{
				renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, texture);
				bool isManuallyPreparedInstance = renderQueueEntry.isManuallyPreparedInstance;
				if (isManuallyPreparedInstance)
				{
					UnityEngine.Object.Destroy(renderQueueEntry.itemPrefab);
				}
				return true;
			}
		}
		return false;
	}

	private bool executeRender(RenderQueueEntry renderQueueEntry)
	{
		// Checked again at dequeue time, because an earlier entry for the same prefab may have
		// filled the cache since this one was queued.
		bool flag = this.returnResultFromCacheIfPossible(renderQueueEntry);
		bool result;
		if (flag)
		{
			result = true;
		}
		else
		{
			GameObject gameObject = renderQueueEntry.itemPrefab;
			// Prefabs are cloned. A manually prepared instance is staged directly and destroyed
			// after the render, so the caller gives up ownership of it.
			bool flag2 = !renderQueueEntry.isManuallyPreparedInstance;
			if (flag2)
			{
				gameObject = UnityEngine.Object.Instantiate<GameObject>(renderQueueEntry.itemPrefab);
			}
			gameObject.transform.SetParent(base.transform, true);
			gameObject.transform.localPosition = new Vector3(0f, 0f, 15f);
			gameObject.transform.forward = -Vector3.forward;
			SerializedMonoBehaviour[] componentsInChildren = gameObject.GetComponentsInChildren<SerializedMonoBehaviour>(true);
			foreach (SerializedMonoBehaviour serializedMonoBehaviour in componentsInChildren)
			{
				// Keeps the staged copy out of serialization and marks it as a preview.
				serializedMonoBehaviour.dontSerialize = true;
				serializedMonoBehaviour.isPreview = true;
			}
			BuildableObject bo;
			bool flag3 = gameObject.TryGetComponent<BuildableObject>(out bo);
			if (flag3)
			{
				Color[] array = null;
				bool flag4 = Builder.tryGetStoredCustomColors(bo, out array);
				if (flag4)
				{
					bo.GetComponent<CustomColors>()?.setColors(array, false);
				}
			}
			// Gives components a chance to adjust themselves before the item is shown and
			// rendered.
			object[] componentsInChildren2 = gameObject.GetComponentsInChildren(typeof(IOnPreviewRendered), true);
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				((IOnPreviewRendered)componentsInChildren2[j]).onPreviewRendered();
			}
			Transform[] componentsInChildren3 = gameObject.GetComponentsInChildren<Transform>(true);
			for (int k = 0; k < componentsInChildren3.Length; k++)
			{
				bool flag5 = componentsInChildren3[k].gameObject.layer != 25;
				if (flag5)
				{
					componentsInChildren3[k].gameObject.layer = 22;
				}
			}
			gameObject.SetActive(true);
			CustomColorsAbstract[] componentsInChildren4 = gameObject.GetComponentsInChildren<CustomColorsAbstract>(true);
			foreach (CustomColorsAbstract customColorsAbstract in componentsInChildren4)
			{
				customColorsAbstract.apply();
			}
			// Temporary target with a 24-bit depth buffer. It is released right after readback.
			RenderTexture temporary = RenderTexture.GetTemporary(256, 256, 24);
			temporary.name = "PreviewRenderer";
			this.previewRendererCamera.targetTexture = temporary;
			// Starts as a zero-size box at the pivot, so the pivot is always inside the framed
			// area.
			Bounds bounds = new Bounds(gameObject.transform.position, Vector3.zero);
			Parkitect.UI.PreviewBounds component = gameObject.GetComponent<Parkitect.UI.PreviewBounds>();
			bool flag6 = component != null;
			if (flag6)
			{
				// load bounds specified in script
				Bounds bounds2 = component.bounds;
				// Script bounds are local offsets. Adding the position (not the rotation) moves
				// them into world space.
				bounds2.center += gameObject.transform.position;
				bounds.Encapsulate(bounds2);
			}
			else
			{
				foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
				{
					// Only active mesh and skinned mesh renderers count. Particles and other
					// renderers never widen the frame.
					bool flag7 = renderer.gameObject.activeInHierarchy && (renderer is MeshRenderer || renderer is SkinnedMeshRenderer);
					if (flag7)
					{
						bounds.Encapsulate(renderer.bounds);
					}
				}
			}
			float shadowDistance = QualitySettings.shadowDistance;
			Vector3 size = bounds.size;
			float magnitude = size.magnitude;
			// Radius of the bounding sphere, which is half the box diagonal. Example: a 2x2x1 box
			// has diagonal 3, so the radius is 1.5.
			float num = magnitude / 2f;
			float num2 = Mathf.Max(bounds.extents.x, bounds.extents.y);
			bool flag8 = num2 < renderQueueEntry.downscaleBelowSize;
			if (flag8)
			{
				// Small items get extra margin so they appear smaller. Example: downscaleBelowSize
				// 2 and largest extent 1 give num3 0.5, so the radius is multiplied by 1.25. A
				// size of 0 never triggers this.
				float num3 = 1f - num2 / renderQueueEntry.downscaleBelowSize;
				num *= 1f + num3 * num3;
			}
			// Horizontal FOV in degrees, derived from the vertical FOV and the aspect ratio. The
			// smaller of the two is used so the sphere fits both ways.
			float f = 2f * Mathf.Atan(Mathf.Tan(this.previewRendererCamera.fieldOfView * 0.017453292f / 2f) * this.previewRendererCamera.aspect) * 57.29578f;
			float num4 = Mathf.Min(this.previewRendererCamera.fieldOfView, f);
			// Distance at which the sphere fills the half-angle: d = r / sin(fov/2). Example: fov
			// 60 and r 1.5 give d = 3.
			float num5 = num / Mathf.Sin(num4 * 0.017453292f / 2f);
			this.previewRendererCamera.transform.position = bounds.center;
			bool orthographic = this.previewRendererCamera.orthographic;
			if (orthographic)
			{
				// Backs off just past the radius. An orthographic size equal to the radius fits
				// the sphere vertically.
				this.previewRendererCamera.transform.position -= (num + 1f) * this.previewRendererCamera.transform.forward;
				this.previewRendererCamera.orthographicSize = num;
			}
			else
			{
				this.previewRendererCamera.transform.position -= num5 * this.previewRendererCamera.transform.forward;
				// Example: at d = 3 the near plane is 0.6, and the far plane is 3 + diagonal + 10.
				this.previewRendererCamera.farClipPlane = num5 + size.magnitude + 10f;
				this.previewRendererCamera.nearClipPlane = num5 / 2f * 0.4f;
			}
			Color ambientLight = RenderSettings.ambientLight;
			// Global ambient light and shadow distance are overridden for this render and restored
			// after readback. This keeps thumbnails from picking up scene lighting such as
			// lightning flashes.
			RenderSettings.ambientLight = ScriptableSingleton<AssetManager>.Instance.defaultAmbientColor;
			QualitySettings.shadowDistance = this.previewRendererCamera.farClipPlane * 10f;
			this.previewRendererCamera.Render();
			// Destroy takes effect at the end of the frame, and the render above has already
			// completed.
			UnityEngine.Object.Destroy(gameObject);
			// ReadPixels copies from whichever render texture is active.
			RenderTexture.active = temporary;
			Texture2D texture2D = new Texture2D(temporary.width, temporary.height, TextureFormat.ARGB32, false);
			texture2D.ReadPixels(new Rect(0f, 0f, (float)temporary.width, (float)temporary.height), 0, 0);
			texture2D.Apply();
			RenderTexture.ReleaseTemporary(temporary);
			QualitySettings.shadowDistance = shadowDistance;
			RenderSettings.ambientLight = ambientLight;
			// Keyed by the requested prefab, not the staged copy. The texture is stored even when
			// the entry disabled caching, because that flag only controls lookup.
			string cacheName = this.getCacheName(renderQueueEntry.itemPrefab);
			bool flag10 = cacheName != null;
			if (flag10)
			{
				this.cache[cacheName] = texture2D;
			}
			renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, texture2D);
			// False ends this frame's loop in Update.
			result = false;
		}
		return result;
	}

	private static PreviewRenderer __instance;

	public Camera previewRendererCamera;

	private const int textureSize = 256;

	private Queue<RenderQueueEntry> renderQueue = new Queue<RenderQueueEntry>();

	private Dictionary<string, Texture> cache = new Dictionary<string, Texture>(StringComparer.OrdinalIgnoreCase);

	public delegate void OnRendered(GameObject gameObject, Texture preview);
}
