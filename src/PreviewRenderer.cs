/*
 * Renders 256×256 preview textures of object prefabs on demand and hands them to callers through a
 * callback. Requests go through the render methods, which answer straight from a name-keyed
 * texture cache when possible and otherwise queue the request and wake the renderer. Each frame,
 * Update drains the queue: cache hits finish at once, but at most one real render runs per frame.
 * A render clones the prefab into the renderer's off-screen staging area, frames the camera around
 * its bounds, reads the result into a Texture2D, and caches it under the prefab's reference name.
 * When the queue is empty, the GameObject deactivates until the next request.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using I2.Loc;
using Parkitect.UI;
using UnityEngine;

public class PreviewRenderer : MonoBehaviour
{
	public static PreviewRenderer Instance
	{
		get
		{
			// Created lazily from the AssetManager prefab on first access. OnDestroy clears the
			// field, so a later access builds a fresh instance.
			if (PreviewRenderer.__instance == null)
			{
				PreviewRenderer.__instance = UnityEngine.Object.Instantiate<PreviewRenderer>(ScriptableSingleton<AssetManager>.Instance.previewRendererGO);
			}
			return PreviewRenderer.__instance;
		}
	}

	private void Awake()
	{
		// Moves the staging area far from the park. The renderer starts inactive, so Update only
		// runs once a render request activates it.
		base.transform.position = new Vector3(-100f, -100f, -100f);
		base.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		PreviewRenderer.__instance = null;
		// The cache owns its textures, so they are destroyed along with the renderer.
		foreach (Texture texture in this.cache.Values)
		{
			UnityEngine.Object.Destroy(texture);
		}
		this.cache.Clear();
	}

	private void Update()
	{
		if (!this.isDone())
		{
			// executeRender returns true only for cache hits, so the loop keeps going through
			// cached entries and stops after the first real render. Example: with the queue
			// [cached A, uncached B, C], A is answered, B is rendered, and C waits for the next
			// frame.
			bool keepDequeuing = true;
			while (keepDequeuing)
			{
				RenderQueueEntry renderQueueEntry = this.renderQueue.Dequeue();
				keepDequeuing = (this.executeRender(renderQueueEntry) && !this.isDone());
			}
		}
		else
		{
			// Deactivating stops Update until render() enqueues work and reactivates the object.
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

	public void clearFromCache(GameObject itemPrefab)
	{
		string cacheName = this.getCacheName(itemPrefab);
		// Only forgets the cached entry; the next cached render of this prefab draws it again.
		this.cache.Remove(cacheName);
	}

	public void render(RenderQueueEntry renderQueueEntry)
	{
		// Answered requests never touch the queue or reactivate the renderer.
		if (!this.returnResultFromCacheIfPossible(renderQueueEntry))
		{
			this.renderQueue.Enqueue(renderQueueEntry);
			base.gameObject.SetActive(true);
		}
	}

	public Texture fetchFromCache(GameObject itemPrefab)
	{
		string cacheName = this.getCacheName(itemPrefab);
		// A prefab without a SerializedMonoBehaviour has no cache name, so it can never be looked
		// up and always returns null.
		bool isCached = cacheName != null && this.cache.ContainsKey(cacheName);
		Texture result;
		if (isCached)
		{
			result = this.cache[cacheName];
		}
		else
		{
			result = null;
		}
		return result;
	}

	public string getCacheName(GameObject itemPrefab)
	{
		string result = null;
		// The first SerializedMonoBehaviour in the hierarchy, including inactive ones, supplies
		// the key. Lookups ignore case because of the dictionary's comparer.
		SerializedMonoBehaviour serializedObject = itemPrefab.GetComponentInChildren<SerializedMonoBehaviour>(true);
		if (serializedObject != null)
		{
			result = serializedObject.getReferenceName();
		}
		return result;
	}

	private bool returnResultFromCacheIfPossible(RenderQueueEntry renderQueueEntry)
	{
		// The flag only controls reading. executeRender stores every named result whatever the
		// flag says.
		bool cache = renderQueueEntry.cache;
		if (cache)
		{
			Texture texture = this.fetchFromCache(renderQueueEntry.itemPrefab);
			if (texture != null)
			{
				renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, texture);
				bool isManuallyPreparedInstance = renderQueueEntry.isManuallyPreparedInstance;
				// A manually prepared instance is owned by the request, so it is destroyed once it
				// is no longer needed for a render.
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
		// The cache is checked again at dequeue time. An earlier queued request for the same
		// prefab may have filled it since this entry was enqueued. Example: two uncached requests
		// for one prefab; the first renders and caches, and the second is answered here.
		bool answeredFromCache = this.returnResultFromCacheIfPossible(renderQueueEntry);
		bool result;
		if (answeredFromCache)
		{
			result = true;
		}
		else
		{
			GameObject stagedObject = renderQueueEntry.itemPrefab;
			// Prefabs are cloned so the asset itself is never modified. A prepared instance is
			// staged and destroyed directly.
			if (!renderQueueEntry.isManuallyPreparedInstance)
			{
				stagedObject = UnityEngine.Object.Instantiate<GameObject>(renderQueueEntry.itemPrefab);
			}
			// The object is placed 15 units along the renderer's local z and turned to face back
			// along world -z.
			stagedObject.transform.SetParent(base.transform, true);
			stagedObject.transform.localPosition = new Vector3(0f, 0f, 15f);
			stagedObject.transform.forward = -Vector3.forward;
			foreach (SerializedMonoBehaviour serializedMonoBehaviour in stagedObject.GetComponentsInChildren<SerializedMonoBehaviour>(true))
			{
				// These are set before any listener or colour code runs, so the staged copy is
				// marked as a preview and kept out of serialization.
				serializedMonoBehaviour.dontSerialize = true;
				serializedMonoBehaviour.isPreview = true;
			}
			BuildableObject buildableObject;
			if (stagedObject.TryGetComponent<BuildableObject>(out buildableObject))
			{
				Color[] storedColors = null;
				if (Builder.tryGetStoredCustomColors(buildableObject, out storedColors))
				{
					buildableObject.GetComponent<CustomColors>()?.setColors(storedColors, false);
				}
			}
			object[] previewListeners = stagedObject.GetComponentsInChildren(typeof(IOnPreviewRendered), true);
			for (int j = 0; j < previewListeners.Length; j++)
			{
				((IOnPreviewRendered)previewListeners[j]).onPreviewRendered();
			}
			Transform[] childTransforms = stagedObject.GetComponentsInChildren<Transform>(true);
			for (int k = 0; k < childTransforms.Length; k++)
			{
				// Objects on the terrain-clip layer keep that layer. Everything else moves to the
				// preview layer, which the preview camera is presumably set to draw.
				if (childTransforms[k].gameObject.layer != LayerMasks.ID_TERRAINCLIPS)
				{
					childTransforms[k].gameObject.layer = LayerMasks.ID_PREVIEWRENDERER;
				}
			}
			stagedObject.SetActive(true);
			// Custom colours are applied only after activation, once stored colours and listeners
			// have had their chance to change them.
			foreach (CustomColorsAbstract customColorsAbstract in stagedObject.GetComponentsInChildren<CustomColorsAbstract>(true))
			{
				customColorsAbstract.apply();
			}
			// A temporary 256×256 target with a 24-bit depth buffer. It is released again after
			// the pixels are read back.
			RenderTexture renderTexture = RenderTexture.GetTemporary(PreviewRenderer.textureSize, PreviewRenderer.textureSize, 24);
			renderTexture.name = "PreviewRenderer";
			this.previewRendererCamera.targetTexture = renderTexture;
			// The box starts as a zero-size box at the object's position, so the pivot is always
			// inside the framed volume, even if all geometry is offset from it.
			Bounds bounds = new Bounds(stagedObject.transform.position, Vector3.zero);
			Parkitect.UI.PreviewBounds previewBounds = stagedObject.GetComponent<Parkitect.UI.PreviewBounds>();
			if (previewBounds != null)
			{
				// load bounds specified in script
				Bounds scriptBounds = previewBounds.bounds;
				// Script bounds are treated as local to the pivot but only shifted by position.
				// Rotation and scale of the staged object are not applied to them.
				scriptBounds.center += stagedObject.transform.position;
				bounds.Encapsulate(scriptBounds);
			}
			else
			{
				foreach (Renderer renderer in stagedObject.GetComponentsInChildren<Renderer>())
				{
					// Only active mesh and skinned renderers count, so particles, lines and hidden
					// parts do not enlarge the frame.
					if (renderer.gameObject.activeInHierarchy && (renderer is MeshRenderer || renderer is SkinnedMeshRenderer))
					{
						bounds.Encapsulate(renderer.bounds);
					}
				}
			}
			float shadowDistance = QualitySettings.shadowDistance;
			Vector3 size = bounds.size;
			// Radius of a sphere enclosing the box. Example: a size of (2, 2, 1) gives a diagonal
			// of 3 and a radius of 1.5.
			float diagonal = size.magnitude;
			float radius = diagonal / 2f;
			float largestExtent = Mathf.Max(bounds.extents.x, bounds.extents.y);
			if (largestExtent < renderQueueEntry.downscaleBelowSize)
			{
				// Small items get extra margin so they appear smaller. Example: downscaleBelowSize
				// 2 and largest extent 1 give shrink 0.5, so the radius is multiplied by 1.25. A
				// size of 0 never triggers this.
				float shrink = 1f - largestExtent / renderQueueEntry.downscaleBelowSize;
				radius *= 1f + shrink * shrink;
			}
			// Converts the vertical field of view and the aspect ratio into the horizontal field
			// of view in degrees, so it can be compared with fieldOfView.
			float horizontalFov = 2f * Mathf.Atan(Mathf.Tan(this.previewRendererCamera.fieldOfView * Mathf.Deg2Rad / 2f) * this.previewRendererCamera.aspect) * 57.29578f;
			float fov = Mathf.Min(this.previewRendererCamera.fieldOfView, horizontalFov);
			// This is the distance at which the enclosing sphere touches the narrower side of the
			// view. Example: a 60° fov gives sin 30° = 0.5, so a radius of 1.5 needs a distance of
			// 3.
			float distance = radius / Mathf.Sin(fov * Mathf.Deg2Rad / 2f);
			this.previewRendererCamera.transform.position = bounds.center;
			bool orthographic = this.previewRendererCamera.orthographic;
			if (orthographic)
			{
				// An orthographic view has no perspective, so the camera only needs to clear the
				// sphere, and the half-height equals the radius.
				this.previewRendererCamera.transform.position -= (radius + 1f) * this.previewRendererCamera.transform.forward;
				this.previewRendererCamera.orthographicSize = radius;
			}
			else
			{
				this.previewRendererCamera.transform.position -= distance * this.previewRendererCamera.transform.forward;
				// The far plane reaches past the whole object with 10 units to spare. The near
				// plane sits at 0.2 × distance, which stays in front of the sphere's near edge.
				this.previewRendererCamera.farClipPlane = distance + size.magnitude + 10f;
				this.previewRendererCamera.nearClipPlane = distance / 2f * 0.4f;
			}
			// Ambient light and shadow distance are global settings. They are swapped for preview
			// values only around Render and restored right after the readback.
			Color ambientLight = RenderSettings.ambientLight;
			RenderSettings.ambientLight = ScriptableSingleton<AssetManager>.Instance.defaultAmbientColor;
			QualitySettings.shadowDistance = this.previewRendererCamera.farClipPlane * 10f;
			this.previewRendererCamera.Render();
			UnityEngine.Object.Destroy(stagedObject);
			// ReadPixels copies from the active render target, so the temporary texture must be
			// made active first.
			RenderTexture.active = renderTexture;
			Texture2D previewTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
			previewTexture.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0);
			previewTexture.Apply();
			RenderTexture.ReleaseTemporary(renderTexture);
			QualitySettings.shadowDistance = shadowDistance;
			RenderSettings.ambientLight = ambientLight;
			string cacheName = this.getCacheName(renderQueueEntry.itemPrefab);
			if (cacheName != null)
			{
				this.cache[cacheName] = previewTexture;
			}
			// The handler receives the requested prefab, not the staged clone.
			renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, previewTexture);
			// False ends this frame's queue loop in Update, which limits real renders to one per
			// frame.
			result = false;
		}
		return result;
	}

	private static PreviewRenderer __instance;

	public Camera previewRendererCamera;

	private const int textureSize = 256;

	private Queue<RenderQueueEntry> renderQueue = new Queue<RenderQueueEntry>();

	/// <summary>
	/// Keyed by reference name and compared without regard to case. Entries are replaced on
	/// re-render and destroyed in OnDestroy.
	/// </summary>
	private Dictionary<string, Texture> cache = new Dictionary<string, Texture>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Receives the object from the request and its preview texture, for both cached and freshly
	/// rendered results.
	/// </summary>
	public delegate void OnRendered(GameObject gameObject, Texture preview);
}
