/*
 * Draws people with pre-baked per-frame meshes in place of their animator when the crowd size,
 * frame time or distance calls for it. The call order is clear, then add once for each visible
 * person, then draw. Each add decides whether the person switches to or from baked animation and
 * picks the clip that matches their pose and hands. It then moves the head, hand and crate bones
 * and either queues the mesh into a batch for that mesh or draws it at once. draw then submits
 * those batches with GPU instancing. Batch entries live across clear calls and only have their
 * counts reset, so their arrays are reused.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class PersonLODManager
{
	/// <summary>
	/// Collects instance transforms and shader colours for one mesh in blocks of 1023, the most
	/// that one Graphics.DrawMeshInstanced call accepts.
	/// </summary>
	private class BatchMeshEntry
	{
		public const int maxInstancingListSize = 1023;

		/// <summary>
		/// These lists run in parallel: block i of each list holds the same instances. Blocks are
		/// only ever appended, so memory stays at the largest count seen.
		/// </summary>
		public List<Matrix4x4[]> transforms = new List<Matrix4x4[]>();

		public List<Vector4[]> color = new List<Vector4[]>();

		public List<Vector4[]> customColor1 = new List<Vector4[]>();

		public List<Vector4[]> customColor2 = new List<Vector4[]>();

		public List<Vector4[]> customColor3 = new List<Vector4[]>();

		public List<Vector4[]> customColor4 = new List<Vector4[]>();

		public Mesh mesh;

		public Material material;

		/// <summary>
		/// Holds the number of instances queued since the last clear, which is also the next free
		/// position across all blocks.
		/// </summary>
		public int instanceCount;

		public void add(Matrix4x4 transform, MaterialPropertyBlock materialPropertyBlock)
		{
			// For example, instanceCount 1500 gives block 1 and slot 1500 % 1023 = 477.
			int block = instanceCount / maxInstancingListSize;
			if (block >= transforms.Count)
			{
				transforms.Add(new Matrix4x4[maxInstancingListSize]);
				color.Add(new Vector4[maxInstancingListSize]);
				customColor1.Add(new Vector4[maxInstancingListSize]);
				customColor2.Add(new Vector4[maxInstancingListSize]);
				customColor3.Add(new Vector4[maxInstancingListSize]);
				customColor4.Add(new Vector4[maxInstancingListSize]);
			}
			int slot = instanceCount % maxInstancingListSize;
			transforms[block][slot] = transform;
			// _Color is copied only when the park manager's instanced override material is set;
			// otherwise the slot keeps whatever it held before.
			if (GameController.Instance.park.personLODManager.overridePersonMaterialInstanced != null)
			{
				color[block][slot] = materialPropertyBlock.GetVector(colorID);
			}
			customColor1[block][slot] = materialPropertyBlock.GetVector(customColor1ID);
			customColor2[block][slot] = materialPropertyBlock.GetVector(customColor2ID);
			customColor3[block][slot] = materialPropertyBlock.GetVector(customColor3ID);
			customColor4[block][slot] = materialPropertyBlock.GetVector(customColor4ID);
			instanceCount++;
		}

		/// <summary>
		/// Only the count is reset; the arrays are kept, and each slot is overwritten as it
		/// refills.
		/// </summary>
		public void clear()
		{
			instanceCount = 0;
		}
	}

	private struct DrawCallData
	{
		public Transform transform;

		public Mesh mesh;

		public Material material;

		public MaterialPropertyBlock materialPropertyBlock;
	}

	/// <summary>
	/// On the non-instanced path, this replaces the person collection's material when set.
	/// </summary>
	public Material overridePersonMaterial;

	/// <summary>
	/// When set, this replaces each batch's material in draw and turns on copying of _Color in
	/// BatchMeshEntry.add.
	/// </summary>
	public Material overridePersonMaterialInstanced;

	/// <summary>
	/// Counts the add calls since clear. The switching limits in add use the count reached so far,
	/// not the final total.
	/// </summary>
	private int visiblePeopleCount;

	private int lodedPeopleCount;

	private int requestedLodCount;

	/// <summary>
	/// These cap how many people switch to or from baked animation between two clear calls.
	/// </summary>
	private int bakeAdditions;

	private int bakeRemovals;

	private const float bigCrowdSize = 200f;

	private const float requiredFPS = 25f;

	private List<DrawCallData> drawCallData = new List<DrawCallData>();

	private List<BatchMeshEntry> batchMeshEntries = new List<BatchMeshEntry>();

	private Dictionary<Mesh, BatchMeshEntry> meshBatchEntryAssoc = new Dictionary<Mesh, BatchMeshEntry>();

	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// These are static shader property IDs, set again by every constructor call.
	/// </summary>
	private static int colorID;

	private static int customColor1ID;

	private static int customColor2ID;

	private static int customColor3ID;

	private static int customColor4ID;

	public PersonLODManager()
	{
		materialPropertyBlock = new MaterialPropertyBlock();
		colorID = Shader.PropertyToID("_Color");
		customColor1ID = Shader.PropertyToID("_CustomColor1");
		customColor2ID = Shader.PropertyToID("_CustomColor2");
		customColor3ID = Shader.PropertyToID("_CustomColor3");
		customColor4ID = Shader.PropertyToID("_CustomColor4");
	}

	/// <summary>
	/// Empties the per-pass counters and batches but keeps the batch entries and the mesh-to-entry
	/// map.
	/// </summary>
	public void clear()
	{
		drawCallData.Clear();
		bakeAdditions = 0;
		bakeRemovals = 0;
		lodedPeopleCount = 0;
		visiblePeopleCount = 0;
		requestedLodCount = 0;
		foreach (BatchMeshEntry batchMeshEntry in batchMeshEntries)
		{
			batchMeshEntry.clear();
		}
	}

	public void add(Person person, bool tryToUseMeshAnimation, bool forceAdd = false)
	{
		// This is incremented before any decision, so the crowd size and switching caps reflect
		// the people added so far.
		visiblePeopleCount++;
		// forceAdd or the global flag skips switching and the renderer check, so the person is
		// always drawn with a baked mesh.
		if (!forceAdd && !Global.PERSON_FORCE_BAKED_ANIMATIONS)
		{
			bool wantsBakedAnimation = tryToUseMeshAnimation;
			// Past 200 people in this pass, people who did not ask for mesh animation are pushed
			// to it too, if their behaviour allows baked animations.
			if ((float)visiblePeopleCount > bigCrowdSize && !tryToUseMeshAnimation && person.currentBehaviour.canUseBakedAnimations())
			{
				wantsBakedAnimation = true;
			}
			// && binds tighter than ||, so distance band 2 or more always takes this branch
			// whatever the frame time. A smoothed frame time above 0.04 s is below 25 fps.
			if (wantsBakedAnimation && Time.smoothDeltaTime > 0.04f || person.distanceBandIndex >= 2)
			{
				// At most max(1, 4% of the people seen so far) switch on per pass; at 100 people
				// that is 4.
				if (!person.useBakedAnimations && (float)bakeAdditions < Mathf.Max(1f, (float)visiblePeopleCount * 0.04f))
				{
					person.useBakedAnimations = true;
					person.useBakedAnimationsJustAdded = true;
					bakeAdditions++;
				}
			}
			else if (person.useBakedAnimations && (Time.smoothDeltaTime < 0.034782607f || !person.currentBehaviour.canUseBakedAnimations()) && (float)bakeRemovals < Mathf.Max(1f, (float)visiblePeopleCount * 0.02f))
			{
				// A person switches back when the frame time is under 0.0348 s or their behaviour
				// forbids baked animation. At most max(1, 2% of the people seen so far) switch
				// back per pass.
				person.useBakedAnimations = false;
				bakeRemovals++;
			}
			// A person whose own renderer is on is not drawn here.
			if (person.rendererEnabled)
			{
				return;
			}
		}
		MeshAnimationCollection meshAnimationCollection = person.meshAnimations;
		if (meshAnimationCollection == null)
		{
			meshAnimationCollection = ScriptableSingleton<AssetManager>.Instance.defaultPersonMeshAnimations;
		}
		MeshAnimation meshAnimationClip = meshAnimationCollection.standingAnimationMeshes;
		bool rightHandUsed = person.animationRightHandUsed;
		bool leftHandUsed = person.animationLeftHandUsed;
		bool toolUsed = person.animationToolUsed;
		bool carryingDelivery = person.animationIsCarryingDelivery;
		// Animator queries run once every 20 frames per person, spread out by decisionFrameOffset.
		// Between queries, the flags cached on the person are used.
		if ((Time.frameCount + person.decisionFrameOffset) % 20 == 0)
		{
			// A tool in the right hand rules out a right-hand item, and only Employees can hold
			// tools.
			toolUsed = (person is Employee && person.animator.GetBool(Person.animationParamIsCarryingToolInRightHand));
			rightHandUsed = (!toolUsed && person.animator.GetBool(Person.animationParamIsCarryingItemInRightHand));
			leftHandUsed = person.animator.GetBool(Person.animationParamIsCarryingItemInLeftHand);
			carryingDelivery = (person is Handyman && person.animator.GetBool(Person.animationParamIsCarryingDelivery));
			person.animationRightHandUsed = rightHandUsed;
			person.animationLeftHandUsed = leftHandUsed;
			person.animationToolUsed = toolUsed;
			person.animationIsCarryingDelivery = carryingDelivery;
		}
		// Sitting wins over walking, and walking wins over standing; with no hand flags set, the
		// standing clip chosen above is kept.
		if (person.SittingOn != null)
		{
			meshAnimationClip = meshAnimationCollection.sittingAnimationMeshes;
			if (rightHandUsed && leftHandUsed)
			{
				meshAnimationClip = meshAnimationCollection.sittingBothHandsAnimationMeshes;
			}
			else if (rightHandUsed)
			{
				meshAnimationClip = meshAnimationCollection.sittingRightHandAnimationMeshes;
			}
			else if (leftHandUsed)
			{
				meshAnimationClip = meshAnimationCollection.sittingLeftHandAnimationMeshes;
			}
		}
		else if (person.walkingSpeed > 0f)
		{
			if (toolUsed)
			{
				meshAnimationClip = meshAnimationCollection.walkingToolAnimationMeshes;
			}
			else if (!carryingDelivery && person.animator.GetBool(Person.animationParamIsUnwell))
			{
				// The unwell flag is read from the animator on every call. People carrying a
				// delivery never get the tired clips.
				meshAnimationClip = meshAnimationCollection.walkingTiredAnimationMeshes;
				if (rightHandUsed && leftHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingTiredBothHandsAnimationMeshes;
				}
				else if (rightHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingTiredRightHandAnimationMeshes;
				}
				else if (leftHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingTiredLeftHandAnimationMeshes;
				}
				else if (toolUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingTiredToolAnimationMeshes;
				}
			}
			else
			{
				meshAnimationClip = meshAnimationCollection.walkingAnimationMeshes;
				if (rightHandUsed && leftHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingBothHandsAnimationMeshes;
				}
				else if (rightHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingRightHandAnimationMeshes;
				}
				else if (leftHandUsed)
				{
					meshAnimationClip = meshAnimationCollection.walkingLeftHandAnimationMeshes;
				}
				else if (carryingDelivery)
				{
					meshAnimationClip = meshAnimationCollection.walkingCrateAnimationMeshes;
				}
			}
		}
		else if (rightHandUsed && leftHandUsed)
		{
			meshAnimationClip = meshAnimationCollection.standingBothHandsAnimationMeshes;
		}
		else if (rightHandUsed)
		{
			meshAnimationClip = meshAnimationCollection.standingRightHandAnimationMeshes;
		}
		else if (leftHandUsed)
		{
			meshAnimationClip = meshAnimationCollection.standingLeftHandAnimationMeshes;
		}
		else if (toolUsed)
		{
			meshAnimationClip = meshAnimationCollection.standingToolAnimationMeshes;
		}
		// Baked time advances by frame time scaled by the clip's speed.
		person.bakedAnimationTime += Time.deltaTime * meshAnimationClip.animationSpeed;
		// For example, time 1.3 with originalFrameCount 30 gives 39. With frameReduction 3 that
		// becomes 13, plus an offset of 5 gives 18, and 10 frames wrap it to frame 8.
		MeshAnimation.MeshAnimationFrameData meshAnimationFrameData = meshAnimationClip.frameData[(Mathf.FloorToInt(person.bakedAnimationTime * (float)meshAnimationClip.originalFrameCount) / meshAnimationClip.frameReduction + person.decisionFrameOffset) % meshAnimationClip.frameData.Length];
		// Single-frame clips skip the bone updates unless the clip length changed, the person just
		// switched, or an update was requested.
		if (meshAnimationClip.frameData.Length > 1 || meshAnimationClip.frameData.Length != person.previousBakedAnimationFrameLength || person.useBakedAnimationsJustAdded || person.bakedAnimationNeedsTransformUpdate)
		{
			setTransform(person.head, meshAnimationFrameData.headTransform);
			if (rightHandUsed || toolUsed)
			{
				setTransform(person.rightHandTransform, meshAnimationFrameData.rightHandTransform);
			}
			if (leftHandUsed)
			{
				setTransform(person.leftHandTransform, meshAnimationFrameData.leftHandTransform);
			}
			if (carryingDelivery && person is Handyman)
			{
				setTransform((person as Handyman).crateAttachment, meshAnimationFrameData.crateAttachmentTransform);
			}
			person.bakedAnimationNeedsTransformUpdate = false;
			person.previousBakedAnimationFrameLength = meshAnimationClip.frameData.Length;
		}
		person.useBakedAnimationsJustAdded = false;
		if (SystemInfo.supportsInstancing)
		{
			BatchMeshEntry batchMeshEntry;
			// There is one entry per mesh. Its material comes from the collection of the first
			// person seen with that mesh.
			if (!meshBatchEntryAssoc.TryGetValue(meshAnimationFrameData.mesh, out batchMeshEntry))
			{
				batchMeshEntry = new BatchMeshEntry();
				batchMeshEntry.mesh = meshAnimationFrameData.mesh;
				batchMeshEntry.material = meshAnimationCollection.materialInstanced;
				batchMeshEntries.Add(batchMeshEntry);
				meshBatchEntryAssoc.Add(meshAnimationFrameData.mesh, batchMeshEntry);
			}
			batchMeshEntry.add(person.transform.localToWorldMatrix, person.bodyMaterialProperties);
		}
		else
		{
			Material material = meshAnimationCollection.material;
			if (overridePersonMaterial != null)
			{
				material = overridePersonMaterial;
			}
			// The mesh is drawn right away here; on this path draw does nothing.
			Graphics.DrawMesh(meshAnimationFrameData.mesh, person.transform.localToWorldMatrix, material, 0, null, 0, person.bodyMaterialProperties, false, true);
		}
		lodedPeopleCount++;
	}

	public void draw()
	{
		if (!SystemInfo.supportsInstancing)
		{
			return;
		}
		foreach (BatchMeshEntry batchMeshEntry in batchMeshEntries)
		{
			if (batchMeshEntry.instanceCount <= 0)
			{
				continue;
			}
			Material material = batchMeshEntry.material;
			if (overridePersonMaterialInstanced != null)
			{
				material = overridePersonMaterialInstanced;
			}
			// This is a ceiling division: 2100 instances give 3 calls, drawing 1023, 1023 and 54.
			int callCount = (batchMeshEntry.instanceCount - 1) / BatchMeshEntry.maxInstancingListSize + 1;
			for (int i = 0; i < callCount; i++)
			{
				int count = Mathf.Min(BatchMeshEntry.maxInstancingListSize, batchMeshEntry.instanceCount - i * BatchMeshEntry.maxInstancingListSize);
				// Whole 1023-element arrays are passed, and only the first count entries are used.
				materialPropertyBlock.SetVectorArray(colorID, batchMeshEntry.color[i]);
				materialPropertyBlock.SetVectorArray(customColor1ID, batchMeshEntry.customColor1[i]);
				materialPropertyBlock.SetVectorArray(customColor2ID, batchMeshEntry.customColor2[i]);
				materialPropertyBlock.SetVectorArray(customColor3ID, batchMeshEntry.customColor3[i]);
				materialPropertyBlock.SetVectorArray(customColor4ID, batchMeshEntry.customColor4[i]);
				Graphics.DrawMeshInstanced(batchMeshEntry.mesh, 0, material, batchMeshEntry.transforms[i], count, materialPropertyBlock, ShadowCastingMode.On);
			}
		}
	}

	/// <summary>
	/// Only local position and rotation are set; scale is left as it was.
	/// </summary>
	private void setTransform(Transform transform, MeshAnimation.MeshAnimationFrameData.TransformData transformData)
	{
		transform.localPosition = transformData.localPosition;
		transform.localRotation = transformData.localRotation;
	}

	public void drawDebugUI()
	{
		GUILayout.Label("PersonLODManager");
		GUILayout.Label("People on screen: " + visiblePeopleCount);
		GUILayout.Label("People requesting mesh animations: " + requestedLodCount);
		GUILayout.Label("People using mesh animations: " + lodedPeopleCount);
		// This count is visible minus baked people, so it includes people who returned early in
		// add.
		GUILayout.Label("People using animator: " + (visiblePeopleCount - lodedPeopleCount));
		GUILayout.Label("Smooth FPS: " + 1f / Time.smoothDeltaTime);
	}
}
