/*
 * Debug window that spawns guests and toggles four click tools. The tools are registered with the
 * game controller as mouse tools. toggleTool removes the tool remembered in activeTool before
 * enabling another. Update acts only on a fresh left or right press outside UI elements and
 * forwards it to the tick of the first active tool. The lightning tool strikes and applies
 * lightning effects at the clicked point, and the shockwave tool adds a shockwave there.
 */
using UnityEngine;

public class DebugObjectToolsMenu : DebugWindow
{
    /// <summary>
    /// Can be escaped and disables picking while active; a left click spawns lightning under the
    /// mouse and hands the clicked guest and enclosing attraction, if any, to the collision
    /// handler.
    /// </summary>
    private class LightningTool : AbstractMouseTool
    {
        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }

        public void tick()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Utility.ObjectBelowMouseInfo objectInfo = Utility.getObjectBelowMouse();
                if (objectInfo.hitSomething)
                {
                    RainController rain = GameController.Instance.park.weatherController.rainController;
                    rain.spawnLightning(objectInfo.hitPosition);

                    Guest guest = null;
                    Attraction attraction = null;
                    if (objectInfo.hitSomething)
                    {
                        guest = objectInfo.hitObject as Guest;
                        // as yields null when the hit is not a Guest; the attraction is searched
                        // from the hit object up through its parents.
                        attraction = objectInfo.hitObject.gameObject.GetComponentInParent<Attraction>();
                    }

                    rain.triggerLightningCollision(objectInfo.hitPosition, attraction, guest);
                }
            }
        }
    }

    /// <summary>
    /// Same escape and picking rules as the lightning tool; a left click on something adds a
    /// shockwave at the hit point.
    /// </summary>
    class ShockwaveTool : AbstractMouseTool
    {
        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }

        public void tick()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Utility.ObjectBelowMouseInfo objectInfo = Utility.getObjectBelowMouse();
                if (objectInfo.hitSomething)
                {
                    ShockwaveController.Instance.addShockwave(objectInfo.hitPosition, 0.3f, true);
                }
            }
        }
    }

    private Prefabs spawnWhat = Prefabs.SoftDrinkTrash;

    private LightningTool lightningTool = new LightningTool();
    private ShockwaveTool shockwaveTool = new ShockwaveTool();
    /// <summary>
    /// Each tool is created once per window, so later isActiveMouseTool checks compare the same
    /// instances.
    /// </summary>
    private VandalismTool vandalismTool = new VandalismTool();
    private SpawnTrashTool spawnTrashTool = new SpawnTrashTool();

    private IMouseTool activeTool;

    protected override void drawUI()
    {
        if (GUILayout.Button("Spawn Guest"))
        {
            gameController.park.spawnGuest();
        }

        if (GUILayout.Button("Spawn Guest x100"))
        {
            for (int i = 0; i < 100; i++)
            {
                gameController.park.spawnGuest();
            }
        }

        if (GUILayout.Button("Spawn Trash: " + (gameController.isActiveMouseTool(spawnTrashTool) ? "on" : "off")))
        {
            toggleTool(spawnTrashTool);
        }

        if (GUILayout.Button("Spawn Lightning: " + (gameController.isActiveMouseTool(lightningTool) ? "on" : "off")))
        {
            toggleTool(lightningTool);
        }

        if (GUILayout.Button("Add Shockwave: " + (gameController.isActiveMouseTool(shockwaveTool) ? "on" : "off")))
        {
            toggleTool(shockwaveTool);
        }

        if (GUILayout.Button("Vandalism Toggle: " + (gameController.isActiveMouseTool(vandalismTool) ? "on" : "off")))
        {
            toggleTool(vandalismTool);
        }
    }

    private void toggleTool(IMouseTool tool)
    {
        if (gameController.isActiveMouseTool(tool))
        {
         	// Switching off the active tool also forgets it.
         	gameController.removeMouseTool(tool);
            activeTool = null;
        }
        else
        {
            // Removes the previously enabled tool, or passes null when none was on, before
            // enabling the new one.
            gameController.removeMouseTool(activeTool);
            gameController.enableMouseTool(tool);
            activeTool = tool;
        }
    }

    void Update()
    {
        // Only frames with a fresh left or right press reach the tools; the lightning and
        // shockwave ticks themselves react only to the left button.
        if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1))
        	return;

        // Clicks on UI, including this window's buttons, do not reach a tool.
        if (UIUtility.isMouseOverUIElement())
            return;

        // The else chain ticks only the first active tool in this order.
        if (gameController.isActiveMouseTool(lightningTool))
        {
            lightningTool.tick();
        }
        else if (gameController.isActiveMouseTool(shockwaveTool))
        {
            shockwaveTool.tick();
        }
        else if (gameController.isActiveMouseTool(vandalismTool))
        {
            vandalismTool.tick();
        }
        else if (gameController.isActiveMouseTool(spawnTrashTool))
        {
            spawnTrashTool.tick();
        }
    }

    public override string getName()
    {
        return "Object Tools";
    }
}
