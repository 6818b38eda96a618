using UnityEngine;

public class Singleton<T> where T : class, new()
{
    static T mInstance;

    public static T instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new T();
            }
            return mInstance;
        }
    }
}

/// <summary>
/// instance is the object in the scene, else a new GameObject named after T with T added.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T mInstance;

    public static T instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return mInstance;
        }
    }

    protected virtual void Awake()
    {
        if (mInstance == null)
        {
            mInstance = this as T;
        }
    }
}

public class SingletonBehaviour<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
}

/// <summary>
/// Receives the server's notifications through methods named after them.
/// </summary>
public class NetSingletonMonoBehaviour<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
    protected override void Awake()
    {
        base.Awake();
        NetManager.instance.Register(gameObject);
    }
}

/// <summary>
/// Runs coroutines for code that is not a MonoBehaviour or may be destroyed before they end.
/// </summary>
public class CoroutineProvider : SingletonMonoBehaviour<CoroutineProvider>
{
}
