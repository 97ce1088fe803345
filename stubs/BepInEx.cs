// Stand-in for BepInEx (IL2CPP) and Il2CppInterop, not the real loader: the attributes, the
// plug-in base class, the config path, the coroutine wrapper and the injected-type registry.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { }
    }

    public static class Paths
    {
        // BepInEx/config in a game install; the host sets it.
        public static string ConfigPath = "";
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();

        // Registers the type, as BepInEx does, and puts it on an object of its own.
        public T AddComponent<T>() where T : Component
        {
            Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<T>();
            return new GameObject(typeof(T).FullName).AddComponent<T>();
        }
    }
}

namespace BepInEx.Unity.IL2CPP.Utils.Collections
{
    public static class CollectionExtensions
    {
        // Hands the iterator on: the stand-in host runs managed iterators as they are.
        public static IEnumerator WrapToIl2Cpp(this IEnumerator routine) => routine;
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> registered = new();

        public static void RegisterTypeInIl2Cpp<T>() => registered.Add(typeof(T));

        // Under IL2CPP a plug-in's own behaviour must be registered before it is added.
        internal static void CheckRegistered(Type type)
        {
            if (type.Assembly != typeof(ClassInjector).Assembly && !registered.Contains(type))
                throw new InvalidOperationException($"{type.FullName} was not registered in Il2Cpp");
        }
    }
}

namespace Il2CppSystem
{
    public delegate void Action();
}
