using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// People finding their way over paths: paths laid with the game's build command in a park made as ParkTests makes
/// it, routes asked of the game's pathfinding scheduler as a guest's FindBlockPathAction asks it.
/// </summary>
public class PathTests
{
    internal static Park makePark(params (Vector3 from, Vector3 to)[] paths)
    {
        // The park's prefab carries its weather, which guests look at on every tile they reach.
        GameController controller = BlankAssets.newPark(12,
            prefab => new GameObject("Weather", typeof(WeatherController)).transform.parent = prefab.transform);
        Park park = controller.park;
        for (int i = 0; i < 12 * 12; i++)
        {
            park.getTerrain(new Vector3(i % 12, 0f, i / 12)).Ownership = OwnershipState.OWNED;
        }
        foreach ((Vector3 from, Vector3 to) in paths)
        {
            CommandController.Instance.addCommand(new PathBuildCommand("Path", from, to, new Color[0], null, false, false, false));
        }
        return park;
    }

    internal static void cleanup(Park park)
    {
        park.pathfindingScheduler.cleanup();
        Pathfinding.cleanup();
        ConnectivityMapper.Instance.cleanup();
        BlankAssets.endPark();
    }

    private static TileVector3[] tiles(params (int x, int z)[] xz)
    {
        return System.Array.ConvertAll(xz, t => new TileVector3(t.x, 0, t.z));
    }

    private static List<TileVector3> route(Park park, Guest guest, Vector3 from, Vector3 to)
    {
        List<TileVector3> path = new List<TileVector3>();
        park.pathfindingScheduler.createJob().setData(from, to, guest, path);
        park.pathfindingScheduler.triggerJobs();
        park.pathfindingScheduler.wait();
        return path;
    }

    [Fact]
    public void RouteGoesAlongTheShortestLaidPathsOnOwnedLandAndNotToUnconnectedOnes()
    {
        // A ring of paths: (2, 2) east to (6, 2), and a detour north to (2, 5), east to (6, 5), south to (6, 2); one lone
        // tile at (9, 9).
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(6.5f, 0f, 2.5f)), (new Vector3(2.5f, 0f, 2.5f), new Vector3(2.5f, 0f, 5.5f)),
            (new Vector3(2.5f, 0f, 5.5f), new Vector3(6.5f, 0f, 5.5f)), (new Vector3(6.5f, 0f, 5.5f), new Vector3(6.5f, 0f, 2.5f)),
            (new Vector3(9.5f, 0f, 9.5f), new Vector3(9.5f, 0f, 9.5f)));
        Assert.IsType<Path>(park.blockData.getBlock(new Vector3(4.5f, 0f, 5.5f)));
        Guest guest = park.spawnGuest();
        Vector3 start = new Vector3(2.5f, 0f, 2.5f), end = new Vector3(6.5f, 0f, 2.5f);

        // Routes come target first.
        Assert.Equal(tiles((6, 2), (5, 2), (4, 2), (3, 2), (2, 2)), route(park, guest, start, end));
        Assert.Empty(route(park, guest, start, new Vector3(9.5f, 0f, 9.5f)));

        // Land the park does not own is not walked over when both ends are on its own land.
        park.getTerrain(new Vector3(4.5f, 0f, 2.5f)).Ownership = OwnershipState.FOR_SALE;
        Assert.Equal(tiles((6, 2), (6, 3), (6, 4), (6, 5), (5, 5), (4, 5), (3, 5), (2, 5), (2, 4), (2, 3), (2, 2)), route(park, guest, start, end));

        cleanup(park);
    }

    [Fact]
    public void GuestWalksAlongThePathToItsTarget()
    {
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(5.5f, 0f, 2.5f)));
        Guest guest = park.spawnGuest();
        guest.teleportToPosition(new Vector3(2.5f, 0f, 2.5f));
        GoToLocationBehaviour goTo = guest.getBehaviour<GoToLocationBehaviour>();
        goTo.targetPosition = new Vector3(5.5f, 0f, 2.5f);
        guest.changeBehaviour(goTo);

        List<TileVector3> walked = new List<TileVector3> { guest.currentBlock.tilePosition };
        for (int frame = 0; frame < 1200 && walked[^1].x != 5; frame++)
        {
            StandIn.EngineLoop.Run(1);
            if (guest.currentBlock.tilePosition != walked[^1])
            {
                walked.Add(guest.currentBlock.tilePosition);
            }
        }

        Assert.Equal(tiles((2, 2), (3, 2), (4, 2), (5, 2)), walked);
        cleanup(park);
    }
}
