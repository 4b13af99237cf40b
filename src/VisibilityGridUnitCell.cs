/*
 * Holds the entries in one grid tile and keeps opaqueCells and solidCells as the unions of the
 * sub-cell masks of entries that carry the OPAQUE or SOLID flag. add updates the unions
 * incrementally, while remove rebuilds them from scratch, because an OR cannot be undone. Tracking
 * data exists only after createTrackInfo runs.
 */
using System.Collections.Generic;

public class VisibilityGridUnitCell
{
	public List<VisibilityGridCellEntry> contents = new List<VisibilityGridCellEntry>();

	public byte opaqueCells;
	public byte solidCells;

    public List<VisibilityGridCellEntry> visibleObjects;

    public bool dirty;

    public VisibilityGridCellTrackingInfo[] trackInfo;

    public int listeners;

	public void createTrackInfo()
    {
		// Creates one tracking record per sub-cell bit; until this runs, trackInfo and
		// visibleObjects are null.
		this.trackInfo = new VisibilityGridCellTrackingInfo[8];
		this.visibleObjects = new List<VisibilityGridCellEntry>();
		for (int i = 0; i < 8; i++)
        {
			this.trackInfo[i] = new VisibilityGridCellTrackingInfo();
		}
    }

	private byte collectFlags(VisibilityGridObjectTypeFlag flag)
	{
		byte result = 0;
		for (int i = 0; i < contents.Count; i++)
		{
			if ((contents[i].flags & flag) == flag)
			{
				result |= contents[i].cells;
				// Every sub-cell is already set, so no further entry can change the result.
				if (result == 255)
					break;
			}
		}
		return result;
	}

	public void add(VisibilityGridCellEntry entry)
	{
		contents.Add(entry);

		if ((entry.flags & VisibilityGridObjectTypeFlag.OPAQUE) == VisibilityGridObjectTypeFlag.OPAQUE)
			opaqueCells |= entry.cells;

		if ((entry.flags & VisibilityGridObjectTypeFlag.SOLID) == VisibilityGridObjectTypeFlag.SOLID)
			solidCells |= entry.cells;
	}

	public void remove(VisibilityGridCellEntry entry)
	{
		contents.Remove(entry);
		opaqueCells = collectFlags(VisibilityGridObjectTypeFlag.OPAQUE);
		solidCells = collectFlags(VisibilityGridObjectTypeFlag.SOLID);
	}
}
