/// <summary>
/// Mouse tool that only lets the player pick vandalizable path attachments, and toggles the picked
/// one: a vandalized attachment is repaired and an intact one is vandalized. The selection handler
/// is subscribed each time the tool is enabled.
/// </summary>
public class VandalismTool : ObjectPipetteTool
{
	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		this.OnObjectSelected += this.onObjectSelected;
	}

	protected override bool isPickableObject(BuildableObject buildableObject)
	{
		PathAttachment pathAttachment = buildableObject as PathAttachment;
		return pathAttachment != null && pathAttachment.isVandalizable();
	}

	private void onObjectSelected(BuildableObject buildableObject)
	{
		PathAttachment pathAttachment = (PathAttachment)buildableObject;
		bool isVandalizable = pathAttachment != null && pathAttachment.isVandalizable();
		if (isVandalizable)
		{
			bool hasBeenVandalized = pathAttachment.hasBeenVandalized;
			if (hasBeenVandalized)
			{
				pathAttachment.repair();
			}
			else
			{
				pathAttachment.vandalize();
			}
		}
	}
}
