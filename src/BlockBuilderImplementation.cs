/*
 * Spawns one block from a BlockBuildCommand's data: the prefab is created by reference name, then
 * placed, faced and initialised. The block is rendered as its spawn animation starts, its supports
 * animate with it, and the block's own spawn sound plays followed by the default build sound.
 */
using System.Collections.Generic;

public class BlockBuilderImplementation : BuilderImplementation<BlockBuildCommand.Data>
{
	protected override CaldavoEvent getDefaultSpawnSound()
	{
		return ScriptableSingleton<SoundAssetManager>.Instance.buildBuilding;
	}

	protected override UnityEngine.GameObject getDefaultSpawnParticles()
	{
		return ScriptableSingleton<AssetManager>.Instance.plopParticlesGO;
	}

	protected override void startAnimateSpawn(BuildableObject builtObject)
	{
		Block obj = builtObject as Block;
		obj.dontRenderOnStart = true;
		obj.render();
		base.startAnimateSpawn(builtObject);
	}

	protected override void onSpawnAnimationStarted(BuildableObject builtObjectInstance)
	{
		Block block = builtObjectInstance as Block;
		if (block.supports != null)
		{
			foreach (Support support in block.supports)
			{
				support.animateSpawn(0f);
			}
		}
	}

	protected override IEnumerable<BuildableObject> build()
	{
		Block block = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Block>(data.referenceName);
		block.transform.position = data.position;
		block.transform.forward = data.forward;
		block.Initialize();
		yield return block;
	}

	protected override void playSpawnSound(BuildableObject builtObject)
	{
		builtObject.spawnSound.play2D(-1f);
		getDefaultSpawnSound()?.play2D(-1f);
	}
}
