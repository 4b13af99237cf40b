/*
 * Destroys batches of buildable objects, either all at once in multiplayer mode or spread over
 * frames by a Destructor made for each batch. Each Destructor calls destructStart and
 * destructDone, so currentDestructorCount is the number of batches still running.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestructManager : MonoBehaviour
{
    public int currentDestructorCount {get; private set;}

    private static DestructManager __instance;
    public static DestructManager Instance
    {
        get
        {
            // Created from the asset prefab on first use, and again after OnDestroy clears the
            // field.
            if (__instance == null)
            {
                __instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.destructManagerGO);
            }

            return __instance;
        }
    }

    private void Awake()
    {
        currentDestructorCount = 0;
    }

    private void OnDestroy()
    {
        __instance = null;
    }

    public void destruct(IList<BuildableObject> toDestroy)
    {
        // In multiplayer, every non-null object is destructed within this call.
        if (CommandController.Instance.isInMultiplayerMode())
        {
            foreach (BuildableObject buildableObject in toDestroy)
            {
                if (buildableObject != null)
                {
                    buildableObject.destruct();
                }
            }
            return;
        }

        GameObject destructorGameObject = new GameObject("Destructor");
        Destructor destructor = destructorGameObject.AddComponent<Destructor>();
        destructor.destruct(toDestroy);
    }

    public void destructStart()
    {
        this.currentDestructorCount++;
    }

    public void destructDone()
    {
        this.currentDestructorCount--;
    }
}
