using UnityEngine;

/// <summary>
/// A ScriptableObject asset of which the game has exactly one, loaded from Resources under the
/// type's name. When no asset is found a blank instance stands in, so Instance is never null.
/// </summary>
public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T instance;

    private static ResourceRequest loadRequest;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // A finished LoadAsync hands over its asset; otherwise the asset is loaded now.
                if (loadRequest != null && loadRequest.isDone)
                {
                    instance = loadRequest.asset as T;
                }

                if (instance == null)
                {
                    instance = Resources.Load<T>(typeof(T).Name);
                }

                if (instance == null)
                {
                    instance = CreateInstance<T>();
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Starts loading the asset in the background; Instance takes it once the request is done.
    /// </summary>
    public static ResourceRequest LoadAsync()
    {
        if (loadRequest == null)
        {
            loadRequest = Resources.LoadAsync<T>(typeof(T).Name);
        }

        return loadRequest;
    }
}
