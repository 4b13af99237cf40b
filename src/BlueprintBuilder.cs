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

	private List<Mesh> generatedMeshes = new List<Mesh>();

	public string filePath;

	public Parkitect.UI.BlueprintBuilderEntry blueprintBuilderEntry;

	private LoadOptions options;

	private BlueprintBuilderDepthVisualizer depthVisualizer;

	private List<Block> footprintBlocks = new List<Block>();

	private bool _skipDeco;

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
			// One flag sets all four skip options together. It must be set before the preview is
			// made, because loading reads these options.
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
		// Blueprints raycast only against layer 4096.
		hitLayerMask = 4096;
		forward = Vector3.forward;
		rotation = Quaternion.LookRotation(forward);
		// The depth visualizer is only made when the GPU supports instancing and compute shaders.
		// Every use of it checks for null.
		if (depthVisualizer == null && SystemInfo.supportsInstancing && SystemInfo.supportsComputeShaders)
		{
			depthVisualizer = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintBuilderDepthVisualizerGO);
		}
		// Zero acceleration and zero drag turn off the smooth movement of the ghost.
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
		// Confirmation is asked for either for the base reasons or because a tracked-ride
		// blueprint would fail a goal.
		return base.requiresConfirmation() || buildingWillFailNoTrackedRidesBlueprintGoal(out optional);
	}

	private bool buildingWillFailNoTrackedRidesBlueprintGoal(out bool optional)
	{
		if (blueprintBuilderEntry == null)
		{
			optional = false;
			return false;
		}
		// The check only applies when goals are on, outside the scenario editor, and when the
		// blueprint holds tracked rides. The first goal that can still be completed decides
		// whether it is optional.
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
		// This is read before the dialog opens, so the goal dialog is shown first and the base
		// confirmation is chained after it.
		bool baseRequiresConfirmation = base.requiresConfirmation();
		bool optional;
		if (!buildingWillFailNoTrackedRidesBlueprintGoal(out optional))
		{
			base.launchConfirmationWindow(onConfirmedHandler);
			return;
		}
		// The ghost is kept in place while the dialog is open. Both buttons let it move again.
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
		SavegameDeserializer savegameDeserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Blueprint));
		// Deserializer.start must come before loading, and onAfterDeserialization plus Dispose
		// must come before Initialize.
		Deserializer.Instance.start();
		List<SerializedMonoBehaviour> list = new List<SerializedMonoBehaviour>();
		foreach (ISerialized item in savegameDeserializer.loadNextObject(options))
		{
			SerializedMonoBehaviour serializedMonoBehaviour = item as SerializedMonoBehaviour;
			if (serializedMonoBehaviour != null)
			{
				list.Add(serializedMonoBehaviour);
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
			ImageBannerTextures imageBannerTextures = item as ImageBannerTextures;
			if (imageBannerTextures != null && imageBannerTextures.textureBytes != null && imageBannerTextures.textureBytes.Count > 0)
			{
				foreach (byte[] value in imageBannerTextures.textureBytes.Values)
				{
					GameController.Instance.park.imageBannerTextures.addTextureFromJpegBytes(value);
				}
			}
		}
		// An empty blueprint cancels building, and the loops below then do nothing.
		if (list.Count == 0)
		{
			cancelBuilding();
		}
		for (int i = 0; i < list.Count; i++)
		{
			SerializedMonoBehaviour serializedMonoBehaviour2 = list[i];
			serializedMonoBehaviour2.isPreview = true;
			// Preview copies are never saved and are marked as blueprint copies.
			serializedMonoBehaviour2.dontSerialize = true;
			serializedMonoBehaviour2.isBlueprint = true;
			serializedMonoBehaviour2.transform.SetParent(ghost.transform);
			serializedMonoBehaviour2.gameObject.SetActive(true);
		}
		Vector3 pivot = getPivot(list);
		for (int j = 0; j < list.Count; j++)
		{
			Component component = list[j];
			// Objects are moved so the pivot sits at the ghost's origin; build places the real
			// copy the same way.
			component.transform.position -= pivot;
			if (component is Block block)
			{
				block.dontRegisterBlock = true;
			}
			if (component is TrackSegment4 trackSegment)
			{
				trackSegment.updatePositionAndLogicTransform();
			}
		}
		Deserializer.Instance.onAfterDeserialization();
		Deserializer.Instance.Dispose();
		for (int k = 0; k < list.Count; k++)
		{
			list[k].Initialize();
		}
		generateCombinedHullMesh();
		generateTileHeightMarkers();
	}

	private void generateCombinedHullMesh()
	{
		combinedHullMesh = new GameObject("CombinedHull");
		combinedHullMesh.transform.parent = ghost.transform;
		Dictionary<Material, List<MeshData>> dictionary = new Dictionary<Material, List<MeshData>>();
		Renderer[] componentsInChildren = ghost.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			// Layer 1 objects, particle renderers and trail renderers are left out of the combined
			// hull.
			if (renderer.gameObject.layer == 1 || renderer is ParticleSystemRenderer || renderer is TrailRenderer)
			{
				continue;
			}
			MeshFilter component = renderer.GetComponent<MeshFilter>();
			if (component == null || component.sharedMesh == null)
			{
				continue;
			}
			Material[] sharedMaterials = renderer.sharedMaterials;
			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Material material = sharedMaterials[j];
				if (!(material == null))
				{
					if (!dictionary.TryGetValue(material, out var value))
					{
						value = new List<MeshData>();
						dictionary.Add(material, value);
					}
					MeshData meshData = default(MeshData);
					Mesh mesh = component.sharedMesh;
					// Each material slot takes only its own submesh. Extracted submeshes are kept
					// so they can be destroyed later.
					if (mesh.subMeshCount > 1)
					{
						mesh = MeshExtension.GetSubmesh(component.sharedMesh, j);
						generatedMeshes.Add(mesh);
					}
					meshData.mesh = mesh;
					meshData.transform = component.transform;
					value.Add(meshData);
				}
			}
		}
		foreach (KeyValuePair<Material, List<MeshData>> item in dictionary)
		{
			Material key = item.Key;
			List<MeshData> value2 = item.Value;
			int num = 0;
			List<MeshData> list = null;
			List<List<MeshData>> list2 = new List<List<MeshData>>();
			foreach (MeshData item2 in value2)
			{
				if (item2.mesh != null)
				{
					num += item2.mesh.vertexCount;
					// Batches are capped at 65535 vertices, the 16-bit index limit. The mesh that
					// crosses the limit starts a new batch.
					if (num > 65535)
					{
						list = null;
						num = item2.mesh.vertexCount;
					}
					if (list == null)
					{
						list = new List<MeshData>();
						list2.Add(list);
					}
					list.Add(item2);
				}
			}
			foreach (List<MeshData> item3 in list2)
			{
				CombineInstance[] array = new CombineInstance[item3.Count];
				for (int k = 0; k < item3.Count; k++)
				{
					array[k].mesh = item3[k].mesh;
					array[k].transform = item3[k].transform.localToWorldMatrix;
				}
				Mesh mesh2 = new Mesh();
				mesh2.name = "BlueprintBuilderMesh";
				mesh2.CombineMeshes(array);
				generatedMeshes.Add(mesh2);
				GameObject obj = new GameObject("Combine")
				{
					transform = 
					{
						parent = combinedHullMesh.transform
					}
				};
				obj.AddComponent<MeshFilter>().sharedMesh = mesh2;
				MeshRenderer meshRenderer = obj.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = key;
				// The combined meshes start hidden and are only made visible by the base class.
				meshRenderer.enabled = false;
			}
		}
	}

	private void generateTileHeightMarkers()
	{
		Dictionary<int, Block> dictionary = new Dictionary<int, Block>();
		BuildableObject[] componentsInChildren = ghost.GetComponentsInChildren<BuildableObject>();
		foreach (BuildableObject buildableObject in componentsInChildren)
		{
			Component component = buildableObject;
			Vector3 vector = component.transform.position.RoundToTileAtGivenHeight();
			int tileHash = CrossedTileInfo.getTileHash((int)vector.x, (int)vector.z);
			// For each tile, the lowest block is kept as the footprint shown by the depth
			// visualizer.
			if (component is Block block && (!dictionary.TryGetValue(tileHash, out var value) || value.transform.position.y > vector.y))
			{
				dictionary[tileHash] = block;
			}
		}
		footprintBlocks.AddRange(dictionary.Values);
	}

	protected override AbstractBaseBuildCommand.BuildPreviewData createBuildPreviewData()
	{
		AbstractBaseBuildCommand.BuildPreviewData buildPreviewData = base.createBuildPreviewData();
		if (buildPreviewData == null)
		{
			buildPreviewData = new AbstractBaseBuildCommand.BuildPreviewData();
		}
		// Generated meshes are handed over for cleanup along with the preview, then the list is
		// cleared in clearGhost.
		buildPreviewData.cleanedUpObjects = new List<UnityEngine.Object>();
		foreach (Mesh generatedMesh in generatedMeshes)
		{
			buildPreviewData.cleanedUpObjects.Add(generatedMesh);
		}
		return buildPreviewData;
	}

	protected override void clearGhost()
	{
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
		// Floors to the tile corner, not to the center, to match the floored pivot used by
		// getPivot.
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
		for (int i = 0; i < actualBuiltObjects.Count; i++)
		{
			BuildableObject buildableObject = actualBuiltObjects[i];
			// When there are blocks or tracks, only those decide whether the underground view is
			// needed; other objects are skipped.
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

	/// <summary>
	/// The pivot is the floored middle of the bounding box. Its y is the lowest block or station
	/// start height, falling back to the lowest object. Tracked rides are left out of the box.
	/// </summary>
	public static Vector3 getPivot(List<SerializedMonoBehaviour> serializedObjects)
	{
		float num = float.MaxValue;
		float num2 = float.MaxValue;
		Vector3 vector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vector2 = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for (int i = 0; i < serializedObjects.Count; i++)
		{
			SerializedMonoBehaviour serializedMonoBehaviour = serializedObjects[i];
			if (serializedMonoBehaviour is Station station)
			{
				Vector3 startpoint = station.getStartpoint();
				startpoint = new Vector3(Mathf.FloorToInt(startpoint.x), MathUtility.roundToTileY(startpoint.y), Mathf.FloorToInt(startpoint.z));
				if (startpoint.y < num2)
				{
					num2 = startpoint.y;
				}
			}
			if (!(serializedMonoBehaviour is BuildableObject) || serializedMonoBehaviour is TrackedRide)
			{
				continue;
			}
			if (serializedMonoBehaviour.transform.position.y < num)
			{
				num = serializedMonoBehaviour.transform.position.y;
			}
			if (serializedMonoBehaviour is Block && serializedMonoBehaviour.transform.position.y < num2)
			{
				num2 = serializedMonoBehaviour.transform.position.y;
			}
			vector = Vector3.Min(vector, serializedMonoBehaviour.transform.position);
			vector2 = Vector3.Max(vector2, serializedMonoBehaviour.transform.position);
		}
		if (num2 == float.MaxValue)
		{
			num2 = num;
		}
		Vector3 result = vector + (vector2 - vector) / 2f;
		result.y = num2;
		result = new Vector3(Mathf.FloorToInt(result.x), MathUtility.roundToTileY(result.y), Mathf.FloorToInt(result.z));
		return result;
	}

	protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
	{
		// The command carries the file's blueprint bytes, so other players do not need the file.
		MemoryStream blueprintData = SavegameDeserializer.getBlueprintDataStream(new FileStream(filePath, FileMode.Open, FileAccess.Read));
		yield return new BlueprintBuildCommand(blueprintData.ToArray(), makeValidBuildPosition(ghostPos), forward, options);
	}
}
