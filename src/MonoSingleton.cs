/*
 * A generic singleton base for components. Instance returns the cached object, otherwise one found
 * in the scene, otherwise a new GameObject named "Singleton_" plus the type. Awake caches only the
 * first instance, and later copies are left alive.
 */
using UnityEngine;

/// <summary>
/// Mono单例类，保证类始终有一个数据，直接从此类继承即可
/// </summary>
/// <typeparam name="T"></typeparam>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(T)) as T;
                if (_instance == null)
                {
                    _instance = new GameObject("Singleton_" + typeof(T)).AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
    }
}
