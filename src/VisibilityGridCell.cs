/*
 * Addresses the eight half-size sub-cells of an integer grid tile: position names the tile, and
 * cell is a bitmask whose bit index is x + 2y + 4z, where each term is 0 or 1 for the sub-cell's
 * half along that axis. The direction properties step one sub-cell at a time. Each either moves
 * the bit inside the tile or carries into the neighbouring tile and wraps the bit to the other
 * half. getOffset and getCornerIndex convert between bits and unit offsets. Equality and hashing
 * compare both the tile and the mask.
 */
using System;
using UnityEngine;

public struct VisibilityGridCell
{
	/// <summary>
	/// Masks over bit index x + 2y + 4z: BACK and FRONT split the bits by z, RIGHT holds the x = 1
	/// bits, and BOTTOM and TOP split them by y.
	/// </summary>
	public const byte BACK = 15;
	public const byte FRONT = 240;

	public const byte RIGHT = 170;

	public const byte BOTTOM = 51;
	public const byte TOP = 204;

	private const byte BITS_X = 1;
	private const byte BITS_Y = 2;
	private const byte BITS_Z = 4;
	
	public IntVector3 position;
	public byte cell;

	public VisibilityGridCell(IntVector3 position, byte cell)
	{
		this.position = position;
		this.cell = cell;
	}

	/// <summary>
	/// Splits a world point into its tile and the sub-cell that holds the remainder. The
	/// subtraction uses the tile position after conversion, so the remainder is whatever the
	/// Vector3-to-IntVector3 conversion leaves.
	/// </summary>
	public VisibilityGridCell(Vector3 position)
	{
		this.position = position;

		position.x -= this.position.x;
		position.y -= this.position.y;
		position.z -= this.position.z;

		this.cell = getCornerIndex(position);
	}

	public Vector3 origin
	{
		// Gives the sub-cell's centre as the halved offset plus a quarter; for cell 128 the offset
		// is (1,1,1), giving position + (0.75,0.75,0.75).
		get { return position + getOffset(cell) * 0.5f + Vector3.one * 0.5f / 2; }
	}
	public VisibilityGridCell forward
	{
		get
		{
			byte newCell = cell;
			IntVector3 newPosition = position;

			// A back-half bit moves up four places within the tile; a front-half bit drops four
			// places into the back half of the tile at z + 1.
			if ((cell & BACK) != 0)
			{
				newCell <<= 4;
			}
			else
			{
				newCell >>= 4;
				newPosition.z++;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	public int cellIndex
	{
		// Counts shifts of cell >> 1 until it reaches zero, which gives the index of the highest
		// set bit: cell 1 gives 0, cell 128 gives 7.
		get
		{
			byte cornerIndexInTile = (byte) (cell >> 1);
			int result = 0;
			while (cornerIndexInTile > 0)
			{
				cornerIndexInTile >>= 1;
				result++;
			}
			return result;
		}
	}
	
	public VisibilityGridCell back
	{
		get
		{
			byte newCell = cell;

			IntVector3 newPosition = position;

			// Mirrors forward: a back-half bit carries into the front half of the tile at z - 1.
			if ((cell & BACK) != 0)
			{
				newCell <<= 4;
				newPosition.z--;
			}
			else
			{
				newCell >>= 4;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	public VisibilityGridCell left
	{
		get
		{
			byte newCell = cell;

			IntVector3 newPosition = position;
			
			// An x = 1 bit shifts down one into the left half of the same tile; an x = 0 bit
			// shifts up into the right half of the tile at x - 1.
			if ((cell & RIGHT) != 0)
			{
				newCell >>= 1;
			}
			else
			{
				newCell <<= 1;
				newPosition.x--;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	public VisibilityGridCell right
	{
		get
		{
			byte newCell = cell;

			IntVector3 newPosition = position;

			if ((cell & RIGHT) != 0)
			{
				newCell >>= 1;
				newPosition.x++;
			}
			else
			{
				newCell <<= 1;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	public VisibilityGridCell up
	{
		get
		{
			byte newCell = cell;

			IntVector3 newPosition = position;

			// A bottom bit rises two places within the tile; a top bit drops two places into the
			// bottom half of the tile at y + 1, and down mirrors this.
			if ((cell & BOTTOM) != 0)
			{
				newCell <<= 2;
			}
			else
			{
				newCell >>= 2;
				newPosition.y++;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	public VisibilityGridCell down
	{
		get
		{
			byte newCell = cell;

			IntVector3 newPosition = position;

			if ((cell & BOTTOM) != 0)
			{
				newCell <<= 2;
				newPosition.y--;
			}
			else
			{
				newCell >>= 2;
			}

			return new VisibilityGridCell(newPosition, newCell);
		}
	}

	/// <summary>
	/// Adds a corner bit's offset to the sub-cell's offset and halves the sum, so cornerIndex 128
	/// on cell 1 yields position + (0.5,0.5,0.5), the sub-cell's far corner.
	/// </summary>
	public Vector3 getCorner(byte cornerIndex)
	{
		return this.position + (getOffset(this.cell) + getOffset(cornerIndex)) * 0.5f;
	}

	/**
	 * cornerBit has to have exactly one bit set (two here, for convenience)
	 */
	public static Vector3 getOffset(byte cornerBit)
	{
		// Tests z, then y, then x, shifting the bit down after each match so the next mask can see
		// it: 128 sets z and becomes 8, sets y and becomes 2, then sets x, giving (1,1,1).
		Vector3 result = new Vector3();
        
		if ((cornerBit & FRONT) != 0)
		{
			result.z = 1f;
		    cornerBit >>= 4;
		}

		if ((cornerBit & TOP) != 0)
		{
			result.y = 1f;
		    cornerBit >>= 2;
		}

	    if ((cornerBit & RIGHT) != 0)
	    {
	        result.x = 1f;
	    }

        return result;
	}

    private static byte getCornerIndex(Vector3 offset)
	{
		// An x below 0.5 starts at bit 0, otherwise at bit 1; the y and z shifts then add 2 and 4
		// to the bit index.
		byte result = (offset.x < 0.5f) ? (byte) (1 << 0) : (byte) (1 << 1);
		if (offset.y >= 0.5f)
			result <<= 2;

		if (offset.z >= 0.5f)
			result <<= 4;

		return result;
	}

	#region equality

	public bool Equals(VisibilityGridCell other)
	{
		return position.Equals(other.position) && cell == other.cell;
	}

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		return obj is VisibilityGridCell && Equals((VisibilityGridCell) obj);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			return (position.GetHashCode()*397) ^ cell.GetHashCode();
		}
	}

	public static bool operator ==(VisibilityGridCell left, VisibilityGridCell right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(VisibilityGridCell left, VisibilityGridCell right)
	{
		return !left.Equals(right);
	}

	#endregion

	/// <summary>
	/// Prints the minimum corner of the sub-cell.
	/// </summary>
	public override string ToString()
	{
		return (position + getOffset(this.cell) / 2f).ToString();
	}
}
