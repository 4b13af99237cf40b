/*
 * Packs one object's grid entry into a single 32-bit value: the top 8 bits hold the sub-cell mask,
 * the next 2 bits hold the type flags and the low 22 bits hold the object id.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
public struct VisibilityGridCellEntry
{
	private const uint CELL_MASK = 0xff000000;
	private const uint FLAGS_MASK = 0x00c00000;
	private const uint OBJECT_ID_MASK = 0x003fffff;

	[FieldOffset(0)]
	private uint data;

	public VisibilityGridCellEntry(uint objectId, VisibilityGridObjectTypeFlag flags, byte cells)
	{
		// The field must be assigned before the property setters can run. Each setter masks its
		// value and keeps the other bits, so an id above 0x3fffff loses its high bits.
		this.data = 0;

		this.objectId = objectId;
		this.flags = flags;
		this.cells = cells;
	}

	public byte cells
	{
		get
		{
			return (byte)((data & CELL_MASK) >> 24);
		}
		set
		{
			data = ((((uint)value) << 24) & CELL_MASK) | (data & 0x00ffffff);
		}
	}

	public uint objectId
	{
		get { return data & OBJECT_ID_MASK; }
		set
		{
			data = (value & OBJECT_ID_MASK) | (data & 0xffc00000);
		}
	}

	public VisibilityGridObjectTypeFlag flags
    {
		get
		{
			return (VisibilityGridObjectTypeFlag)((byte)((data & FLAGS_MASK) >> 22));
		}
        set
        {
			data = (((uint)value) << 22 & FLAGS_MASK) | (data & 0xff3fffff);
		}
    }
}
