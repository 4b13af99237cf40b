/*
 * Runs the transport system build tool. While enabled it switches the park to underground mode,
 * hides paths, scenery and attractions, shows a depth visualizer and highlights connector pieces
 * of depots, deliveries buildings and trash chutes. Mouse hits are limited to transport blocks and
 * snapped next to connectors, and drags or single clicks become transport system build commands.
 * View option tokens taken in OnEnable are handed back in OnDisable, so the two must stay paired.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransportSystemBuilder : ConnectedBlockBuilder {
    private Park.ViewOptionToken undergroundModeViewOptionToken;
    private Park.ViewOptionToken hidePathsViewOptionToken;
    private Park.ViewOptionToken hideSceneryViewOptionToken;
    private Park.ViewOptionToken hideAttractionsViewOptionToken;

    private HighlightOverlayController.HighlightHandle highlightHandle;
    private TransportSystemDepthVisualizer transportSystemDepthVisualizer;
    
    protected override void Awake() {
        objectPrefab = Prefabs.TransportSystem;
        base.Awake();
        setBuiltObject(ScriptableSingleton<AssetManager>.Instance.getPrefab(objectPrefab) as BuildableObject);
    }

    protected override void OnEnable() {
        base.OnEnable();
        blockDrawer.useTilePositions = false;
        undergroundModeViewOptionToken = gameController.park.gameRequestEnableUndergroundMode();
        hidePathsViewOptionToken = gameController.park.gameRequestHidePaths();
        hideSceneryViewOptionToken = gameController.park.gameRequestHideScenery();
        hideAttractionsViewOptionToken = gameController.park.gameRequestHideAttractions();

        if (transportSystemDepthVisualizer == null)
        {
            transportSystemDepthVisualizer = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.transportSystemDepthVisualizerGO);
        }

        highlightConnectors();
    }

    protected override void OnDisable() {
        base.OnDisable();

        // While the game is quitting, no view options are returned and the highlight and
        // visualizer are left as they are.
        if (GameController.Instance.isQuittingGame)
            return;

        gameController.park.gameReturnRequestEnableUndergroundMode(undergroundModeViewOptionToken);
        gameController.park.gameReturnRequestHidePaths(hidePathsViewOptionToken);
        gameController.park.gameReturnRequestHideScenery(hideSceneryViewOptionToken);
        gameController.park.gameReturnRequestHideAttractions(hideAttractionsViewOptionToken);

        highlightHandle?.remove();
        highlightHandle = null;

        // Unity's overloaded null check treats the destroyed visualizer as null, so the next
        // OnEnable instantiates a fresh one.
        if (transportSystemDepthVisualizer != null)
        {
            Object.Destroy(transportSystemDepthVisualizer.gameObject);
        }
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition) {
        BuilderMousePositionInfo hitInfo = base.getHitInfo(mousePosition);
        if (hitInfo.hitObject != null) {
            TransportSystemConnector connector = hitInfo.hitObject.GetComponentInParent<TransportSystemConnector>();
            if (connector != null) {
                // Snaps a hit on a connector to the adjacent tile along the dominant horizontal
                // axis. It falls back to the other axis only when the dominant neighbour is
                // occupied and the other is free. Example: offset (0.4, y, -0.1) gives +x; if the
                // +x tile holds a block and the -z tile is empty, the hit moves to centre +
                // (0,0,-1).
                Vector3 direction = hitInfo.hitPosition - connector.centerPosition;
                direction.y = 0;

                Vector3 direction2 = direction;

                if (Mathf.Abs(direction.x) < Mathf.Abs(direction.z)) {
                    direction.x = 0;
                    direction2.z = 0;
                } else {
                    direction.z = 0;
                    direction2.x = 0;
                }

                direction.Normalize();
                direction2.Normalize();

                if (gameController.park.blockData.getBlock(connector.centerPosition + direction) != null) {
                    if (gameController.park.blockData.getBlock(connector.centerPosition + direction2) == null) {
                        direction = direction2;
                    }
                }

                hitInfo.hitPosition = connector.centerPosition + direction;
            }
        }

        return hitInfo;
    }

    protected override bool isValidBuildCollisionSurface(RaycastHit hitInfo) {
        if (hitInfo.transform == null) {
            return false;
        }

        // Only surfaces belonging to a connected block of this builder's type can be built on.
        ConnectedBlock block = hitInfo.transform.GetComponentInParent<ConnectedBlock>();

        return isBlockCorrectTypeForThisBuilder(block);
    }

    protected override bool isCollidingObjectThatShouldGetHighlighted(BuildableObject buildableObject) {
        // Overlapping transport blocks are not flagged as highlighted collisions.
        return base.isCollidingObjectThatShouldGetHighlighted(buildableObject) && !(buildableObject is TransportSystem);
    }

    private void highlightConnectors() {
        List<Renderer> connectorRenderers = new List<Renderer>();
        foreach (var ub in gameController.park.getUtilityBuildings()) {
            // Only these three building types supply a connector piece; other utility buildings
            // are skipped.
            GameObject connector = null;
            if (ub is Depot) {
                connector = (ub as Depot).transportSystemConnectorPiece;
            } else if (ub is DeliveriesBuilding) {
                connector = (ub as DeliveriesBuilding).transportSystemConnectorPiece;
            } else if (ub is TrashChute) {
                connector = (ub as TrashChute).transportSystemConnectorPiece;
            } else {
                continue;
            }

            foreach (var renderer in connector.transform.GetComponentsInChildren<Renderer>()) {
                connectorRenderers.Add(renderer);
            }
        }

        // The previous highlight is removed before the new one is added, so handles do not pile
        // up.
        highlightHandle?.remove();
        highlightHandle = HighlightOverlayController.Instance.add(connectorRenderers);
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands() {
        // A delete whose start equals its end yields no command; otherwise a single range command
        // covers the whole drag.
        if (removeObjects && blockDrawer.getStartPosition() == blockDrawer.getEndPosition()) {
            yield break;
        }

        yield return new TransportSystemBuildCommand(
            builtObjectGO.getReferenceName(),
            blockDrawer.getStartPosition(),
            blockDrawer.getEndPosition(),
            removeObjects,
            buildStraight
        );
    }

    protected override void triggerIndividualBlockBuildCommand() {
        Vector3 buildPosition = currentPosition;
        
        CommandController.Instance.addCommand(
            new TransportSystemBuildIndividualCommand(
                builtObjectGO.getReferenceName(),
                buildPosition,
                forward,
                slopeDeltaHeight
            )
        );
    }

    protected override bool isBlockCorrectTypeForThisBuilder(ConnectedBlock block) {
        // Requires both the base check and a TransportSystem, subclasses included.
        return base.isBlockCorrectTypeForThisBuilder(block) && block is TransportSystem;
    }
}
