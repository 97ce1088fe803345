/*
 * Plugin entry point. Load registers the BowNetInfo network event and injects the six custom
 * component types into IL2CPP so the patches can add and look them up with AddComponent and
 * GetComponent. Only then does it apply the Harmony patches that rely on those components.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Hook;
using BepInEx.Unity.IL2CPP.Utils;
using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace RecurveBow;


[BepInPlugin("com.obnodor.plugins.recurvebow", "Recurre Bow", "1.0.0.0")]
[BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.dak.CustomWeaponFramework", BepInDependency.DependencyFlags.HardDependency)]

public partial class Plugin : BasePlugin
{
    public static Harmony? Harmony { get; set; }
    
    
    public override void Load()
    {
        // Incoming BowNetInfo messages for this event name are sent to HandleNetInfo.
        NetworkAPI.RegisterEvent<BowNetInfo>(BowEventName, HandleNetInfo);

        ClassInjector.RegisterTypeInIl2Cpp<BowHandlerFP>();
        ClassInjector.RegisterTypeInIl2Cpp<BowHandlerTP>();
        ClassInjector.RegisterTypeInIl2Cpp<BowRetreiver>();
        ClassInjector.RegisterTypeInIl2Cpp<BowTester>();
        ClassInjector.RegisterTypeInIl2Cpp<ArrowHandler>();
        ClassInjector.RegisterTypeInIl2Cpp<ArrowCollider>();
        
        Harmony = new Harmony("com.fenveren.RecurveBow");
        // PatchAll applies every [HarmonyPatch] class in this assembly, including BowPatches.
        Harmony.PatchAll();
    }
    
    public void HandleNetInfo(ulong sender_ID, BowNetInfo BowNetData)
    {

    }

    /// <summary>
    /// Network payload. The heavy-attack patch fills commandtype with 5 and sets inback from the
    /// handler's inbackabs arrow count.
    /// </summary>
    public struct BowNetInfo
    {
        public uint commandtype;
        public int playerslotindex;
        public int inback;
        
        public BowNetInfo(uint commandtype, int playerslotindex, int inback)
        {
            this.commandtype = commandtype;
            this.playerslotindex = playerslotindex;
            this.inback = inback;
        }
    }

}
