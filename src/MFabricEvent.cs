using System;

/// <summary>
/// Pairs a CaldavoEvent with the MObject that goes with it.
/// </summary>
[Serializable]
public class MFabricEvent
{
	public CaldavoEvent FabricEvent;

	public MObject MObject;

	public MFabricEvent(CaldavoEvent e, MObject o)
	{
		FabricEvent = e;
		MObject = o;
	}
}
