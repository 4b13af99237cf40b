/*
 * Sets a flat ride's light colors, with the ride looked up by object ID; if the ride is missing,
 * the command returns without a log. triggerOnSend returns true.
 */
using System;
using UnityEngine;


[Serializable]
public class FlatRideChangeLightColorsCommand : OrderedBufferedCommand
    {
        [SerializeField]
        private uint flatRideID;

        [SerializeField]
        private Color[] lightColors;
        
        public override bool triggerOnSend()
        {
            return true;
        }

        public override uint getContextId()
        {
            // The context ID is the ride's object ID, so two color commands for the same ride
            // share one ID, while commands for different rides differ.
            return this.flatRideID;
        }

        public FlatRideChangeLightColorsCommand()
        {
        }
	
        public FlatRideChangeLightColorsCommand(FlatRide flatRide, Color[] lightColors)
        {
            this.flatRideID = flatRide.objectID;
            this.lightColors = lightColors;
        }

        public override void run()
        {
            FlatRide flatRide = GameController.Instance.getSerializedObject<FlatRide>(this.flatRideID);
            if (flatRide == null)
            {
                return;
            }
            
            // The array is passed on exactly as it was stored at construction.
            flatRide.setLightColors(lightColors);
        }
    }
