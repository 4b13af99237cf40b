using UnityEngine;

public class BoatTransport : TransportRide
{
    public override BuildableObject.CanBuild canBuild()
    {
        // The Boat Transport needs to be placed on a water
        // terrain patch. This will set a message and
        // reject placement otherwise.
        if (!isPlacedOnWater())
        {
            var result = new BuildableObject.CanBuild();
            result.result = false;

            string message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER);
            LandPatch terrain = gameController.park.getTerrain(transform.position);
            // When water exists but placement still fails, add the hint about raising water in
            // unit steps to the message.
            if (terrain != null && terrain.hasWater())
            {
                message = message + "\n" + GlobalStrings.waterMustBeRaisedInUnitIncrement(terrain.WaterHeight);
            }
            result.message = message;
            return result;
        }

        // Proceed with normal canBuild checks otherwise
        return base.canBuild();
    }
}
