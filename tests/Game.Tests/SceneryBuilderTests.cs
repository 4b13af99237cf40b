using System;
using System.Linq;
using System.Reflection;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class SceneryBuilderTests
{
    /// <summary>
    /// Picks a scenery prefab in the deco build tab as the player does, points the mouse at a tile at the builder's
    /// fixed height, and places it as the click does: the build command builds the object, which drops in, and takes
    /// its price. Deco, walls and image banners share the deco builder; layered text has its own.
    /// </summary>
    [Theory]
    [InlineData(typeof(Deco))]
    [InlineData(typeof(LayeredText))]
    public void PickedSceneryIsPlacedThroughItsBuilder(Type type)
    {
        Deco prefab = null;
        try
        {
            playInBlankScene((controller, prefabs) =>
            {
                prefab = (Deco)blank(type, prefabs, 0, typeof(CustomSize), typeof(CustomColors));
                prefab.price = 10f;
                AssetManager.Instance.registerObject(prefab);
                // Out of the scenario editor, so that building costs money, on land the park owns.
                controller.isInScenarioEditor = false;
                controller.park.getTerrain(5, 5).Ownership = OwnershipState.OWNED;
                Builder builder = blank<DecoBuilderTab>(prefabs).startBuilderFor(prefab);
                builder.setFixedGhostHeight(0f);
                StandIn.EngineLoop.Run(2);
                double money = controller.park.parkInfo.money;
                typeof(Builder).GetMethod("buildObjects", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(builder, null);
                StandIn.EngineLoop.Run(3);

                // Built beside the park's fences, which are decos too.
                Deco built = Object.FindObjectsOfType<Deco>().Single(deco => !deco.isPreview && deco.GetType() == type);
                Assert.True(built.transform.position.y > 0.1f);
                StandIn.EngineLoop.Run(60);
                Assert.True(Vector3.Distance(new Vector3(5.5f, 0f, 5.5f), built.transform.position) < 0.001f);
                Assert.Equal(money - 10, controller.park.parkInfo.money, 3);
            });
        }
        finally
        {
            if (prefab != null)
            {
                AssetManager.Instance.unregisterObject(prefab);
            }
            typeof(Builder).GetField("hasFixedGhostHeight", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }
    }

    /// <summary>
    /// The build tab's category list: collapsing and expanding a category with its arrow leaves the selection as it is.
    /// </summary>
    [Fact]
    public void ExpandingACategoryLeavesTheSelection()
    {
        UICategorizedListPanel panel = blank<UICategorizedListPanel>(null);
        try
        {
            // The entry prefab is a root entry: it has no parent entry.
            CategoryTagEntry prefab = (CategoryTagEntry)typeof(UICategorizedListPanel).GetField("categoryEntryGO", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
            Object.DestroyImmediate(prefab.parent.gameObject);
            panel.setCategoryTagsExtractor(entry => new[] { (string)entry });
            panel.addEntry("Rides/Coasters");
            panel.addEntry("Shops");
            StandIn.EngineLoop.Run(1);
            CategoryTagEntry rides = panel.GetComponentsInChildren<CategoryTagEntry>().Single(entry => entry.entryPath == "Rides");
            CategoryTagEntry shops = panel.GetComponentsInChildren<CategoryTagEntry>().Single(entry => entry.entryPath == "Shops");
            shops.toggle.isOn = true;

            // As the arrow's expand toggle calls it.
            rides.toggleExpand(false);
            rides.toggleExpand(true);

            Assert.True(shops.toggle.isOn);
            Assert.False(rides.toggle.isOn);
        }
        finally
        {
            Object.DestroyImmediate(panel.gameObject);
        }
    }

    /// <summary>
    /// Plays a new park (BlankAssets.newPark) in the blank scene, then takes the scene and the park away and gives the
    /// asset managers their values back.
    /// </summary>
    internal static void playInBlankScene(Action<GameController, Transform> play)
    {
        GameController controller = BlankAssets.newPark();
        GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
        (object owner, FieldInfo field, object value)[] assets = new object[] { AssetManager.Instance, UIAssetManager.Instance }
            .SelectMany(owner => owner.GetType().GetFields().Select(field => (owner, field, field.GetValue(owner)))).ToArray();
        try
        {
            play(controller, blankScene(controller));
        }
        finally
        {
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects().Except(roots).Reverse())
            {
                Object.DestroyImmediate(root);
            }
            foreach ((object owner, FieldInfo field, object value) in assets)
            {
                field.SetValue(owner, value);
            }
            UIWorldSpaceController.Instance = null;
            CameraControllerWorldSpaceUI.Instance = null;
            UIWorldOverlayController.Instance = null;
            BlankAssets.endPark();
        }
    }

    /// <summary>
    /// The scene's parts a builder touches, with a main camera looking straight down at the middle of tile (5, 5), and
    /// the prefabs it makes, under the inactive object returned, as the engine keeps its assets out of the scene.
    /// </summary>
    private static Transform blankScene(GameController controller)
    {
        Camera camera = blank<Camera>(null);
        camera.tag = "MainCamera";
        camera.orthographic = true;
        camera.orthographicSize = 0f;
        camera.transform.SetPositionAndRotation(new Vector3(5.5f, 10f, 5.5f), Quaternion.Euler(90f, 0f, 0f));
        // The main light, which the land's mesh chunks are rendered with.
        controller.lightRig = blank<LightRig>(null);
        blank<CameraControllerWorldSpaceUI>(null, typeof(Camera));
        blank<UIWorldSpaceController>(null);
        blank<UIWorldOverlayController>(null);
        blank<HintMessages>(null, typeof(CanvasGroup));
        // As GameController.Awake makes them.
        foreach (string projector in new[] { "terrainGridProjector", "terrainGridBuilderProjector" })
        {
            typeof(GameController).GetProperty(projector).SetValue(controller, blank<TerrainGridProjector>(null, typeof(Light)));
        }
        Transform prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        AssetManager assets = AssetManager.Instance;
        UIAssetManager uiAssets = UIAssetManager.Instance;
        assets.decoBuilderGO = blank<DecoBuilder>(prefabs);
        assets.layeredTextBuilder = blank<LayeredTextBuilder>(prefabs);
        assets.builderHeightMarkerGO = blank<BuilderHeightMarker>(prefabs, typeof(Projector));
        uiAssets.uiWorldSpaceTextGO = blank<UIWorldSpaceText>(prefabs);
        uiAssets.heightLineDrawerGO = blank<HeightLineDrawer>(prefabs, typeof(MeshFilter), typeof(MeshRenderer));
        uiAssets.moneyLabelGO = blank<MoneyLabel>(prefabs, typeof(CanvasGroup));
        uiAssets.uiWindowsControllerGO = blank<UIWindowsController>(prefabs);
        uiAssets.uiWindowFrameGO = blank<UIWindowFrame>(prefabs, typeof(CanvasGroup));
        blank<UIWindowTitlebar>(uiAssets.uiWindowFrameGO.transform);
        uiAssets.layeredTextInfoWindow = blank<LayeredTextInfoWindow>(prefabs);
        uiAssets.layeredTextInfoWindow.GetComponentInChildren<UISizeChangerButton>(true).gameObject.AddComponent<Toggle>();
        return prefabs;
    }

    internal static T blank<T>(Transform parent, params Type[] with) where T : Component
    {
        return (T)blank(typeof(T), parent, 3, with);
    }

    /// <summary>
    /// A blank object carrying the component and the others given, whose serialized object fields point at blank
    /// children (depth levels down); it wakes once they are set, as one loaded from a scene or prefab does.
    /// </summary>
    private static Component blank(Type type, Transform parent, int depth, params Type[] with)
    {
        GameObject go = new GameObject(type.Name, typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (Type other in with)
        {
            go.AddComponent(other);
        }
        Component component = go.GetComponent(type) ?? go.AddComponent(type);
        for (Type t = type; depth > 0 && t != typeof(MonoBehaviour) && typeof(MonoBehaviour).IsAssignableFrom(t); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && field.GetValue(component) == null)
                {
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, blank(typeof(Transform), go.transform, 0).gameObject);
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        field.SetValue(component, blank(field.FieldType, go.transform, depth - 1));
                    }
                }
            }
        }
        go.SetActive(true);
        return component;
    }
}
