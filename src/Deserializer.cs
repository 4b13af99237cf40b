using System;
using System.Collections.Generic;

/// <summary>
/// Bookkeeping for one load (a savegame or a blueprint): objects that can be referenced are
/// recorded under their saved id as they are read, and references between them are set only once
/// every object exists. Order of use: start, deserialize the objects, onAfterDeserialization,
/// Dispose.
/// </summary>
public class Deserializer : IDisposable
{
    public delegate void ResolveReference();

    public delegate void AfterDeserialization();

    private static Deserializer __instance;

    public static Deserializer Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new Deserializer();
            }

            return __instance;
        }
    }

    private readonly Dictionary<string, ISerialized> referenceableObjects = new Dictionary<string, ISerialized>();

    private readonly List<ResolveReference> resolveReferenceHandlers = new List<ResolveReference>();

    private readonly List<AfterDeserialization> afterDeserializationHandlers = new List<AfterDeserialization>();

    public void start()
    {
        Dispose();
    }

    /// <summary>
    /// A later object read with the same id replaces the earlier one.
    /// </summary>
    public void addReferenceableObject(ISerialized serializedObject, string id)
    {
        referenceableObjects[id] = serializedObject;
    }

    /// <summary>
    /// The object read with that id, or null when there is none or it is of another type.
    /// </summary>
    public T resolveReference<T>(string id) where T : class
    {
        if (id == null)
        {
            return null;
        }

        referenceableObjects.TryGetValue(id, out ISerialized serializedObject);
        return serializedObject as T;
    }

    public void addResolveReferenceHandler(ResolveReference resolveReference)
    {
        resolveReferenceHandlers.Add(resolveReference);
    }

    public void addAfterDeserializationHandler(AfterDeserialization afterDeserialization)
    {
        afterDeserializationHandlers.Add(afterDeserialization);
    }

    /// <summary>
    /// Sets the references first, then runs the handlers that need them set.
    /// </summary>
    public void onAfterDeserialization()
    {
        // Handlers may add further handlers while running, so these are indexed loops.
        for (int i = 0; i < resolveReferenceHandlers.Count; i++)
        {
            resolveReferenceHandlers[i]();
        }

        for (int i = 0; i < afterDeserializationHandlers.Count; i++)
        {
            afterDeserializationHandlers[i]();
        }

        resolveReferenceHandlers.Clear();
        afterDeserializationHandlers.Clear();
    }

    public void Dispose()
    {
        referenceableObjects.Clear();
        resolveReferenceHandlers.Clear();
        afterDeserializationHandlers.Clear();
    }
}
