/*
 * Lazily creates one instance of T per closed generic type on the first read of Instance, building
 * it through T's non-public parameterless constructor.
 */
using System;
using System.Reflection;

namespace ElteNo.EventHandlers;

public class Singleton<T> where T : class
{
    private static T _instance;

    protected Singleton() { }

    private static T CreateInstance()
    {
        // T must declare a non-public parameterless instance constructor, because a public
        // constructor does not match these binding flags.
        ConstructorInfo ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { }, new ParameterModifier[] { });
        return (T)ctor.Invoke(null);
    }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = CreateInstance();
            }
            return _instance;
        }
    }
}
