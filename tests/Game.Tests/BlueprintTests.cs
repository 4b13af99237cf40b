/*
 * Saves a built deco as a blueprint image and reads it back. It makes an install folder and a
 * blank park, registers a deco prefab and a blueprint camera, and writes blank frame images. It
 * then builds the deco through the command controller and saves it with BlueprintSerializer. The
 * blueprint manager's listing and header are checked, and SavegameDeserializer reads the objects
 * back. The directories and assets must exist before the build and the save. The cleanup at the
 * end undoes the shared changes so that later tests start from the same state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BlueprintTests
{
    /// <summary>
    /// Builds a deco in a new park, saves it as a blueprint image as the save blueprint window does, finds it listed by
    /// the blueprint manager with its header, and reads the deco back out of the image.
    /// </summary>
    [Fact]
    public void SavedBlueprintReadsBack()
    {
        using InstallFolder install = new InstallFolder("blueprint");
        GameController.setupRequiredDirectories();

        GameController controller = BlankAssets.newPark();
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;

        // The game's assets, which are not written: a deco, the blueprint camera and the blueprint frame images.
        GameObject decoPrefab = new GameObject("Bench");
        // Kept inactive so that, as with the blank prefabs, only the copy the command builds wakes
        // up.
        decoPrefab.SetActive(false);
        decoPrefab.AddComponent<Deco>().price = 12f;
        // The build command below names the deco "Bench", the name of this registered prefab's
        // object.
        assets.registerObject(decoPrefab.GetComponent<Deco>());
        GameObject cameraPrefab = new GameObject("BlueprintCamera");
        new GameObject("Camera", typeof(Camera)).transform.SetParent(cameraPrefab.transform);
        assets.blueprintScreenshotCameraGO = cameraPrefab.AddComponent<BlueprintScreenshotCamera>();
        foreach (string image in new[] { "designsave_bg.png", "designsave_fg.png" })
        {
            File.WriteAllBytes(System.IO.Path.Combine(Application.streamingAssetsPath, image), new Texture2D(512, 512).EncodeToPNG());
        }

        assets.commandController.addCommand(new DecoBuildCommand("Bench", new Vector3(4.5f, 0f, 6.5f), Vector3.zero, Vector3.zero, 1f, null));
        // The prefab is excluded, so Single passes only if the command built exactly one copy.
        Deco deco = Object.FindObjectsOfType<Deco>().Single(d => d.gameObject != decoPrefab);
        // Settings is shared by every test, so the old manufacturer name is kept and restored in
        // the cleanup.
        string manufacturer = Settings.Instance.blueprintManufacturerName;
        Settings.Instance.blueprintManufacturerName = "Test Works";
        string path = System.IO.Path.Combine(GameController.blueprintsPath, "Bench.png");
        // The file is named Bench.png, but the header gets "My Bench", which is the name getName
        // returns below.
        new BlueprintSerializer(BlueprintCreationUtility.collectBlueprintedObjects(new SerializedMonoBehaviour[] { deco }, true), "My Bench").save(path);

        BlueprintFile file = Assert.Single(BlueprintManager.Instance.getAllBlueprints());
        Assert.Equal("My Bench", file.getName());
        Assert.Equal("Test Works", file.blueprintHeader.manufacturerName);
        Assert.Equal(new[] { "Bench" }, file.blueprintHeader.getDecoTypes());
        // With one deco priced 12, the approximate cost is 12.
        Assert.Equal(12f, file.blueprintHeader.approximateCost);
        using (SavegameDeserializer deserializer = new SavegameDeserializer(path, new SerializationContext(SerializationContext.Context.Blueprint)))
        {
            ISerialized[] read = deserializer.loadNextObject().ToArray();
            // The image holds the header first and then the deco, at the position it was built at.
            Assert.Equal(2, read.Length);
            Assert.IsType<BlueprintHeader>(read[0]);
            Deco readDeco = Assert.IsType<Deco>(read[1]);
            Assert.Equal(new Vector3(4.5f, 0f, 6.5f), readDeco.transform.position);
            Object.DestroyImmediate(readDeco.gameObject);
        }

        // The cleanup runs in reverse order of the setup. endPark comes last because it destroys
        // the controller and the park.
        BlueprintManager.Instance.unregisterFile(file);
        Settings.Instance.blueprintManufacturerName = manufacturer;
        assets.unregisterObject(decoPrefab.GetComponent<Deco>());
        assets.blueprintScreenshotCameraGO = null;
        foreach (GameObject go in new[] { deco.gameObject, decoPrefab, cameraPrefab })
        {
            Object.DestroyImmediate(go);
        }
        BlankAssets.endPark();
    }
}
