/*
 * Maps the x/z offset between two tiles to a side number: 0 to 3 for the neighbours at -z, +x, +z
 * and -x, 4 to 7 for the diagonals, and -1 when both share x and z; isDiagonal splits these
 * ranges, with -1 counting as not diagonal.
 */
using UnityEngine;

public class BlockHelper {

	public static int calculateSideOtherTileIsOn(int tileX, int tileZ, int otherTileX, int otherTileZ) {
		int side = -1;

		if(otherTileZ < tileZ) {
			if(otherTileX > tileX) {
				side = 5;
			} else if(otherTileX < tileX) {
				side = 4;
			}
			else {
				side = 0;
			}
		} 
		else if(otherTileZ > tileZ) {
			if(otherTileX > tileX) {
				side = 6;
			} else if(otherTileX < tileX) {
				side = 7;
			}
			else {
				side = 2;
			}
		} 
		else {
			if(otherTileX > tileX) {
				side = 1;
			}
			else if(otherTileX < tileX) {
				side = 3;
			}
		}
		
		return side;
	}

	public static bool isDiagonal(int side) {
		return side >= 4;
	}
}
