using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges head, torso and legs meshes into one skinned mesh on a root that owns the full bone
/// hierarchy, reusing a cached result per part combination.
/// </summary>
public abstract class PersonStitcher
{
	public static void stitch(GameObject rootGO, BodyPartsContainer bodyPartsContainer, int head, int torso, int legs)
	{
		GameObject headGO = null;
		// A part set with no entries is passed as null and simply left out of the mesh and the
		// cache key.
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
		// The cache key is the parts' instance IDs, so the same three part objects always share
		// one mesh, bones and material.
		if (!StitchedPersonMeshCache.Instance.contains(headGO, torsoGO, legsGO))
		{
			List<SkinnedMeshRenderer> list = new List<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)headGO != (UnityEngine.Object)null)
			{
				list.AddRange(headGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if ((UnityEngine.Object)torsoGO != (UnityEngine.Object)null)
			{
				list.AddRange(torsoGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if ((UnityEngine.Object)legsGO != (UnityEngine.Object)null)
			{
				list.AddRange(legsGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			var list2 = new List<Transform>();
			var list3 = new List<CombineInstance>();
			for (int i = 0; i < list.Count; i++)
			{
				SkinnedMeshRenderer skinnedMeshRenderer = list[i];
				Transform[] bones = skinnedMeshRenderer.bones;
				foreach (Transform transform in bones)
				{
					// Bones are matched by name on the root; a missing one is logged and skipped,
					// so the renderer gets fewer bones.
					Transform transform2 = rootGO.transform.FindRecursive(transform.name);
					if ((UnityEngine.Object)transform2 == (UnityEngine.Object)null)
					{
						Debug.LogError("Bone doesn't exist on root! " + transform.name);
						continue;
					}
					// The root bone takes the part's local pose so the combined mesh binds to the
					// same rest pose.
					transform2.localPosition = transform.localPosition;
					transform2.localRotation = transform.localRotation;
					list2.Add(transform2);
				}
				CombineInstance item2 = default(CombineInstance);
				item2.mesh = skinnedMeshRenderer.sharedMesh;
				item2.transform = skinnedMeshRenderer.transform.localToWorldMatrix;
				list3.Add(item2);
			}
			Transform[] bones2 = list2.ToArray();
			SkinnedMeshRenderer skinnedMeshRenderer2 = rootGO.GetComponent<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)skinnedMeshRenderer2 == (UnityEngine.Object)null)
			{
				skinnedMeshRenderer2 = rootGO.AddComponent<SkinnedMeshRenderer>();
			}
			skinnedMeshRenderer2.bones = bones2;
			// Material is taken from the last renderer found, the legs when present; with no
			// renderers at all this index throws.
			skinnedMeshRenderer2.sharedMaterial = list[list.Count - 1].sharedMaterial;
			Mesh mesh = new Mesh();
			mesh.name = "StitchedPeep " + StitchedPersonMeshCache.Instance.getHash(headGO, torsoGO, legsGO);
			// Submeshes are merged into one, which is why a single material is enough.
			mesh.CombineMeshes(list3.ToArray(), mergeSubMeshes: true, useMatrices: true);
			mesh.RecalculateBounds();
			skinnedMeshRenderer2.sharedMesh = mesh;
			
			// The cache entry is filled after add with the mesh and material the first renderer
			// uses, and the bone names, as this root's bones may be flattened away or destroyed.
			var entry = StitchedPersonMeshCache.Instance.add(mesh, headGO, torsoGO, legsGO);
			entry.boneNames = Array.ConvertAll(bones2, bone => bone.name);
			entry.sharedMaterial = skinnedMeshRenderer2.sharedMaterial;
			entry.sharedMesh = mesh;
		}
		else
		{
			var entry = StitchedPersonMeshCache.Instance.get(headGO, torsoGO, legsGO);
			SkinnedMeshRenderer skinnedMeshRenderer3 = rootGO.GetComponent<SkinnedMeshRenderer>();
			if ((UnityEngine.Object)skinnedMeshRenderer3 == (UnityEngine.Object)null)
			{
				skinnedMeshRenderer3 = rootGO.AddComponent<SkinnedMeshRenderer>();
			}
			// Each cached bone name is matched on this root, so the renderer follows its own skeleton.
			Transform[] bones3 = new Transform[entry.boneNames.Length];
			for (int j = 0; j < bones3.Length; j++)
			{
				bones3[j] = rootGO.transform.FindRecursive(entry.boneNames[j]);
			}
			skinnedMeshRenderer3.bones = bones3;
			skinnedMeshRenderer3.sharedMaterial = entry.sharedMaterial;
			skinnedMeshRenderer3.sharedMesh = entry.sharedMesh;
		}
		// Bounds come from the mesh so culling matches the stitched shape on both paths.
		SkinnedMeshRenderer obj = rootGO.GetComponent<SkinnedMeshRenderer>();
		obj.localBounds = obj.sharedMesh.bounds;
	}
}
