// Stand-in for BepInEx, and for the MonoMod hook manager that it ships, which detours through Lib.Harmony.
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Only Name is kept here; BepInEx's attribute also keeps GUID and Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogWarning(object data) => Console.WriteLine("[Warning:" + sourceName + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error:" + sourceName + "] " + data);
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        [ThreadStatic] private static bool runOriginal;

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryAdd(method, new List<Delegate>()))
            {
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            hooks[method].Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate) => hooks[method].Remove(hookDelegate);

        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            Run(__originalMethod, hooks[__originalMethod].Count, __instance);
            return false;
        }

        private static void Run(MethodBase method, int hookCount, object self)
        {
            if (hookCount == 0)
            {
                runOriginal = true;
                // The original gets no arguments, and orig is an Action of the declaring type, so
                // only parameterless void methods hook as they would in MonoMod, which forwards
                // arguments and results.
                method.Invoke(self, null);
                return;
            }
            Action<object> orig = (obj) => Run(method, hookCount - 1, obj);
            hooks[method][hookCount - 1].DynamicInvoke(Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(method.DeclaringType), orig.Target, orig.Method), self);
        }
    }
}
