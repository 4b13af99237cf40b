/*
 * Builds one skinned mesh for a person from separate head, torso and legs parts, and shares the
 * result between people with the same parts. The container overload picks each part by index when
 * that category has any. The GameObject overload either combines every SkinnedMeshRenderer of the
 * parts into a new mesh bound to same-named bones under the root, or, on a cache hit, rebinds the
 * cached mesh and material to this root's bones by name. In both cases the root renderer's
 * localBounds end up matching the mesh bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class PersonStitcher
{
	public static void stitch(GameObject rootGO, BodyPartsContainer bodyPartsContainer, int head, int torso, int legs)
	{
		GameObject headGO = null;
		// An empty category leaves its part null; that part is then left out of the mesh and
		// leaves an empty segment in the cache key.
		if (bodyPartsContainer.getHeadsCount(true) > 0)
		{
			headGO = bodyPartsContainer.getHead(head, true);
		}
		GameObject torsoGO = null;
		if (bodyPartsContainer.getTorsosCount(true) > 0)
		{
			torsoGO = bodyPartsContainer.getTorso(torso, true);
		}
		GameObject legsGO = null;
		if (bodyPartsContainer.getLegsCount(true) > 0)
		{
			legsGO = bodyPartsContainer.getLegs(legs, true);
		}
		stitch(rootGO, headGO, torsoGO, legsGO);
	}

	public static void stitch(GameObject rootGO, GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		if (!StitchedPersonMeshCache.Instance.contains(headGO, torsoGO, legsGO))
		{
			List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)headGO != (UnityEngine.Object)null)
			{
				renderers.AddRange(headGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if ((UnityEngine.Object)torsoGO != (UnityEngine.Object)null)
			{
				renderers.AddRange(torsoGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if ((UnityEngine.Object)legsGO != (UnityEngine.Object)null)
			{
				renderers.AddRange(legsGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			var rootBoneList = new List<Transform>();
			var combineInstances = new List<CombineInstance>();
			for (int i = 0; i < renderers.Count; i++)
			{
				SkinnedMeshRenderer skinnedMeshRenderer = renderers[i];
				Transform[] bones = skinnedMeshRenderer.bones;
				foreach (Transform partBone in bones)
				{
					// Bones are matched by name anywhere under the root. A missing bone is logged
					// and skipped, so rootBoneList gets shorter.
					Transform rootBone = rootGO.transform.FindRecursive(partBone.name);
					if ((UnityEngine.Object)rootBone == (UnityEngine.Object)null)
					{
						Debug.LogError("Bone doesn't exist on root! " + partBone.name);
						continue;
					}
					// The root bone takes the part bone's local pose. Parts are handled head,
					// torso, then legs, so a bone shared by several parts ends with the last
					// part's pose.
					rootBone.localPosition = partBone.localPosition;
					rootBone.localRotation = partBone.localRotation;
					rootBoneList.Add(rootBone);
				}
				CombineInstance combineInstance = default(CombineInstance);
				combineInstance.mesh = skinnedMeshRenderer.sharedMesh;
				// useMatrices bakes each part's world transform into the vertices.
				combineInstance.transform = skinnedMeshRenderer.transform.localToWorldMatrix;
				combineInstances.Add(combineInstance);
			}
			Transform[] rootBones = rootBoneList.ToArray();
			SkinnedMeshRenderer rootRenderer = rootGO.GetComponent<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)rootRenderer == (UnityEngine.Object)null)
			{
				rootRenderer = rootGO.AddComponent<SkinnedMeshRenderer>();
			}
			rootRenderer.bones = rootBones;
			// The material comes from the last renderer collected, which belongs to the legs when
			// they are present; mergeSubMeshes leaves a single submesh for it.
			rootRenderer.sharedMaterial = renderers[renderers.Count - 1].sharedMaterial;
			Mesh mesh = new Mesh();
			// The mesh name carries the cache key, which makes shared meshes identifiable.
			mesh.name = "StitchedPeep " + StitchedPersonMeshCache.Instance.getHash(headGO, torsoGO, legsGO);
			mesh.CombineMeshes(combineInstances.ToArray(), mergeSubMeshes: true, useMatrices: true);
			mesh.RecalculateBounds();
			rootRenderer.sharedMesh = mesh;
			
			// The cache entry is filled after add with the mesh and material the first renderer
			// uses, and the bone names, as this root's bones may be flattened away or destroyed.
			var entry = StitchedPersonMeshCache.Instance.add(mesh, headGO, torsoGO, legsGO);
			// Names are stored in rootBones order; the cache-hit branch rebuilds its bone array in
			// the same order.
			entry.boneNames = Array.ConvertAll(rootBones, bone => bone.name);
			entry.sharedMaterial = rootRenderer.sharedMaterial;
			entry.sharedMesh = mesh;
		}
		else
		{
			var entry = StitchedPersonMeshCache.Instance.get(headGO, torsoGO, legsGO);
			SkinnedMeshRenderer rootRenderer = rootGO.GetComponent<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)rootRenderer == (UnityEngine.Object)null)
			{
				rootRenderer = rootGO.AddComponent<SkinnedMeshRenderer>();
			}
			// Each cached bone name is matched on this root, so the renderer follows its own skeleton.
			Transform[] rootBones = new Transform[entry.boneNames.Length];
			for (int j = 0; j < rootBones.Length; j++)
			{
				rootBones[j] = rootGO.transform.FindRecursive(entry.boneNames[j]);
			}
			rootRenderer.bones = rootBones;
			rootRenderer.sharedMaterial = entry.sharedMaterial;
			rootRenderer.sharedMesh = entry.sharedMesh;
		}
		SkinnedMeshRenderer stitchedRenderer = rootGO.GetComponent<SkinnedMeshRenderer>();
		// Runs on both branches, so culling bounds always match the mesh now assigned.
		stitchedRenderer.localBounds = stitchedRenderer.sharedMesh.bounds;
	}
}
