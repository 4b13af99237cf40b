/*
 * Rebuilds a blueprint from a BlueprintBuildCommand's bytes: deserialize with the command's load
 * options and activate, then move every object except Track4 by the shared pivot, rotate it about
 * the origin by the look rotation of the command's forward, and translate it to the command's
 * position. Objects are initialised and yielded one by one as the sequence is enumerated.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BlueprintBuilderImplementation : BuilderImplementation<BlueprintBuildCommand.Data>
{
	protected override CaldavoEvent getDefaultSpawnSound()
	{
		return ScriptableSingleton<SoundAssetManager>.Instance.buildBlueprint;
	}

	protected override UnityEngine.GameObject getDefaultSpawnParticles()
	{
		return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
	}

	protected override void startAnimateSpawn(BuildableObject builtObjectInstance)
	{
		// Replaces the base spawn animation; each object only gets a dust burst at its position.
		spawnDust(builtObjectInstance, builtObjectInstance.transform.position);
	}

	protected override IEnumerable<BuildableObject> build()
	{
		MemoryStream stream = new MemoryStream(data.blueprintData);
		SavegameDeserializer deserializer = new SavegameDeserializer(SavegameDeserializer.getBlueprintStreamReader(stream), stream, new SerializationContext(SerializationContext.Context.Blueprint));
		Deserializer.Instance.start();
		List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();
		foreach (ISerialized item in deserializer.loadNextObject(data.LoadOptions))
		{
			SerializedMonoBehaviour serializedMonoBehaviour = item as SerializedMonoBehaviour;
			if (serializedMonoBehaviour != null)
			{
				serializedObjects.Add(serializedMonoBehaviour);
			}
		}
		for (int i = 0; i < serializedObjects.Count; i++)
		{
			serializedObjects[i].gameObject.SetActive(true);
		}
		// Same pivot as the preview, so the result matches the ghost. Centring must come before
		// rotating so the turn is about the pivot, with translation last. Example: pivot (10,0,4)
		// turns an object at (12,1,4) into (2,1,0) before rotation.
		Vector3 pivot = BlueprintBuilder.getPivot(serializedObjects);
		for (int j = 0; j < serializedObjects.Count; j++)
		{
			if (!(serializedObjects[j] is Track4))
			{
				serializedObjects[j].transform.position -= pivot;
			}
		}
		Quaternion rotation = Quaternion.LookRotation(data.forward);
		for (int k = 0; k < serializedObjects.Count; k++)
		{
			if (!(serializedObjects[k] is Track4))
			{
				SerializedMonoBehaviour serializedMonoBehaviour2 = serializedObjects[k];
				serializedMonoBehaviour2.transform.position = serializedMonoBehaviour2.transform.position.RotateAroundPivot(UnityEngine.Vector3.zero, rotation);
				serializedMonoBehaviour2.transform.rotation = rotation * serializedMonoBehaviour2.transform.rotation;
			}
		}
		for (int l = 0; l < serializedObjects.Count; l++)
		{
			SerializedMonoBehaviour serializedMonoBehaviour3 = serializedObjects[l];
			if (!(serializedObjects[l] is Track4))
			{
				serializedMonoBehaviour3.transform.position += data.position;
			}
			// After all moves, track segments refresh their transforms and blocks run their
			// positioned-for-preview step.
			TrackSegment4 trackSegment = serializedObjects[l] as TrackSegment4;
			if (trackSegment != null)
			{
				trackSegment.updatePositionAndLogicTransform();
			}
			if (serializedMonoBehaviour3 is Block)
			{
				(serializedMonoBehaviour3 as Block).onPositionedForPreview();
			}
		}
		Deserializer.Instance.onAfterDeserialization();
		Deserializer.Instance.Dispose();
		for (int m = 0; m < serializedObjects.Count; m++)
		{
			SerializedMonoBehaviour serializedMonoBehaviour4 = serializedObjects[m];
			serializedMonoBehaviour4.Initialize();
			if (serializedMonoBehaviour4 is BuildableObject buildableObject)
			{
				yield return buildableObject;
			}
		}
	}

	protected override void onAfterBuild(List<BuildableObject> builtObjectInstances)
	{
		base.onAfterBuild(builtObjectInstances);
		// Only the player who issued the command gets the camera shake and default build sound,
		// once per build rather than per object.
		if (triggeredFromCommand.isOwnCommand)
		{
			GameController.Instance.cameraController.shake(0.33f, 0.075f);
			getDefaultSpawnSound()?.play2D(-1f);
		}
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}
}
