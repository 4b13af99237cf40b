using System;
using System.Collections.Generic;

namespace Parkitect.Mods.AssetPacks;

/// <summary>
/// One car of an asset pack's train (lead, middle or rear): the prefab's Guid, how it moves on the
/// track and its restraints. Public fields are what the serializer reads and writes.
/// </summary>
[Serializable]
public class CoasterCar
{
	public string Guid;

	public CoasterCarType CoasterCarType;

	public float OffsetFront;

	public float OffsetBack;

	public float SpinFriction = 0.25f;

	public int SpinStrength = 60;

	public int SpinSymmetrySides = 2;

	public float SwingMaxAngle = 90f;

	public float SwingStrength = 1f;

	public float SwingArmLength = 1.1f;

	public List<Restraint> Restraints = new List<Restraint>();

	[Serializable]
	public class Restraint
	{
		public string TransformName;

		/// <summary>
		/// Rotation around the X axis when closed, in degrees.
		/// </summary>
		public float ClosedAngle;
	}
}
