/*
 * Serializable container holding the list of color palettes used for train cars.
 */
using System.Collections.Generic;

public class SerializedTrainColors : SerializedRawObject
{
	[Serialized]
	public List<SerializedColorPalette> carColorPalettes = new List<SerializedColorPalette>();
}
