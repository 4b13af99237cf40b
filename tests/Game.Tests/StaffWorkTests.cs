using UnityEngine;
using Xunit;

/// <summary>
/// Staff at work in a park made as ParkTests makes it, hired with the game's command, with play begun as the loader
/// begins it, and the park's own step run with frames.
/// </summary>
public class StaffWorkTests
{
    private static Park makePark(params (Vector3 from, Vector3 to)[] paths)
    {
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
        // Play begins as the loader begins it once the park is there.
        EventManager.Instance.RaiseOnStartPlayingPark();
        StandIn.EngineLoop.Run(1);
        return park;
    }

    private static void cleanup(Park park)
    {
        park.pathfindingScheduler.cleanup();
        Pathfinding.cleanup();
        ConnectivityMapper.Instance.cleanup();
        BlankAssets.endPark();
        // The event manager goes with the park's scene, and the handlers play's start gave it with it.
        Object.DestroyImmediate(EventManager.Instance.gameObject);
    }

    private static T hire<T>(Park park, Prefabs prefab, Vector3 position) where T : Employee
    {
        CommandController.Instance.addCommand(new EmployeeHireCommand(prefab, 0));
        StandIn.EngineLoop.Run(1);
        T employee = (T)park.getEmployees()[^1];
        CommandController.Instance.addCommand(new PersonDropCommand(employee, position));
        StandIn.EngineLoop.Run(1);
        return employee;
    }

    [Fact]
    public void JanitorSweepsTheLitterOffThePath()
    {
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(6.5f, 0f, 2.5f)));
        try
        {
            Janitor janitor = hire<Janitor>(park, Prefabs.Janitor, new Vector3(2.5f, 0f, 2.5f));
            Trash trash = new GameObject("Trash", typeof(Trash)).GetComponent<Trash>();
            trash.Initialize();
            trash.drop(new Vector3(5.7f, 0f, 2.8f));
            Path path = (Path)park.blockData.getBlock(new Vector3(5.5f, 0f, 2.5f));
            Assert.True(path.isDirty());

            int frame = 0;
            for (; frame < 60 * 120 && path.isDirty(); frame++)
            {
                StandIn.EngineLoop.Run(1);
            }

            Assert.False(path.isDirty());
            Assert.Equal(1, janitor.footpathsSwept);
        }
        finally
        {
            cleanup(park);
        }
    }
}
