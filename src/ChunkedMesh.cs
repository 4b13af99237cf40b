/*
 * Moves a mesh's drawing into MeshChunker while the object is enabled. Awake removes the component
 * when compute shaders, instancing or the debug setting are missing. eventStart copies the
 * component onto child mesh filters of the same SerializedMonoBehaviour. enableChunking hands the
 * mesh to MeshChunker and hides the renderer and the LOD group. disableChunking releases every
 * chunk entry and turns the renderers back on, and colour and light events refresh instance data
 * through updateProperties.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class ChunkedMesh : MonoBehaviour, IStartEvent, IEventedObject
{
	public bool recursiveApply = true;

	/// <summary>
	/// These entries and handles are released and emptied in disableChunking.
	/// </summary>
	public List<MeshChunker.MeshData> meshDataEntries = new List<MeshChunker.MeshData>();

	public List<MeshChunker.InstancedChunkHandle> instancedChunkHandles = new List<MeshChunker.InstancedChunkHandle>();

	private LODGroup lodGroup;

	private bool isLodGroupParent;

	public bool mergeMeshes;

	/// <summary>
	/// Lets OnEnable rechunk only after eventStart has looked up the colour and light sources.
	/// </summary>
	private bool hasBeenStarted;

	private bool isChunked;

	private MeshRenderer meshRenderer;

	public CustomColors customColors { get; private set; }

	public LightController lightController { get; private set; }

	private void Awake()
	{
		hasBeenStarted = false;
		isChunked = false;
		if (!SystemInfo.supportsComputeShaders || !SystemInfo.supportsInstancing || !ScriptableSingleton<DebugPreferences>.Instance.enableChunkedInstancing || mergeMeshes)
		{
			Object.Destroy(this);
			return;
		}
		lodGroup = GetComponentInParent<LODGroup>();
		// A LOD group parent only spreads the component to its children and then removes itself.
		isLodGroupParent = GetComponent<LODGroup>() != null;
		meshRenderer = GetComponent<MeshRenderer>();
		ObjectEventManager.add(this);
	}

	public void eventStart()
	{
		SerializedMonoBehaviour componentInParent = GetComponentInParent<SerializedMonoBehaviour>();
		// Preview objects are never chunked.
		if ((bool)componentInParent && componentInParent.isPreview)
		{
			Object.Destroy(this);
			return;
		}
		if (recursiveApply)
		{
			MeshFilter[] componentsInChildren = GetComponentsInChildren<MeshFilter>();
			foreach (MeshFilter meshFilter in componentsInChildren)
			{
				// Skips filters that already have the component and filters under a different
				// SerializedMonoBehaviour, so nested objects handle their own meshes.
				if (meshFilter.GetComponent<ChunkedMesh>() == null && meshFilter.GetComponentInParent<SerializedMonoBehaviour>() == componentInParent)
				{
					ChunkedMesh chunkedMesh = meshFilter.gameObject.AddComponent<ChunkedMesh>();
					// Copies do not spread further.
					chunkedMesh.recursiveApply = false;
					chunkedMesh.mergeMeshes = mergeMeshes;
				}
			}
		}
		if (isLodGroupParent)
		{
			Object.Destroy(this);
			return;
		}
		customColors = GetComponentInParent<CustomColors>();
		lightController = GetComponentInParent<LightController>();
		hasBeenStarted = true;
		// During play the chunking is delayed by 2 seconds; while a game is loading it runs at
		// once.
		if (!GameController.Instance.isLoadingGame)
		{
			DelayedExecution.add(base.gameObject, enableChunking, 2f);
		}
		else
		{
			enableChunking();
		}
	}

	private void OnEnable()
	{
		if (hasBeenStarted)
		{
			enableChunking();
		}
	}

	private void OnDisable()
	{
		disableChunking();
	}

	private void OnDestroy()
	{
		disableChunking();
	}

	private void enableChunking()
	{
		// The isChunked guard makes repeated calls, such as OnEnable followed by the delayed call,
		// do nothing the second time.
		if (isLodGroupParent || isChunked)
		{
			return;
		}
		MeshFilter component = GetComponent<MeshFilter>();
		if (!(component != null) || !(meshRenderer != null))
		{
			return;
		}
		if (lodGroup != null)
		{
			LOD[] lODs = lodGroup.GetLODs();
			// Starting at 1 skips LOD 0. A renderer found in a lower-detail level is disabled and
			// never chunked, so only LOD 0 meshes go to MeshChunker.
			for (int i = 1; i < lODs.Length; i++)
			{
				Renderer[] renderers = lODs[i].renderers;
				foreach (Renderer renderer in renderers)
				{
					if (renderer == meshRenderer)
					{
						renderer.enabled = false;
						return;
					}
				}
			}
		}
		// If MeshChunker refuses the mesh, the renderer stays visible and no events are
		// subscribed.
		if (!MeshChunker.Instance.add(this, component, meshRenderer, base.gameObject, mergeMeshes))
		{
			return;
		}
		meshRenderer.enabled = false;
		if (lodGroup != null)
		{
			// Stays disabled while chunked; disableChunking re-enables it and turns on every
			// renderer of levels 1 and up.
			lodGroup.enabled = false;
		}
		isChunked = true;
		if (customColors != null)
		{
			customColors.OnColorsChanged += onCustomColorsChanged;
		}
		if (lightController != null)
		{
			lightController.OnStatusChanged += onLightStatusChanged;
			lightController.OnPropertiesChanged += onLightPropertiesChanged;
		}
	}

	private void disableChunking()
	{
		// Does nothing while quitting or when there is no GameController, so MeshChunker is not
		// touched during shutdown.
		if (isLodGroupParent || !isChunked || GameController.Instance == null || GameController.Instance.isQuittingGame)
		{
			return;
		}
		foreach (MeshChunker.MeshData meshDataEntry in meshDataEntries)
		{
			MeshChunker.Instance.remove(meshDataEntry);
		}
		meshDataEntries.Clear();
		foreach (MeshChunker.InstancedChunkHandle item in instancedChunkHandles)
		{
			MeshChunker.Instance.remove(item);
		}
		instancedChunkHandles.Clear();
		if (meshRenderer != null)
		{
			meshRenderer.enabled = true;
		}
		if (lodGroup != null)
		{
			lodGroup.enabled = true;
			LOD[] lODs = lodGroup.GetLODs();
			for (int i = 1; i < lODs.Length; i++)
			{
				Renderer[] renderers = lODs[i].renderers;
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = true;
				}
			}
		}
		if (customColors != null)
		{
			customColors.OnColorsChanged -= onCustomColorsChanged;
		}
		if (lightController != null)
		{
			lightController.OnStatusChanged -= onLightStatusChanged;
			lightController.OnPropertiesChanged -= onLightPropertiesChanged;
		}
		isChunked = false;
	}

	/// <summary>
	/// Differs from updateTransform only in which handle method it calls. Both rebuild each
	/// MeshData and mark its chunk dirty.
	/// </summary>
	public void updateProperties()
	{
		foreach (MeshChunker.InstancedChunkHandle instancedChunkHandle in instancedChunkHandles)
		{
			instancedChunkHandle.updateProperties(meshRenderer);
		}
		foreach (MeshChunker.MeshData meshDataEntry in meshDataEntries)
		{
			meshDataEntry.updateMeshData();
			MeshChunker.Instance.markChunkDirty(meshDataEntry.meshChunk);
		}
	}

	public void updateTransform()
	{
		foreach (MeshChunker.InstancedChunkHandle instancedChunkHandle in instancedChunkHandles)
		{
			instancedChunkHandle.updateTransform(meshRenderer);
		}
		foreach (MeshChunker.MeshData meshDataEntry in meshDataEntries)
		{
			meshDataEntry.updateMeshData();
			MeshChunker.Instance.markChunkDirty(meshDataEntry.meshChunk);
		}
	}

	private void onCustomColorsChanged()
	{
		updateProperties();
	}

	private void onLightStatusChanged(bool isOn)
	{
		updateProperties();
	}

	private void onLightPropertiesChanged()
	{
		updateProperties();
	}
}
