/*
 * Previews and places a blueprint file. The file is deserialized into a ghost whose children are
 * shifted by a shared pivot, merged per material into hidden combined meshes, and reduced to one
 * lowest block per tile for the optional depth visualizer. Positions snap to tile corners without
 * auto-rotation, a confirmation may warn about a tracked-ride blueprint goal, and the build
 * command carries the file's blueprint bytes plus the current load options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Parkitect.UI;
using UnityEngine;

public class BlueprintBuilder : Builder
{
	private struct MeshData
	{
		public Mesh mesh;

		public Transform transform;
	}

	/// <summary>
	/// Every mesh created here, both extracted submeshes and combined batches; passed out through
	/// createBuildPreviewData and emptied in clearGhost.
	/// </summary>
	private List<Mesh> generatedMeshes = new List<Mesh>();

	public string filePath;

	public Parkitect.UI.BlueprintBuilderEntry blueprintBuilderEntry;

	private LoadOptions options;

	private BlueprintBuilderDepthVisualizer depthVisualizer;

	/// <summary>
	/// Lowest block of each tile column in the ghost, added to and removed from the depth
	/// visualizer.
	/// </summary>
	private List<Block> footprintBlocks = new List<Block>();

	private bool _skipDeco;

	/// <summary>
	/// Set while loading the preview when any Block or TrackSegment4 appears; narrows the
	/// isUnderground check to those types.
	/// </summary>
	private bool containsBlocksOrTracks;

	public bool skipDeco
	{
		get
		{
			return _skipDeco;
		}
		set
		{
			_skipDeco = value;
			// Replaces the whole options struct, so all four skip flags follow skipDeco and any
			// other LoadOptions fields return to defaults; these options filter both the preview
			// load and the built command.
			options = new LoadOptions
			{
				skipDeco = skipDeco,
				skipPaths = skipDeco,
				skipShops = skipDeco,
				skipUtility = skipDeco
			};
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Blueprints raycast only against the terrain layer.
		hitLayerMask = LayerMasks.TERRAIN;
		forward = Vector3.forward;
		rotation = Quaternion.LookRotation(forward);
		// Created only where instancing and compute shaders are supported; every later use checks
		// for null, so without it those steps are skipped.
		if (depthVisualizer == null && SystemInfo.supportsInstancing && SystemInfo.supportsComputeShaders)
		{
			depthVisualizer = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderDepthVisualizerGO);
		}
		acceleration = 0f;
		drag = 0f;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (depthVisualizer != null)
		{
			UnityEngine.Object.Destroy(depthVisualizer.gameObject);
			depthVisualizer = null;
		}
	}

	protected override void onPreviewPositionChanged()
	{
		base.onPreviewPositionChanged();
		if (depthVisualizer != null)
		{
			// The offset is the gap between the snapped ghostPos and where the ghost currently
			// sits.
			depthVisualizer.setRenderOffset(ghostPos - ghost.transform.position);
		}
	}

	protected override void onGhostPositionOrRotationChanged()
	{
		base.onGhostPositionOrRotationChanged();
		if (depthVisualizer != null)
		{
			foreach (Block footprintBlock in footprintBlocks)
			{
				depthVisualizer.addOrUpdateBlock(footprintBlock);
			}
		}
	}

	protected override bool requiresConfirmation()
	{
		bool optional;
		// Either reason is enough; launchConfirmationWindow then decides which windows to show.
		return base.requiresConfirmation() || buildingWillFailNoTrackedRidesBlueprintGoal(out optional);
	}

	private bool buildingWillFailNoTrackedRidesBlueprintGoal(out bool optional)
	{
		if (blueprintBuilderEntry == null)
		{
			optional = false;
			return false;
		}
		// Warns only with goals on, outside the scenario editor, and when the blueprint header
		// reports tracked rides; the first unfinished, still completable
		// NoTrackedRideBlueprintsGoal decides, and its optional flag picks the message.
		if (GameController.Instance.park.settings.goalsEnabled && !GameController.Instance.isInScenarioEditor && blueprintBuilderEntry.getObject().blueprintHeader.containsTrackedRides())
		{
			foreach (IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoals())
			{
				if (goal is NoTrackedRideBlueprintsGoal && goal.canStillBeCompleted && !goal.isCompleted)
				{
					optional = goal.isOptional;
					return true;
				}
			}
		}
		optional = false;
		return false;
	}

	protected override void launchConfirmationWindow(ConfirmationWindow.OnConfirmedHandler onConfirmedHandler)
	{
		// Captured before the warning opens, so after it is accepted the base confirmation is
		// chained only if it was needed at launch, otherwise the handler runs at once.
		// dontReposition holds the ghost still while the warning is open, and either answer clears
		// it and the window reference.
		bool baseRequiresConfirmation = base.requiresConfirmation();
		bool optional;
		if (!buildingWillFailNoTrackedRidesBlueprintGoal(out optional))
		{
			base.launchConfirmationWindow(onConfirmedHandler);
			return;
		}
		dontReposition = true;
		string message = ((!optional) ? I18N.GetString("This scenario has a goal that requires you to win without using any tracked ride blueprints.\nDo you really want to use this blueprint?") : I18N.GetString("This scenario has an optional challenge goal that requires you to win without using any tracked ride blueprints.\nDo you really want to use this blueprint?\nYou can still win this scenario but won't be able to complete all challenge goals."));
		confirmationWindow = ConfirmationWindow.launch(message, delegate
		{
			dontReposition = false;
			confirmationWindow = null;
			if (baseRequiresConfirmation)
			{
				base.launchConfirmationWindow(onConfirmedHandler);
			}
			else
			{
				onConfirmedHandler();
			}
		}, delegate
		{
			dontReposition = false;
			confirmationWindow = null;
		});
	}

	protected override void instantiateBuildableObjectPreview()
	{
		ghost = new GameObject("BlueprintGhost");
		// Deserializer.Instance.start() must precede loading, with onAfterDeserialization and
		// Dispose after it; buildable objects join actualBuiltObjects and embedded banner images
		// go into the park's texture store.
		SavegameDeserializer savegameDeserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
		Deserializer.Instance.start();
		List<SerializedMonoBehaviour> previewObjects = new List<SerializedMonoBehaviour>();
		foreach (ISerialized loadedObject in savegameDeserializer.loadNextObject(options))
		{
			SerializedMonoBehaviour serializedMonoBehaviour = loadedObject as SerializedMonoBehaviour;
			if (serializedMonoBehaviour != null)
			{
				previewObjects.Add(serializedMonoBehaviour);
				BuildableObject buildableObject = serializedMonoBehaviour as BuildableObject;
				if (buildableObject != null)
				{
					if (buildableObject is Block || buildableObject is TrackSegment4)
					{
						containsBlocksOrTracks = true;
					}
					actualBuiltObjects.Add(buildableObject);
				}
			}
			ImageBannerTextures imageBannerTextures = loadedObject as ImageBannerTextures;
			if (imageBannerTextures != null && imageBannerTextures.textureBytes != null && imageBannerTextures.textureBytes.Count > 0)
			{
				foreach (byte[] jpegBytes in imageBannerTextures.textureBytes.Values)
				{
					GameController.Instance.park.imageBannerTextures.addTextureFromJpegBytes(jpegBytes);
				}
			}
		}
		// A file with nothing loadable cancels building.
		if (previewObjects.Count == 0)
		{
			cancelBuilding();
		}
		for (int i = 0; i < previewObjects.Count; i++)
		{
			SerializedMonoBehaviour previewObject = previewObjects[i];
			previewObject.isPreview = true;
			previewObject.dontSerialize = true;
			previewObject.isBlueprint = true;
			previewObject.transform.SetParent(ghost.transform);
			previewObject.gameObject.SetActive(true);
		}
		// Children are shifted so the pivot becomes the ghost's origin; blocks stay unregistered
		// and track segments refresh their transforms after the move. Initialize runs only after
		// deserialization is finished and disposed.
		Vector3 pivot = getPivot(previewObjects);
		for (int j = 0; j < previewObjects.Count; j++)
		{
			Component previewObject = previewObjects[j];
			previewObject.transform.position -= pivot;
			if (previewObject is Block block)
			{
				block.dontRegisterBlock = true;
			}
			if (previewObject is TrackSegment4 trackSegment)
			{
				trackSegment.updatePositionAndLogicTransform();
			}
		}
		Deserializer.Instance.onAfterDeserialization();
		Deserializer.Instance.Dispose();
		for (int k = 0; k < previewObjects.Count; k++)
		{
			previewObjects[k].Initialize();
		}
		generateCombinedHullMesh();
		generateTileHeightMarkers();
	}

	private void generateCombinedHullMesh()
	{
		combinedHullMesh = new GameObject("CombinedHull");
		combinedHullMesh.transform.parent = ghost.transform;
		Dictionary<Material, List<MeshData>> meshesByMaterial = new Dictionary<Material, List<MeshData>>();
		Renderer[] renderers = ghost.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			// TransparentFX layer objects, particle renderers and trail renderers are left out of the combined
			// hull.
			if (renderer.gameObject.layer == LayerMasks.ID_TRANSPARENTFX || renderer is ParticleSystemRenderer || renderer is TrailRenderer)
			{
				continue;
			}
			MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
			if (meshFilter == null || meshFilter.sharedMesh == null)
			{
				continue;
			}
			Material[] sharedMaterials = renderer.sharedMaterials;
			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Material material = sharedMaterials[j];
				if (!(material == null))
				{
					if (!meshesByMaterial.TryGetValue(material, out var materialMeshes))
					{
						materialMeshes = new List<MeshData>();
						meshesByMaterial.Add(material, materialMeshes);
					}
					MeshData meshData = default(MeshData);
					Mesh mesh = meshFilter.sharedMesh;
					// A multi-submesh mesh is split so the submesh at the material's index goes
					// into that material's group; the extracted copy is kept for cleanup.
					if (mesh.subMeshCount > 1)
					{
						mesh = MeshExtension.GetSubmesh(meshFilter.sharedMesh, j);
						generatedMeshes.Add(mesh);
					}
					meshData.mesh = mesh;
					meshData.transform = meshFilter.transform;
					materialMeshes.Add(meshData);
				}
			}
		}
		foreach (KeyValuePair<Material, List<MeshData>> materialEntry in meshesByMaterial)
		{
			Material material = materialEntry.Key;
			List<MeshData> materialMeshes = materialEntry.Value;
			// Each material's meshes are packed into batches of at most 65535 vertices, the 16-bit
			// index limit. Example: 40000, 30000 and 20000 give one batch of 40000, since 70000
			// would overflow, and one of 30000 plus 20000. A mesh already over the limit gets a
			// batch of its own.
			int batchVertexCount = 0;
			List<MeshData> currentBatch = null;
			List<List<MeshData>> batches = new List<List<MeshData>>();
			foreach (MeshData meshData in materialMeshes)
			{
				if (meshData.mesh != null)
				{
					batchVertexCount += meshData.mesh.vertexCount;
					if (batchVertexCount > 65535)
					{
						currentBatch = null;
						batchVertexCount = meshData.mesh.vertexCount;
					}
					if (currentBatch == null)
					{
						currentBatch = new List<MeshData>();
						batches.Add(currentBatch);
					}
					currentBatch.Add(meshData);
				}
			}
			foreach (List<MeshData> batch in batches)
			{
				CombineInstance[] combineInstances = new CombineInstance[batch.Count];
				for (int k = 0; k < batch.Count; k++)
				{
					combineInstances[k].mesh = batch[k].mesh;
					// localToWorldMatrix bakes each part's world placement into the combined
					// vertices.
					combineInstances[k].transform = batch[k].transform.localToWorldMatrix;
				}
				Mesh combinedMesh = new Mesh();
				combinedMesh.name = "BlueprintBuilderMesh";
				combinedMesh.CombineMeshes(combineInstances);
				generatedMeshes.Add(combinedMesh);
				GameObject combineGO = new GameObject("Combine")
				{
					transform = 
					{
						parent = combinedHullMesh.transform
					}
				};
				combineGO.AddComponent<MeshFilter>().sharedMesh = combinedMesh;
				MeshRenderer meshRenderer = combineGO.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = material;
				// The combined meshes hold the hull geometry with their renderers switched off.
				meshRenderer.enabled = false;
			}
		}
	}

	private void generateTileHeightMarkers()
	{
		// Objects are grouped by the hash of their rounded tile x/z; a block replaces the stored
		// one when the stored block's y is above the new block's rounded height, so each column
		// keeps its lowest block.
		Dictionary<int, Block> lowestBlockByTile = new Dictionary<int, Block>();
		BuildableObject[] buildableObjects = ghost.GetComponentsInChildren<BuildableObject>();
		foreach (BuildableObject buildableObject in buildableObjects)
		{
			Vector3 tilePosition = buildableObject.transform.position.RoundToTileAtGivenHeight();
			int tileHash = CrossedTileInfo.getTileHash((int)tilePosition.x, (int)tilePosition.z);
			if (buildableObject is Block block && (!lowestBlockByTile.TryGetValue(tileHash, out var lowestBlock) || lowestBlock.transform.position.y > tilePosition.y))
			{
				lowestBlockByTile[tileHash] = block;
			}
		}
		footprintBlocks.AddRange(lowestBlockByTile.Values);
	}

	protected override AbstractBaseBuildCommand.BuildPreviewData createBuildPreviewData()
	{
		AbstractBaseBuildCommand.BuildPreviewData buildPreviewData = base.createBuildPreviewData();
		if (buildPreviewData == null)
		{
			buildPreviewData = new AbstractBaseBuildCommand.BuildPreviewData();
		}
		// Any cleanup list from the base is replaced by one holding the generated meshes.
		buildPreviewData.cleanedUpObjects = new List<UnityEngine.Object>();
		foreach (Mesh generatedMesh in generatedMeshes)
		{
			buildPreviewData.cleanedUpObjects.Add(generatedMesh);
		}
		return buildPreviewData;
	}

	protected override void clearGhost()
	{
		// Footprint blocks leave the visualizer before the list is cleared, and the mesh list is
		// emptied so the next ghost starts fresh.
		if (depthVisualizer != null)
		{
			foreach (Block footprintBlock in footprintBlocks)
			{
				depthVisualizer.removeBlock(footprintBlock);
			}
		}
		footprintBlocks?.Clear();
		base.clearGhost();
		generatedMeshes.Clear();
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		// Snaps to the tile corner, not the centre: x 3.7 becomes 3. The pivot is floored the same
		// way, so children keep whole-tile offsets.
		return new Vector3(Mathf.FloorToInt(position.x), getRoundedHeight(position.y), Mathf.FloorToInt(position.z));
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}

	protected override void instantiateBuildIndicator()
	{
	}

	protected override void instantiateNoBuildIndicator()
	{
	}

	protected override Vector3 getAutoRotation()
	{
		return Vector3.zero;
	}

	protected override bool isUnderground()
	{
		// When the blueprint has blocks or tracks, only those are asked whether they need
		// underground view, otherwise every built object is; the first yes returns true.
		for (int i = 0; i < actualBuiltObjects.Count; i++)
		{
			BuildableObject buildableObject = actualBuiltObjects[i];
			if (containsBlocksOrTracks && !(buildableObject is Block) && !(buildableObject is TrackSegment4))
			{
				continue;
			}
			if (actualBuiltObjects[i].needsUndergroundViewEnabled())
			{
				return true;
			}
		}
		return false;
	}

	public static Vector3 getPivot(List<SerializedMonoBehaviour> serializedObjects)
	{
		// The pivot's x/z is the floored middle of the bounds of buildable objects other than
		// TrackedRide; its y is the lowest block height or station start point, falling back to
		// the lowest buildable object. Stations add their start point before the type filter.
		// Example: objects at x 2 and 7 give 4.5, floored to 4.
		float lowestObjectY = float.MaxValue;
		float lowestBlockOrStationY = float.MaxValue;
		Vector3 minPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 maxPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < serializedObjects.Count; i++)
		{
			SerializedMonoBehaviour serializedMonoBehaviour = serializedObjects[i];
			if (serializedMonoBehaviour is Station station)
			{
				Vector3 startpoint = station.getStartpoint();
				startpoint = new Vector3(Mathf.FloorToInt(startpoint.x), MathUtility.roundToTileY(startpoint.y), Mathf.FloorToInt(startpoint.z));
				if (startpoint.y < lowestBlockOrStationY)
				{
					lowestBlockOrStationY = startpoint.y;
				}
			}
			if (!(serializedMonoBehaviour is BuildableObject) || serializedMonoBehaviour is TrackedRide)
			{
				continue;
			}
			if (serializedMonoBehaviour.transform.position.y < lowestObjectY)
			{
				lowestObjectY = serializedMonoBehaviour.transform.position.y;
			}
			if (serializedMonoBehaviour is Block && serializedMonoBehaviour.transform.position.y < lowestBlockOrStationY)
			{
				lowestBlockOrStationY = serializedMonoBehaviour.transform.position.y;
			}
			minPosition = Vector3.Min(minPosition, serializedMonoBehaviour.transform.position);
			maxPosition = Vector3.Max(maxPosition, serializedMonoBehaviour.transform.position);
		}
		if (lowestBlockOrStationY == float.MaxValue)
		{
			lowestBlockOrStationY = lowestObjectY;
		}
		Vector3 result = minPosition + (maxPosition - minPosition) / 2f;
		result.y = lowestBlockOrStationY;
		result = new Vector3(Mathf.FloorToInt(result.x), MathUtility.roundToTileY(result.y), Mathf.FloorToInt(result.z));
		return result;
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		// The blueprint bytes are read from the file now and stored in the command with the
		// snapped position, facing and current load options.
		MemoryStream blueprintData = SavegameDeserializer.getBlueprintDataStream(new FileStream(filePath, FileMode.Open, FileAccess.Read));
		yield return new BlueprintBuildCommand(blueprintData.ToArray(), makeValidBuildPosition(ghostPos), forward, options);
	}
}
