/*
 * Command that recolors an object found by its serialized ID. It carries the colors plus a hit
 * position and surface normal for the paint effect. When run, it changes colors only if the
 * object's parent CustomColors allows drawing. Outside multiplayer, or for a high-detail call, it
 * fades the colors in and spawns a paint-blob burst per color, plus a sound for its own command.
 * Otherwise it sets the colors directly.
 */
using System;
using UnityEngine;

[Serializable]
public class RecolorObjectCommand : OrderedCommand
{
	[SerializeField]
	private uint objectID;

	[SerializeField]
	private Color[] colors;

	[SerializeField]
	private Vector3 position;

	[SerializeField]
	private Vector3 normal;

	public RecolorObjectCommand()
	{
	}

	public RecolorObjectCommand(SerializedMonoBehaviour smb, Color[] colors, Vector3 position, Vector3 normal)
	{
		objectID = smb.objectID;
		this.colors = colors;
		this.position = position;
		this.normal = normal;
	}

	public override bool triggerOnSend()
	{
		return true;
	}

	public override void run()
	{
		// The object may be gone by the time the command runs; then nothing happens.
		SerializedMonoBehaviour serializedObject = GameController.Instance.getSerializedObject<SerializedMonoBehaviour>(objectID);
		if (serializedObject == null)
		{
			return;
		}
		CustomColors componentInParent = serializedObject.gameObject.GetComponentInParent<CustomColors>();
		if (componentInParent != null && componentInParent.canDrawColor)
		{
			if (!CommandController.Instance.isInMultiplayerMode() || isHighDetailCall)
			{
				if (isOwnCommand)
				{
					ScriptableSingleton<SoundAssetManager>.Instance.recolorObject.play2D();
				}
				componentInParent.setColorsAndFade(colors);
				for (int i = 0; i < colors.Length; i++)
				{
					ParticleSystem particleSystem = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.paintBlobsGO);
					particleSystem.transform.position = position;
					// A zero normal leaves the burst in the prefab's orientation.
					if (normal != default(Vector3))
					{
						particleSystem.transform.forward = normal;
					}
					UnityEngine.Object.Destroy(particleSystem.gameObject, 30f);
					ParticleSystem[] componentsInChildren = particleSystem.GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem obj in componentsInChildren)
					{
						ParticleSystem.MainModule main = obj.main;
						// Each particle system in the i-th burst takes colors[i], so three colors
						// give three bursts, each tinted one color.
						main.startColor = colors[i];
					}
				}
			}
			else
			{
				componentInParent.setColors(colors);
			}
		}
	}
}
