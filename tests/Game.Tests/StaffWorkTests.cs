using System.Linq;
using Parkitect.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Staff at work in a park made as ParkTests makes it, hired with the game's command, with play begun as the loader
/// begins it, and the park's own step run with frames.
/// </summary>
public class StaffWorkTests
{
    internal static Park makePark(params (Vector3 from, Vector3 to)[] paths)
    {
        // The park's scene comes with its own manager of payment processors, without those of parks before.
        Object.DestroyImmediate(PaymentProcessorManager.Instance.gameObject);
        Park park = PathTests.makePark(paths);
        GameController.Instance.isInScenarioEditor = false;
        // Play begins as the loader begins it once the park is there.
        EventManager.Instance.RaiseOnStartPlayingPark();
        StandIn.EngineLoop.Run(1);
        return park;
    }

    internal static T hire<T>(Park park, Prefabs prefab, Vector3 position) where T : Employee
    {
        CommandController.Instance.addCommand(new EmployeeHireCommand(prefab, 0));
        StandIn.EngineLoop.Run(1);
        T employee = (T)park.getEmployees()[^1];
        CommandController.Instance.addCommand(new PersonDropCommand(employee, position));
        StandIn.EngineLoop.Run(1);
        return employee;
    }

    [Fact]
    public void HaulerCarriesTheCratesTheShopsOrderedFromThePad()
    {
        // A shop selling one product of one resource, built as the player builds it, at each side of a path that
        // starts at a deliveries pad.
        Resource flour = ScriptableObject.CreateInstance<Resource>();
        flour.name = "Flour";
        flour.setCosts(0.5f);
        ConsumableProduct bun = new GameObject("Bun", typeof(ConsumableProduct)).GetComponent<ConsumableProduct>();
        bun.ingredients = new[] { new Ingredient { resource = flour } };
        ProductShop shopPrefab = new GameObject("BlankShop", typeof(ProductShop)).GetComponent<ProductShop>();
        shopPrefab.products = new Product[] { bun };
        shopPrefab.requiresShopkeeper = false;
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(6.5f, 0f, 2.5f)));
        assets.registerObject(shopPrefab);
        try
        {
            double money = park.parkInfo.money;
            CommandController.Instance.addCommand(new BlockBuildCommand(Prefabs.DeliveriesPadStandalone.ToString(), new Vector3(1.5f, 0f, 2.5f), Vector3.right));
            CommandController.Instance.addCommand(new BlockBuildCommand("BlankShop", new Vector3(5.5f, 0f, 3.5f), Vector3.back));
            CommandController.Instance.addCommand(new BlockBuildCommand("BlankShop", new Vector3(5.5f, 0f, 1.5f), Vector3.forward));
            StandIn.EngineLoop.Run(2);
            Assert.Equal(2, park.shops.Count);
            Assert.Single(park.deliveriesPads);
            // Each shop has ordered its crate as it opened, and can't sell before it comes.
            Assert.False(park.shops[0].canBeUsed());
            Handyman hauler = hire<Handyman>(park, Prefabs.Handyman, new Vector3(3.5f, 0f, 2.5f));

            for (int frame = 0; frame < 60 * 180 && park.shops.Exists(shop => ((ProductShop)shop).stock.getAmount(flour) == 0f); frame++)
            {
                StandIn.EngineLoop.Run(1);
            }

            foreach (Shop shop in park.shops)
            {
                Assert.True(((ProductShop)shop).stock.getAmount(flour) > 0f);
                Assert.True(shop.canBeUsed());
            }
            Assert.Equal(2, hauler.cratesDelivered);
            // The crates were bought as supplies.
            float supplies = park.parkInfo.getMonthlyTransactions()[^1].getSum(MonthlyTransactions.Transaction.SUPPLIES);
            Assert.True(supplies < 0f);
            Assert.Equal(money + supplies, park.parkInfo.money, 3);
        }
        finally
        {
            assets.unregisterObject(shopPrefab);
            PathTests.cleanup(park);
        }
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

            for (int frame = 0; frame < 60 * 120 && path.isDirty(); frame++)
            {
                StandIn.EngineLoop.Run(1);
            }

            Assert.False(path.isDirty());
            Assert.Equal(1, janitor.footpathsSwept);
        }
        finally
        {
            PathTests.cleanup(park);
        }
    }

    [Fact]
    public void JanitorGivenTheTrainingTheGameAsksForReachesTheNextLevel()
    {
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(6.5f, 0f, 2.5f)));
        try
        {
            Janitor janitor = hire<Janitor>(park, Prefabs.Janitor, new Vector3(2.5f, 0f, 2.5f));
            for (int k = 0; k < 20; k++)
            {
                janitor.raiseTrashBinsEmptied();
            }
            int level = janitor.experienceLevel;
            float units = janitor.calculateTrainingUnitsRequiredForNextLevel();
            Assert.True(units > 0f);

            // The units the game says are left to the next level, received as training hands them out.
            janitor.receiveTraining(units);

            Assert.Equal(level + 1, janitor.experienceLevel);
        }
        finally
        {
            PathTests.cleanup(park);
        }
    }

    [Fact]
    public void TrainingRoomTabListsOnlyTheStaffTrainingInThatRoom()
    {
        // Two training rooms of one seat each, built as the player builds them, their entrances on the path.
        TrainingRoom roomPrefab = new GameObject("BlankTrainingRoom", typeof(Waypoints), typeof(TrainingRoom)).GetComponent<TrainingRoom>();
        roomPrefab.xSize = roomPrefab.zSize = 1;
        new GameObject("seat").transform.parent = roomPrefab.transform;
        roomPrefab.GetComponent<Waypoints>().waypoints.Add(new Waypoint());
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        Park park = makePark((new Vector3(2.5f, 0f, 2.5f), new Vector3(6.5f, 0f, 2.5f)));
        assets.registerObject(roomPrefab);
        UIWindowFrame window = SceneryBuilderTests.blank<UIWindowFrame>(null, typeof(CanvasGroup), typeof(UITabGroup));
        try
        {
            CommandController.Instance.addCommand(new UtilityBuildingBuildCommand("BlankTrainingRoom", new Vector3(3.5f, 0f, 3.5f), Vector3.back));
            CommandController.Instance.addCommand(new UtilityBuildingBuildCommand("BlankTrainingRoom", new Vector3(5.5f, 0f, 3.5f), Vector3.back));
            StandIn.EngineLoop.Run(2);
            Janitor[] janitors = { hire<Janitor>(park, Prefabs.Janitor, new Vector3(2.5f, 0f, 2.5f)), hire<Janitor>(park, Prefabs.Janitor, new Vector3(2.5f, 0f, 2.5f)) };
            // The tab of the room farther from the staff, opened as training begins, and again once it has.
            TrainingRoom room = park.getUtilityBuildings().OfType<TrainingRoom>().Single(training => training.transform.position.x > 5f);
            UIListPanel openTab()
            {
                TrainingRoomInfoTab tab = SceneryBuilderTests.blank<TrainingRoomInfoTab>(window.transform);
                tab.setObject(room);
                return tab.GetComponentInChildren<UIListPanel>();
            }
            UIListPanel openedBefore = openTab();

            // The first trains in the nearer room, the second in this one.
            foreach (Janitor janitor in janitors)
            {
                CommandController.Instance.addCommand(new EmployeeChangeTrainingCommand(janitor, true));
                StandIn.EngineLoop.Run(2);
            }

            Assert.Equal(1, room.getTrainingStaffCount());
            Assert.Equal(new object[] { janitors[1] }, openedBefore.getEntries());
            Assert.Equal(new object[] { janitors[1] }, openTab().getEntries());
        }
        finally
        {
            Object.DestroyImmediate(window.gameObject);
            assets.unregisterObject(roomPrefab);
            PathTests.cleanup(park);
        }
    }

    [Fact]
    public void NamesComeFromTheLanguagesNameListsOrElseTheGames()
    {
        GameController controller = BlankAssets.newPark();
        controller.isInScenarioEditor = false;
        string locale = Settings.Instance.localeIsoCode;
        TranslationFileManager languages = ScriptableSingleton<TranslationFileManager>.Instance;
        try
        {
            // The game's lists, for a language without its own.
            Guest guest = controller.park.spawnGuest();
            Assert.Equal(guest.gender == Person.Gender.MALE ? "Adam" : "Anna", guest.forename);
            Assert.Equal("Blank", guest.surname);

            // A language with forenames of its own but no surnames.
            NameList forenames = ScriptableObject.CreateInstance<NameList>();
            forenames.setValues(new[] { "Ida", "Ole" }, new[] { 1f, 2f });
            languages.registerTranslationFile("Dansk", "da", forenames, forenames, null, "");
            Settings.Instance.localeIsoCode = "da";
            guest = controller.park.spawnGuest();
            Assert.Contains(guest.forename, new[] { "Ida", "Ole" });
            Assert.Equal("Blank", guest.surname);
        }
        finally
        {
            Settings.Instance.localeIsoCode = locale;
            Object.DestroyImmediate(languages);
            BlankAssets.endPark();
        }
    }

    [Fact]
    public void EachNameIsDrawnAsOftenAsItsShare()
    {
        string[] given = { "Ida", "Ole", "Bo" };
        NameList names = ScriptableObject.CreateInstance<NameList>();
        names.setValues(given, new[] { 1f, 3f, 6f });
        int[] drawn = new int[3];
        // Values spread evenly over the whole range the game draws from.
        for (int k = 0; k < 600; k++)
        {
            drawn[System.Array.IndexOf(given, names.getName((k + 0.5f) * names.getMaxProbabilityValue() / 600))]++;
        }
        Assert.Equal(new[] { 100, 200, 300 }, drawn);
    }
}
