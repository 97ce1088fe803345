/*
 * Adds a bow to GTFO as a melee gear item and keeps each player's bow and arrows in step across
 * the network. Load applies Harmony patches, registers two network events and the injected
 * component types, and then defers Initialize until startup assets are loaded. Initialize builds
 * the handle model and the first- and third-person prefabs, then creates a chain of data blocks
 * whose persistent IDs feed into one another, ending in an offline gear JSON string. At runtime,
 * ReceiveBowNetInfo and ReceiveArrowNetInfo match the sender to a player in the level. They then
 * drive that player's BowHandlerTP, or the ArrowHandler entries in the shared static arrowinfo
 * table, which is keyed by player slot and then arrow index.
 */
using AssetShards;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using FluffyUnderware.DevTools.Extensions;
using GameData;
using Gear;
using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Localization;
using Player;
using Enemies;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using HideFlags = UnityEngine.HideFlags;
using Transform = UnityEngine.Transform;
using System.Diagnostics.CodeAnalysis;
using SNetwork;
using Agents;

namespace RecurveBow;

/// <summary>
/// BepInDependency makes BepInEx load the GTFO-API plugin before this one, so the NetworkAPI and
/// AssetAPI calls used in Load and Initialize are available.
/// </summary>
[BepInPlugin("RecurveBow", "RecurveBow", "0.0.1")]
[BepInDependency("dev.gtfomodding.gtfo-api")]
public class Plugin : BasePlugin
{

    /// <summary>
    /// Root object that holds the bow handle model, created in Initialize and registered as an
    /// asset. It stays null until Initialize runs.
    /// </summary>
    public static GameObject gearpart = null;
    /// <summary>
    /// Persistent ID of the handle part data block, set in Initialize and written into the offline
    /// gear JSON in place of the GEARPART token.
    /// </summary>
    public static uint gearpid = 0;
    /// <summary>
    /// Persistent ID of the bow's ItemDataBlock, set in Initialize and used as the gear category's
    /// BaseItem.
    /// </summary>
    public static uint basepid = 0;
    /// <summary>
    /// Persistent ID of the bow gear category, written into the offline gear JSON in place of
    /// GEARCATEGORY.
    /// </summary>
    public static uint gearcatpid = 0;
    /// <summary>
    /// Persistent ID of the FPS settings block, used both by the item's FPSSettings and by the
    /// ITEMFPS token in the JSON.
    /// </summary>
    public static uint itemfpspid = 0;
    public static int arrowindex = 0;

    /// <summary>
    /// Live arrows, keyed first by player slot and then by arrow index. Slots 0 through 16 are
    /// pre-seeded, each holding a null entry at index 0, and packets for any other slot are
    /// dropped. Status 0 packets add or replace entries, status 5 packets remove them, and HasArrow
    /// treats a null entry the same as a missing one.
    /// </summary>
    public static Dictionary<int, Dictionary<int, ArrowHandler>> arrowinfo = new()
    {
        { 0, new() { { 0, null } } },
        { 1, new() { { 0, null } } },
        { 2, new() { { 0, null } } },
        { 3, new() { { 0, null } } },
        { 4, new() { { 0, null } } },
        { 5, new() { { 0, null } } },
        { 6, new() { { 0, null } } },
        { 7, new() { { 0, null } } },
        { 8, new() { { 0, null } } },
        { 9, new() { { 0, null } } },
        { 10, new() { { 0, null } } },
        { 11, new() { { 0, null } } },
        { 12, new() { { 0, null } } },
        { 13, new() { { 0, null } } },
        { 14, new() { { 0, null } } },
        { 15, new() { { 0, null } } },
        { 16, new() { { 0, null } } },
    };

    /// <summary>
    /// Wire payload for one arrow event. The receiver uses SLOT and ARROWINDEX to locate the arrow
    /// in arrowinfo and STATUS to choose the action.
    /// </summary>
    public struct ArrowNetInfo
    {
        /// <summary>
        /// Event name used when the handler is registered in Load. It evaluates to "ArrowNetInfo",
        /// and sender and receiver must use the same string for packets to be delivered.
        /// </summary>
        public static string NetworkIdentity => nameof(ArrowNetInfo);

        public int ARROWINDEX;
        public int SLOT;
        public UnityEngine.Vector3 POSITION;
        public UnityEngine.Vector3 DIRECTION;
        public float SPEED;
        /// <summary>
        /// ReceiveArrowNetInfo acts on 0 (create and shoot), 2 (stop), 3 (swap in a prop model), 4
        /// (attach to an enemy) and 5 (destroy). Any other value only produces the log line.
        /// </summary>
        public int STATUS;
        /// <summary>
        /// Written into the replicator's keyPlusOne on receipt. Zero means no enemy is looked up.
        /// </summary>
        public uint ENEMYAGENT;

        public ArrowNetInfo(int arrowindex, int slot, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float speed, int status, uint enemyagent)
        {
            ARROWINDEX = arrowindex;
            SLOT = slot;
            POSITION = position;
            DIRECTION = direction;
            SPEED = speed;
            STATUS = status;
            ENEMYAGENT = enemyagent;

            // Every packet built with this constructor is logged, one line per arrow event.
            UnityEngine.Debug.Log($"RecurveBow - ArrowNet - sent a package {arrowindex} - {slot} - {position.ToString()} - {direction.ToString()} - {speed} - {status} - {enemyagent}");
        }
    }

    /// <summary>
    /// Local mirror of ArrowNetInfo with the same fields. Building one does not log.
    /// </summary>
    public struct ArrowInfo
    {
        public int ARROWINDEX;
        public int SLOT;
        public UnityEngine.Vector3 POSITION;
        public UnityEngine.Vector3 DIRECTION;
        public float SPEED;
        public int STATUS;
        public uint ENEMYAGENT;

        public ArrowInfo(int arrowindex, int slot, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float speed, int status, uint enemyagent)
        {
            ARROWINDEX = arrowindex;
            SLOT = slot;
            POSITION = position;
            DIRECTION = direction;
            SPEED = speed;
            STATUS = status;
            ENEMYAGENT = enemyagent;
        }

        /// <summary>
        /// Copies a received packet field by field, giving an ArrowInfo with identical values.
        /// </summary>
        public ArrowInfo(ArrowNetInfo network)
        {
            ARROWINDEX = network.ARROWINDEX;
            SLOT = network.SLOT;
            POSITION = network.POSITION;
            DIRECTION = network.DIRECTION;
            SPEED = network.SPEED;
            STATUS = network.STATUS;
            ENEMYAGENT = network.ENEMYAGENT;
        }

    }

    /// <summary>
    /// Wire payload for a bow state change. FUNC chooses the action in ReceiveBowNetInfo, and
    /// AMMOCOUNT is written into the handler's inbackabs for every FUNC value.
    /// </summary>
    public struct BowNetInfo
    {
        /// <summary>
        /// Evaluates to "BowNetInfo" and is used as the registered event name in Load.
        /// </summary>
        public static string NetworkIdentity => nameof(BowNetInfo);

        public int FUNC;
        public int SLOT;
        public int AMMOCOUNT;

        public BowNetInfo(int func, int slot, int ammocount)
        {
            FUNC = func;
            SLOT = slot;
            AMMOCOUNT = ammocount;

            // Logged for every packet built with this constructor.
            UnityEngine.Debug.Log($"RecurveBow - BowNet - sent a package {func} - {slot} - {ammocount}");
        }
    }

    /// <summary>
    /// Local mirror of BowNetInfo. Building one does not log.
    /// </summary>
    public struct BowInfo
    {
        public int FUNC;
        public int SLOT;
        public int AMMOCOUNT;

        public BowInfo(int func, int slot, int ammocount)
        {
            FUNC = func;
            SLOT = slot;
            AMMOCOUNT = ammocount;
        }

        /// <summary>
        /// Field-by-field copy from a received packet.
        /// </summary>
        public BowInfo(BowNetInfo network)
        {
            FUNC = network.FUNC;
            SLOT = network.SLOT;
            AMMOCOUNT = network.AMMOCOUNT;
        }
    }



    /// <summary>
    /// Plugin entry point. Everything here only sets things up; the gear itself is created later,
    /// by Initialize.
    /// </summary>
    public override void Load()
    {
        // PatchAll applies every Harmony patch class found in this assembly.
        new Harmony("RecurveBow").PatchAll();
        // Routes incoming BowNetInfo packets to ReceiveBowNetInfo under the name that the struct
        // provides.
        NetworkAPI.RegisterEvent<BowNetInfo>(BowNetInfo.NetworkIdentity, RecurveBow.ReceiveBowNetInfo);
        NetworkAPI.RegisterEvent<ArrowNetInfo>(ArrowNetInfo.NetworkIdentity, RecurveBow.ReceiveArrowNetInfo);
        // Puts a RecurveBow component on a BepInEx-managed object and keeps a reference to it, so
        // its Initialize method can be hooked below.
        RecurveBow rb = AddComponent<RecurveBow>();
        // Injected types must be registered with IL2CPP before Unity can add them as components.
        // Initialize attaches BowHandlerFP and BowHandlerTP to prefabs, and ReceiveArrowNetInfo
        // adds ArrowHandler at runtime.
        ClassInjector.RegisterTypeInIl2Cpp<BowHandlerFP>();
        ClassInjector.RegisterTypeInIl2Cpp<BowHandlerTP>();
        ClassInjector.RegisterTypeInIl2Cpp<BowCreator>();
        ClassInjector.RegisterTypeInIl2Cpp<ArrowHandler>();
        // Initialize needs the asset shard manager and the data block tables to be ready, so it
        // runs on this event and not directly inside Load. The cast wraps the managed method as an
        // IL2CPP delegate.
        AssetShardManager.OnStartupAssetsLoaded += (Il2CppSystem.Action)rb.Initialize;
    }
    /// <summary>
    /// Component that holds the two network receive handlers and the one-time gear setup.
    /// </summary>
    public class RecurveBow : MonoBehaviour
    {

        /// <summary>
        /// Handles one arrow event from another client. It first resolves the sender to a
        /// PlayerAgent and checks that the slot is known. It then optionally resolves the hit enemy
        /// and runs the branch that matches STATUS against the arrow stored at
        /// arrowinfo[SLOT][ARROWINDEX].
        /// </summary>
        public static void ReceiveArrowNetInfo(ulong sender, ArrowNetInfo netInfo)
        {

            // Stays null unless the enemy lookup below succeeds. Only statuses 3 and 4 read it.
            EnemyAgent hitenemy = default;

            Debug.Log(
                "received data from sender " + sender.ToString() + ": "
                + "arrowindex:" + netInfo.ARROWINDEX.ToString() + " "
                + "slot:" + netInfo.SLOT.ToString() + " "
                + "position:" + netInfo.POSITION.ToString() + " "
                + "direction:" + netInfo.DIRECTION.ToString() + " "
                + "speed:" + netInfo.SPEED.ToString() + " "
                + "status:" + netInfo.STATUS.ToString() + " "
                + "enemyagent:" + netInfo.ENEMYAGENT.ToString()
                );

            // 20 serves as a "not found" sentinel, because no player list index reaches it.
            int playerIndex = 20;
            // The loop scans every player without stopping early, so if several players matched,
            // the last one would win.
            for (int i = 0; i < PlayerManager.PlayerAgentsInLevel.Count; i++)
            {
                PlayerAgent player = PlayerManager.PlayerAgentsInLevel[i];
                if (sender == player.m_replicator.OwningPlayer.Lookup)
                {
                    playerIndex = i;
                }
            }
            // Packets from senders who are not players in the level are dropped here, before
            // anything else happens.
            if (playerIndex == 20) { return; }
            PlayerAgent senderplayer = PlayerManager.PlayerAgentsInLevel[playerIndex];
            UnityEngine.Debug.Log($"RecurveBow - player {senderplayer.PlayerName} is sender {senderplayer.Sync.Replicator.OwningPlayer.Lookup} in slot {senderplayer.PlayerSlotIndex}");
            // Only slots 0 through 16 exist as keys, so a packet for slot 17 returns here without
            // any effect.
            if (!arrowinfo.ContainsKey(netInfo.SLOT)) { return; }

            // An ENEMYAGENT of 0 skips the lookup, which leaves hitenemy null.
            if (netInfo.ENEMYAGENT > 0)
            {
                SNetwork.SNetStructs.pReplicator key = default;
                // The ushort cast keeps only the low 16 bits, so a value of 65537 would become a
                // key of 1.
                key.keyPlusOne = (ushort)netInfo.ENEMYAGENT;
                pAgent preplicator = default;
                preplicator.pRep = key;
                // TryCast gives null when the replicated agent is not an EnemyAgent, so hitenemy
                // can still be null after a successful TryGet.
                if (preplicator.TryGet(out var agent)) { hitenemy = agent.TryCast<EnemyAgent>(); }
            }

            // Status 0 creates a new arrow on this client at the sender's launch position.
            if (netInfo.STATUS == 0)
            {
                UnityEngine.Debug.Log($"RecurveBow - arrownet - player {senderplayer.PlayerName} sent an arrow swishhh (arrow {netInfo.ARROWINDEX} ) ..");
                // DIRECTION is applied as Euler angles, not as a direction vector, so the sender
                // must fill it with a rotation.
                GameObject arrowparent = new GameObject($"Arrow_{senderplayer.PlayerName}_{netInfo.ARROWINDEX}")
                {
                    transform =
                    {
                        position = netInfo.POSITION,
                        eulerAngles = netInfo.DIRECTION
                    },
                };
                var arrowhandler = arrowparent.AddComponent<ArrowHandler>();
                arrowhandler.position = netInfo.POSITION;
                arrowhandler.direction = netInfo.DIRECTION;
                // Links the arrow to the sender's third-person melee weapon, taken from the
                // sender's player hierarchy.
                arrowhandler.weapontp = senderplayer.gameObject.GetComponentInChildren<MeleeWeaponThirdPerson>();
                arrowhandler.speed = netInfo.SPEED;
                arrowhandler.arrowindex = netInfo.ARROWINDEX;
                // Shoot runs once the position, direction, weapon, speed and index are set,
                // because it works from those fields.
                arrowhandler.Shoot();
                // The new handler takes the place of whatever was stored under this slot and
                // index, including the pre-seeded null at index 0.
                arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX] = arrowhandler;
            }

            // Status 2 halts an arrow that is already in flight.
            if (netInfo.STATUS == 2)
            {
                UnityEngine.Debug.Log($"RecurveBow - arrownet - stopping {senderplayer.PlayerName} arrow number {netInfo.ARROWINDEX} ..");
                if (HasArrow(netInfo))
                {
                    // The Post call plays an audio event on the arrow. The numeric ID is passed
                    // through as given.
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].audio.Post(3762526143U, true);
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].speed = 0;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].status = 2;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].velocity = Vector3.zero;
                    // Snaps the arrow to the sender's reported stop point, so this copy ends up
                    // where the sender's copy stopped.
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].transform.position = netInfo.POSITION;
                }
            }

            // Status 3 replaces the flying arrow model with a static prop model.
            if (netInfo.STATUS == 3)
            {
                UnityEngine.Debug.Log($"RecurveBow - arrownet - creating prop for {senderplayer.PlayerName} arrow number {netInfo.ARROWINDEX} ..");
                if (HasArrow(netInfo))
                {
                    // The old arrow model is destroyed before the prop is built, so the handler
                    // never holds two models at once.
                    Destroy(arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow);
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow = Instantiate(ArrowHandler.Build(true));
                    Light light = arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.AddComponent<Light>();
                    light.range = 1;
                    light.intensity = 0.6f;
                    // Because this sets the texture on sharedMaterial, every renderer that uses
                    // the same material also turns gray.
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.name = "Arrow_Prop";
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].transform.position = netInfo.POSITION;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.transform.parent = arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].transform;
                    // An unresolved enemy does not clear a hitagent set earlier, so an earlier hit
                    // still counts.
                    if (hitenemy != null) { arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].hitagent = hitenemy; }
                    if (arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].hitagent != null)
                    {
                        // When an enemy is known, the handler moves to that enemy's position and
                        // not to the packet position.
                        arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].transform.position = arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].hitagent.Position;
                    }
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.transform.localPosition = new Vector3(0, 0, 0);
                    // The prop is reset to the handler's origin and stretched to a thin rod: 0.05
                    // wide, 2 long and 0.05 deep.
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.transform.localScale = new Vector3(0.05f, 2, 0.05f);
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].proparrowbuilt = true;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].status = 3;
                }
            }

            // Status 4 sticks the arrow into an enemy. It needs both a resolved enemy and an
            // existing arrow.
            if (netInfo.STATUS == 4)
            {
                UnityEngine.Debug.Log($"RecurveBow - arrownet - attaching {senderplayer.PlayerName} arrow number {netInfo.ARROWINDEX} on to enemy..");
                if (hitenemy != null && HasArrow(netInfo))
                {
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].hitagent = hitenemy;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].enemyhit = true;
                    // Parenting to AimTarget makes the arrow model follow the enemy's aim target
                    // as it moves.
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.transform.parent = hitenemy.AimTarget;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow.transform.localPosition = Vector3.zero;
                    arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].status = 4;
                }
            }

            // Status 5 removes the arrow from this client completely.
            if (netInfo.STATUS == 5)
            {
                UnityEngine.Debug.Log($"RecurveBow - arrownet - destroying {senderplayer} arrow number {netInfo.ARROWINDEX} ..");
                if (HasArrow(netInfo))
                {
                    // The tip, the model and the handler object are all destroyed before the
                    // dictionary entry is dropped.
                    Destroy(arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrowtip);
                    Destroy(arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].arrow);
                    Destroy(arrowinfo[netInfo.SLOT][netInfo.ARROWINDEX].gameObject);
                    // Once the entry is removed, later packets for this index fail HasArrow until
                    // a status 0 packet adds it again.
                    arrowinfo[netInfo.SLOT].Remove(netInfo.ARROWINDEX);
                }
            }

        }

        /// <summary>
        /// True only when the slot exists, the index exists under it, and the stored handler is not
        /// null. This lets the status branches ignore packets for unknown or finished arrows.
        /// </summary>
        private static bool HasArrow(ArrowNetInfo netInfo)
        {
            return arrowinfo.TryGetValue(netInfo.SLOT, out var slotarrows)
                && slotarrows.TryGetValue(netInfo.ARROWINDEX, out var arrow)
                && arrow != null;
        }

        /// <summary>
        /// Handles one bow state change from another client. It resolves the sender the same way
        /// ReceiveArrowNetInfo does, then drives the BowHandlerTP on that player's third-person
        /// bow.
        /// </summary>
        public static void ReceiveBowNetInfo(ulong sender, BowNetInfo netInfo)
        {

            Debug.Log(
                "RecurveBow - received data from sender " + sender.ToString() + ": "
                + "func:" + netInfo.FUNC.ToString() + " "
                + "slot:" + netInfo.SLOT.ToString() + " "
                + "ammocount:" + netInfo.AMMOCOUNT.ToString()
                );

            // Same sentinel lookup as in ReceiveArrowNetInfo. Unknown senders return before any
            // handler is touched.
            int playerIndex = 20;
            for (int i = 0; i < PlayerManager.PlayerAgentsInLevel.Count; i++)
            {
                PlayerAgent player = PlayerManager.PlayerAgentsInLevel[i];
                if (sender == player.m_replicator.OwningPlayer.Lookup)
                {
                    playerIndex = i;
                }
            }
            if (playerIndex == 20) { return; }
            PlayerAgent senderplayer = PlayerManager.PlayerAgentsInLevel[playerIndex];
            UnityEngine.Debug.Log($"RecurveBow - player {senderplayer.PlayerName} is sender {senderplayer.Sync.Replicator.OwningPlayer.Lookup} in slot {senderplayer.PlayerSlotIndex}");

            // Found by searching the sender's hierarchy. The component is present because
            // Initialize attaches BowHandlerTP to the third-person prefab.
            BowHandlerTP bowhandler = senderplayer.gameObject.GetComponentInChildren<BowHandlerTP>();
            // For every FUNC value, the current animation sequence is stopped and the Animator is
            // disabled before the action runs. This way the handler's own Start methods control
            // the pose, not the stock melee animator.
            bowhandler.weapon.StopAnimationSequenceCoroutine();
            bowhandler.weapon.GetComponentInChildren<Animator>().enabled = false;
            // Ammo is synchronised on every packet, including packets whose FUNC matches no branch
            // below.
            bowhandler.inbackabs = netInfo.AMMOCOUNT;

            // FUNC 0 clears every running flag before StartIdle is called, so no reload, aim,
            // charge or shove stays marked as active.
            if (netInfo.FUNC == 0)
            {
                bowhandler.reloadrunning = false;
                bowhandler.aimrunning = false;
                bowhandler.chargearrowrunning = false;
                bowhandler.shoverunning = false;
                bowhandler.StartIdle();
            }
            // FUNC 1 and FUNC 5 both trigger StartReload.
            if (netInfo.FUNC == 1)
            {
                bowhandler.StartReload();
            }
            if (netInfo.FUNC == 3)
            {
                bowhandler.StartAim();
            }
            if (netInfo.FUNC == 4)
            {
                bowhandler.StartChargeArrow();
            }
            if (netInfo.FUNC == 5)
            {
                bowhandler.StartReload();
            }
            // FUNC 6 only sets clipabs to zero and starts no animation.
            if (netInfo.FUNC == 6)
            {
                bowhandler.clipabs = 0;
            }

        }

        /// <summary>
        /// One-time gear setup. Each data block is created before the block that refers to its
        /// persistentID: handle part, then animation set, archetype, FPS settings, item, gear
        /// category and finally the offline gear entry.
        /// </summary>
        public void Initialize()
        {
            // Loads an extra asset shard additively, so scenes that are already loaded stay in
            // place.
            AssetShardManager.LoadShard(AssetShardManager.GetShardName((AssetBundleName)140, (AssetBundleShard)10), LoadSceneMode.Additive);

            // melee
            Debug.Log("RecurceBow - building weapon..");
            // The holder object gets the same asset name as the model underneath it.
            Plugin.gearpart = new GameObject("Handle_Bow_1");
            // HideAndDontSave keeps the template out of the hierarchy and stops it from being
            // unloaded when scenes change.
            Plugin.gearpart.hideFlags = HideFlags.HideAndDontSave;
            Plugin.gearpart.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
            // Placed 1000 units up, so the template is out of the play space.
            Plugin.gearpart.transform.position = new Vector3(0, 1000, 0);
            // BowCreator.Build produces the handle mesh, and this step instantiates a copy of it.
            GameObject gearpartobj = UnityEngine.Object.Instantiate<GameObject>(BowCreator.Build());
            // The collider is removed, so the handle model does not take part in physics or
            // raycasts.
            UnityEngine.Object.Destroy(gearpartobj.GetComponent<UnityEngine.Collider>());
            gearpartobj.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
            gearpartobj.name = "Handle_Bow_1";
            gearpartobj.transform.SetParent(Plugin.gearpart.transform);
            // Non-uniform scale turns the built mesh into the handle's proportions: 0.6 wide, 1.5
            // tall and 0.3 deep.
            gearpartobj.transform.localScale = new Vector3(0.6f, 1.5f, 0.3f);
            gearpartobj.hideFlags = HideFlags.HideAndDontSave;
            // This path string must match parthandle.General.Model below exactly, because the game
            // finds the model by that name.
            AssetAPI.RegisterAsset("Assets/Teldenix/BowHandle.prefab", Plugin.gearpart);
            GearMeleeHandlePartDataBlock parthandle = GameDataBlockBase<GearMeleeHandlePartDataBlock>.AddNewBlock();
            parthandle.name = "recurve_bow_handle";
            parthandle.General.Model = "Assets/Teldenix/BowHandle.prefab";
            // A GearCategoryFilter of 0 is set explicitly on the new part.
            parthandle.General.GearCategoryFilter = 0U;
            parthandle.General.AssetBundle = (AssetBundleName)160;
            parthandle.General.BundleShard = (AssetBundleShard)9;
            // Stored for the GEARPART token in the offline gear JSON.
            gearpid = parthandle.persistentID;

            // These clip names match the Name fields used in the animation set blocks below.
            List<string> Animations = new();
            Animations.Add("Bow_Idle");
            Animations.Add("Bow_settle");
            Animations.Add("Bow_Walk");
            Animations.Add("Bow_chargeup_cancel");
            Animations.Add("Bow_chargeup2_cancel");
            Animations.Add("Bow_Hit");
            Animations.Add("Bow_Hit2");
            Animations.Add("Bow_Push");
            Animations.Add("Bow_Chargeup");
            Animations.Add("Bow_Chargeup2");
            Animations.Add("Bow_ChargeupRelease");
            Animations.Add("Bow_ChargeupRelease2");
            Animations.Add("Bow_Idle_crouch");
            Animations.Add("Bow_SwingLeft");
            Animations.Add("Bow_SwingLeft_crouch");
            Animations.Add("Bow_Charge_Left_Start");
            Animations.Add("Bow_Charge_Left_Start_Crouch");
            Animations.Add("Bow_Charge_Left_Release");
            Animations.Add("Bow_Charge_Left_Release_Crouch");
            List<AnimationClip> extraanims = new();
            foreach (var item in Animations)
            {
                // Each clip is an empty AnimationClip that carries only a name and a single event.
                AnimationClip clip = new();
                clip.name = item;
                // Each clip fires an event that calls a function named Bow_Anim, at the default
                // time of zero.
                var evt = new AnimationEvent() { functionName = "Bow_Anim" };
                clip.AddEvent(evt);
                extraanims.Add(clip);
            }

            // melee animation
            MeleeAnimationSetDataBlock bowanimset = GameDataBlockBase<MeleeAnimationSetDataBlock>.AddNewBlock();
            // A press longer than 0.2 seconds starts a charge, and full charged damage is reached
            // at 0.6 seconds.
            bowanimset.HoldToChargeTime = 0.2f;
            bowanimset.MaxDamageChargeTime = 0.6f;
            // A charge that is held is released automatically at 15 seconds, and the warning comes
            // half a second earlier, at 14.5.
            bowanimset.AutoAttackTime = 15f;
            bowanimset.AutoAttackWarningTime = 14.5f;
            bowanimset.FPIdleAnim = new()
            {
                Name = "Bow_Idle",
            };
            bowanimset.FPWalkAnim = new()
            {
                Name = "Bow_Walk"
            };
            bowanimset.FPSettleAnim = new()
            {
                Name = "Bow_settle"
            };
            // The run animation name is left empty.
            bowanimset.FPRunAnim = new()
            {
                Name = ""
            };
            // The jump and land animations reuse the sledgehammer's clips, since no bow-specific
            // clips are listed for them.
            bowanimset.FPJumpAnim = new()
            {
                Name = "sledgehammer_jump"
            };
            bowanimset.FPLandAnim = new()
            {
                Name = "sledgehammer_land"
            };
            bowanimset.FPChargeCancelAnimRight = new()
            {
                Name = "Bow_chargeup_cancel"
            };
            bowanimset.FPChargeCancelAnimLeft = new()
            {
                Name = "Bow_chargeup2_cancel"
            };
            // Seconds and frame counts are kept consistent at 30 frames per second. For example,
            // 0.16666667 × 30 gives AttackHitFrameTime 5, 0.1 gives DamageStart 3, 0.26666668
            // gives DamageEnd 8, 0.5 gives ComboEarly 15, and 1 second gives 30 frames.
            bowanimset.FPAttackMissRight = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0.1f,
                DamageEndTime = 0.26666668f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.5f,
                Side = eMeleeAttackSide.RIGHT,
                Anim = new()
                {
                    Name = "Bow_Hit",
                },
                AnimBlendIn = 0f,
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageStartFrameTime = 3,
                DamageEndFrameTime = 8,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 15
            };
            // Same timings as the right-hand miss; only Side differs.
            bowanimset.FPAttackMissLeft = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0.1f,
                DamageEndTime = 0.26666668f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.5f,
                Side = eMeleeAttackSide.LEFT,
                Anim = new()
                {
                    Name = "Bow_Hit",
                },
                AnimBlendIn = 0f,
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageStartFrameTime = 3,
                DamageEndFrameTime = 8,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 15
            };
            // Hit variants set a zero damage window and use a shorter combo point: 0.3 s × 30 = 9
            // frames.
            bowanimset.FPAttackHitRight = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0f,
                DamageEndTime = 0f,
                AttackCamFwdHitTime = 0f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.RIGHT,
                Anim = new()
                {
                    Name = "Bow_Hit",
                },
                AnimBlendIn = 0f,
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageStartFrameTime = 0,
                DamageEndFrameTime = 0,
                AttackCamFwdHitFrameTime = 0,
                ComboEarlyFrameTime = 9
            };
            bowanimset.FPAttackHitLeft = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0f,
                DamageEndTime = 0f,
                AttackCamFwdHitTime = 0f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.LEFT,
                Anim = new()
                {
                    Name = "Bow_Hit",
                },
                AnimBlendIn = 0f,
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageStartFrameTime = 0,
                DamageEndFrameTime = 0,
                AttackCamFwdHitFrameTime = 0,
                ComboEarlyFrameTime = 9
            };
            // The push is the only attack with Side BOTH. Its damage window is 0.13333334 s to
            // 0.33333334 s, which is frames 4 to 10 at 30 fps.
            bowanimset.FPAttackPush = new()
            {
                AttackLengthTime = 0.8333333f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0.13333334f,
                DamageEndTime = 0.33333334f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.5f,
                Side = eMeleeAttackSide.BOTH,
                Anim = new()
                {
                    Name = "Bow_Push",
                },
                AnimBlendIn = 0f,
                AttackLengthFrameTime = 0,
                AttackHitFrameTime = 0,
                DamageStartFrameTime = 4,
                DamageEndFrameTime = 10,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 15
            };
            // Charge-up entries set only the side, the clip and a 0.05 s blend-in, and no damage
            // timings.
            bowanimset.FPAttackChargeUpRight = new()
            {
                Side = eMeleeAttackSide.RIGHT,
                Anim = new()
                {
                    Name = "Bow_Chargeup"
                },
                AnimBlendIn = 0.05f
            };
            bowanimset.FPAttackChargeUpLeft = new()
            {
                Side = eMeleeAttackSide.LEFT,
                Anim = new()
                {
                    Name = "Bow_Chargeup"
                },
                AnimBlendIn = 0.05f
            };
            // Release damage lasts from 0 to 0.36666667 s, which is 11 frames at 30 fps.
            bowanimset.FPAttackChargeUpReleaseRight = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0f,
                DamageEndTime = 0.36666667f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.RIGHT,
                Anim = new()
                {
                    Name = "Bow_ChargeupRelease"
                },
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageEndFrameTime = 11,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 9
            };
            bowanimset.FPAttackChargeUpReleaseLeft = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.16666667f,
                DamageStartTime = 0f,
                DamageEndTime = 0.36666667f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.LEFT,
                Anim = new()
                {
                    Name = "Bow_ChargeupRelease"
                },
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 5,
                DamageEndFrameTime = 11,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 9
            };
            // A charged hit lands at 0.13333334 s (frame 4) and deals damage from frame 3 to 14,
            // that is 0.1 to 0.46666667 s.
            bowanimset.FPAttackChargeUpHitRight = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.13333334f,
                DamageStartTime = 0.1f,
                DamageEndTime = 0.46666667f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.RIGHT,
                Anim = new()
                {
                    Name = "Bow_ChargeupRelease"
                },
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 4,
                DamageStartFrameTime = 3,
                DamageEndFrameTime = 14,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 9
            };
            bowanimset.FPAttackChargeUpHitLeft = new()
            {
                AttackLengthTime = 1f,
                AttackHitTime = 0.13333334f,
                DamageStartTime = 0.1f,
                DamageEndTime = 0.46666667f,
                AttackCamFwdHitTime = 0.16666667f,
                ComboEarlyTime = 0.3f,
                Side = eMeleeAttackSide.LEFT,
                Anim = new()
                {
                    Name = "Bow_ChargeupRelease"
                },
                AttackLengthFrameTime = 30,
                AttackHitFrameTime = 4,
                DamageStartFrameTime = 3,
                DamageEndFrameTime = 14,
                AttackCamFwdHitFrameTime = 5,
                ComboEarlyFrameTime = 9
            };
            // Third-person animation names, which also appear in the list of extra clips above.
            bowanimset.TPAnimHashIdle = new()
            {
                Name = "Bow_Idle",
            };
            bowanimset.TPAnimHashIdleCrouch = new()
            {
                Name = "Bow_Idle_crouch"
            };
            bowanimset.TPAnimHashAttackLeft = new()
            {
                Name = "Bow_SwingLeft"
            };
            bowanimset.TPAnimHashAttackLeftCrouch = new()
            {
                Name = "Bow_SwingLeft_crouch"
            };
            bowanimset.TPAnimHashAttackLeftCharge = new()
            {
                Name = "Bow_Charge_Left_Start"
            };
            bowanimset.TPAnimHashAttackLeftChargeCrouch = new()
            {
                Name = "Bow_Charge_Left_Start_Crouch"
            };
            bowanimset.TPAnimHashAttackLeftRelease = new()
            {
                Name = "Bow_Charge_Left_Release"
            };
            bowanimset.TPAnimHashAttackLeftReleaseCrouch = new()
            {
                Name = "Bow_Charge_Left_Release_Crouch"
            };

            bowanimset.name = "Bow";
            // The block is marked enabled, so the game loads it along with the rest of the
            // animation sets.
            bowanimset.internalEnabled = true;

            // melee archetype
            MeleeArchetypeDataBlock bowarch = GameDataBlockBase<MeleeArchetypeDataBlock>.AddNewBlock();
            // Archetype values set on the new melee block: public name, noise level, damage and
            // the multipliers below.
            bowarch.PublicName = "Bow";
            bowarch.NoiseLevel = DamageNoiseLevel.Medium;
            // A charged hit deals 5.5 damage against 2 for a light hit, and charging also raises
            // the environment multiplier from 0.8 to 1.5.
            bowarch.ChargedAttackDamage = 5.5f;
            bowarch.LightAttackDamage = 2f;
            bowarch.LightStaggerMulti = 1f;
            bowarch.ChargedStaggerMulti = 1f;
            bowarch.LightPrecisionMulti = 1f;
            bowarch.ChargedPrecisionMulti = 1f;
            bowarch.LightEnvironmentMulti = 0.8f;
            bowarch.ChargedEnvironmentMulti = 1.5f;
            bowarch.LightBackstabberMulti = 1f;
            bowarch.LightSleeperMulti = 1f;
            bowarch.ChargedSleeperMulti = 1.5f;
            bowarch.SkipLimbDestruction = false;
            bowarch.CameraDamageRayLength = 1.75f;
            bowarch.AttackSphereRadius = 0.25f;
            bowarch.PushDamageSphereRadius = 0.7f;
            bowarch.CanHitMultipleEnemies = false;
            bowarch.EvaluateHoldBeforeAttack = true;
            bowarch.PlayImpactEffect = true;
            bowarch.AllowRunningWhenCharging = true;
            bowarch.PlayerRunSpeedMultiWhileCharging = 1f;
            // Links the archetype to the animation set created above, so that block has to exist
            // first to have a persistentID.
            bowarch.MeleeAnimationSet = bowanimset.persistentID;
            bowarch.MeleeSFXSet = 3U;
            // All three attack types cost no stamina, both in and out of combat, but each still
            // resets the resting timer.
            bowarch.ChargedAttackStaminaCost = new()
            {
                baseStaminaCostInCombat = 0,
                baseStaminaCostOutOfCombat = 0,
                resetRestingTimerInCombat = true,
                resetRestingTimerOutOfCombat = true
            };
            bowarch.LightAttackStaminaCost = new()
            {
                baseStaminaCostInCombat = 0,
                baseStaminaCostOutOfCombat = 0,
                resetRestingTimerInCombat = true,
                resetRestingTimerOutOfCombat = true
            };
            bowarch.PushStaminaCost = new()
            {
                baseStaminaCostInCombat = 0,
                baseStaminaCostOutOfCombat = 0,
                resetRestingTimerInCombat = true,
                resetRestingTimerOutOfCombat = true
            };
            bowarch.name = "Bow";
            bowarch.internalEnabled = true;

            // fp
            GameObject bowfp = new("MeleeWeaponFirstPersonBow")
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            // The first-person prefab is placed on the first-person item layer, the same layer as
            // the handle.
            bowfp.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
            // Hierarchy: MeleeBowWeaponAnimation holds weapon_ref (with melee_align and the two
            // damage references), LeftHand and RightHand. The fields below are wired to these
            // children.
            var root_temp = bowfp.transform.AddChildGameObject("MeleeBowWeaponAnimation");
            var weaponref_temp = root_temp.transform.AddChildGameObject("weapon_ref");
            var melealign_temp = weaponref_temp.transform.AddChildGameObject("melee_align");
            melealign_temp.transform.localPosition = new Vector3(0, 0, 0);
            melealign_temp.transform.localEulerAngles = new Vector3(0, 0, 0);
            var LeftHand_temp = root_temp.transform.AddChildGameObject("LeftHand");
            LeftHand_temp.transform.localPosition = new Vector3(0, 0, 0);
            // The left hand alone is given a rotation offset in first person.
            LeftHand_temp.transform.localEulerAngles = new Vector3(50, 90, 340);
            var RightHand_temp = root_temp.transform.AddChildGameObject("RightHand");
            RightHand_temp.transform.localPosition = new Vector3(0, 0, 0);
            var DamageRefAttack = weaponref_temp.transform.AddChildGameObject("DamageRefAttack");
            var DamageRefPush = weaponref_temp.transform.AddChildGameObject("DamageRefPush");
            MeleeWeaponFirstPerson bowfpcomp = bowfp.AddComponent<MeleeWeaponFirstPerson>();
            Animator animatorfp = root_temp.AddComponent<Animator>();
            // FindObjectsOfType returns only active PlayerFPSBody objects that exist at this
            // moment, so bodies created later do not receive these clips.
            foreach (var fpsbodies in UnityEngine.Object.FindObjectsOfType<PlayerFPSBody>())
            {
                foreach (var item in extraanims)
                {
                    // Every extra clip is added to each body's animator controller clip list.
                    fpsbodies.m_anim.runtimeAnimatorController.animationClips.Add(item);
                }
            }
            // MeleeWeaponModelData is given the damage reference points, the animator and the hand
            // alignment points built above.
            MeleeWeaponModelData meleepartsfp = root_temp.AddComponent<MeleeWeaponModelData>();
            bowfpcomp.WeaponAnimator = animatorfp;
            meleepartsfp.m_damageRefAttack = DamageRefAttack.transform;
            meleepartsfp.m_damageRefPush = DamageRefPush.transform;
            meleepartsfp.m_animator = bowfpcomp.WeaponAnimator;
            meleepartsfp.m_leftHandAlign = LeftHand_temp.transform;
            meleepartsfp.m_rightHandAlign = RightHand_temp.transform;
            bowfpcomp.m_itemModelHolder = melealign_temp.transform;
            // The muzzle alignment is the prefab root itself.
            bowfpcomp.MuzzleAlign = bowfp.transform;
            bowfpcomp.m_isFirstPerson = true;
            // Because BowHandlerFP sits on the template, every first-person instance of the bow
            // carries one.
            bowfp.AddComponent<BowHandlerFP>();
            // The path must match the entry added to FirstPersonPrefabs below.
            AssetAPI.RegisterAsset("Assets/Teldenix/BowFP.prefab", bowfp);

            // tp
            GameObject bowtp = new("MeleeWeaponThirdPersonBow")
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            // Hierarchy for third person: Bow_GripAlign holds LeftHand, RightHand and weapon_ref.
            var BowGripAlign = bowtp.transform.AddChildGameObject("Bow_GripAlign");
            BowGripAlign.transform.localPosition = new Vector3(0, 0, 0);
            BowGripAlign.transform.localEulerAngles = new Vector3(0, 0, 0);
            var LeftHand = BowGripAlign.transform.AddChildGameObject("LeftHand");
            // The left hand is offset and rotated relative to the grip, while the right hand stays
            // at the grip origin.
            LeftHand.transform.localPosition = new Vector3(0, -0.03f, -0.2f);
            LeftHand.transform.localEulerAngles = new Vector3(285, 264, 176);
            var RightHand = BowGripAlign.transform.AddChildGameObject("RightHand");
            var weaponref = BowGripAlign.transform.AddChildGameObject("weapon_ref");
            MeleeWeaponThirdPerson bowtpcomp = bowtp.AddComponent<MeleeWeaponThirdPerson>();
            Animator animatortp = BowGripAlign.AddComponent<Animator>();
            // Third-person melee uses the animation set block created above.
            bowtpcomp.MeleeAnimationData = bowanimset;
            bowtpcomp.IKAnimator = animatortp;
            bowtpcomp.m_leftHandGripAlign = LeftHand.transform;
            bowtpcomp.m_rightHandGripAlign = RightHand.transform;
            bowtpcomp.LeftHandGripTrans = LeftHand.transform;
            bowtpcomp.RightHandGripTrans = RightHand.transform;
            bowtpcomp.m_itemModelHolder = weaponref.transform;
            // ReceiveBowNetInfo finds this component on remote players, so the third-person prefab
            // has to carry it.
            bowtp.AddComponent<BowHandlerTP>();
            // The path must match the entry added to ThirdPersonPrefabs below.
            AssetAPI.RegisterAsset("Assets/Teldenix/BowTP.prefab", bowtp);

            // fpsitemdata
            GameData.ItemFPSSettingsDataBlock bowfpsitemdata = GameDataBlockBase<ItemFPSSettingsDataBlock>.AddNewBlock();
            // Aiming is disabled for the first-person item settings.
            bowfpsitemdata.canAim = false;
            bowfpsitemdata.onlyStartAimOnPressed = false;
            bowfpsitemdata.bodyOffsetLocal = new Vector3(0f, 0f, 0f);
            bowfpsitemdata.bodyRotationOffsetLocal = new Vector3(0, 5, 0.05f);
            bowfpsitemdata.localPosHip = new Vector3(0.24f, -0.23f, 0.67f);
            bowfpsitemdata.localRotHip = new Vector3(-20f, 34f, 72f);
            // Idle, run, jump and land are set by numeric animation index, and the values are
            // passed through as given.
            bowfpsitemdata.IdleAnimation = 14U;
            bowfpsitemdata.RunAnimation = 10U;
            bowfpsitemdata.JumpAnimation = 7u;
            bowfpsitemdata.LandAnimation = 8u;
            bowfpsitemdata.DofDefault = new()
            {
                enabled = true,
                focusDistance = 90,
                aperture = 0.15f,
                focalLength = 0.98f
            };
            // While this item is held, the item camera's field of view is 60.
            bowfpsitemdata.ItemCameraFOVZoom = 60;
            bowfpsitemdata.canRelax = false;
            bowfpsitemdata.allowRotToAimPos = false;
            bowfpsitemdata.name = "MeleeWeaponBow";
            bowfpsitemdata.internalEnabled = true;
            // Stored for the item's FPSSettings and for the ITEMFPS token.
            itemfpspid = bowfpsitemdata.persistentID;

            // itemdata
            ItemDataBlock archerybase = GameDataBlockBase<ItemDataBlock>.AddNewBlock();
            archerybase.publicName = "Recurve Bow";
            archerybase.name = "GEAR_RecurveBow";
            archerybase.LocalizedName = 0u;
            // Terminal names are left as empty untranslated text.
            archerybase.terminalItemLongName = new LocalizedText()
            {
                UntranslatedText = ""
            };
            archerybase.terminalItemShortName = new LocalizedText()
            {
                UntranslatedText = ""
            };
            archerybase.addSerialNumberToName = true;
            archerybase.registerInTerminalSystem = true;
            archerybase.DimensionWarpType = ItemWarpType.NoWarp;
            archerybase.Shard = (AssetBundleShard)14;
            archerybase.crosshair = Crosshair.None;
            archerybase.ShowCrosshairWhenAiming = false;
            archerybase.GUIShowAmmoClip = true;
            archerybase.GUIShowAmmoPack = true;
            archerybase.GUIShowAmmoTotalRel = true;
            archerybase.GUIShowAmmoInfinite = false;
            archerybase.canMoveQuick = true;
            archerybase.BlockToolAmmoRefill = false;
            archerybase.ClassAmmoCostFactor = 1f;
            // With a minimum and maximum of 0, the item carries no consumable ammo.
            archerybase.ConsumableAmmoMin = 0;
            archerybase.ConsumableAmmoMax = 0;
            archerybase.PickupPrefabs = new();
            archerybase.InstancePrefabs = new();
            archerybase.EquipTransitionTime = 1f;
            archerybase.AimTransitionTime = 0.5f;
            archerybase.FPSArmsAnim = "MeleeWeaponBow";
            archerybase.ThirdPersonFullbodyMovementSet = eFullbodyPlayerMovementSet.Melee;
            archerybase.SightLookAlign = "";
            archerybase.MuzzleAlign = "";
            archerybase.BackpackAlign = "";
            archerybase.internalEnabled = true;
            // Links the FPS settings block created above.
            archerybase.FPSSettings = itemfpspid;
            archerybase.LeftHandGripAnim = "Bow_Idle";
            archerybase.RightHandGripAnim = "Bow_Idle";
            archerybase.FirstPersonPrefabs = new();
            // The first-person and third-person prefab paths must be exactly the strings passed to
            // AssetAPI.RegisterAsset above.
            archerybase.FirstPersonPrefabs.Add("Assets/Teldenix/BowFP.prefab");
            archerybase.ThirdPersonPrefabs = new();
            archerybase.ThirdPersonPrefabs.Add("Assets/Teldenix/BowTP.prefab");
            // The item goes into the melee gear slot.
            archerybase.inventorySlot = InventorySlot.GearMelee;
            // These align names match the LeftHand and RightHand child objects created in both
            // prefabs.
            archerybase.LeftHandGripAlign = "LeftHand";
            archerybase.RightHandGripAlign = "RightHand";
            archerybase.audioEventEquip = "foley_equip_melee_generic";
            archerybase.HUDIcon = "GUI/Player/silouette/sledgehammer";
            // Stored so the gear category below can use it as BaseItem.
            basepid = archerybase.persistentID;

            // gearcategory
            GameData.GearCategoryDataBlock bowcategory = GameDataBlockBase<GearCategoryDataBlock>.AddNewBlock();
            bowcategory.PublicName = new()
            {
                UntranslatedText = "Bow"
            };
            bowcategory.Description = new()
            {
                UntranslatedText = "boing"
            };
            bowcategory.FPSArmPoseName = "";
            bowcategory.HUDIcon = "";
            // Links the gear category to the item block created above.
            bowcategory.BaseItem = basepid;
            bowcategory.IconRotationOffset = -90f;
            bowcategory.IconZoomOffset = 0.2f;
            bowcategory.ThirdPersonFullbodyMovement = eFullbodyPlayerMovementSet.Melee;
            // The semi, burst, auto and semi-burst archetypes are all zero, which leaves the melee
            // archetype as the only one set.
            bowcategory.SemiArchetype = 0u;
            bowcategory.BurstArchetype = 0u;
            bowcategory.AutoArchetype = 0u;
            bowcategory.SemiBurstArchetype = 0u;
            bowcategory.MeleeArchetype = bowarch.persistentID;
            bowcategory.name = "MeleeBow";
            // Stored for the GEARCATEGORY token in the JSON.
            gearcatpid = bowcategory.persistentID;

            // Offline gear template in which upper-case tokens stand for persistent IDs that are
            // only known once the blocks above exist.
            string jsonoffgear = "{\"Ver\":1,\"Name\":\"Recurve Bow\",\"Packet\":{\"Comps\":{\"Length\":6,\"a\":{\"c\":2,\"v\":GEARCATEGORY},\"b\":{\"c\":3,\"v\":161},\"c\":{\"c\":4,\"v\":ITEMFPS},\"d\":{\"c\":48,\"v\":GEARPART},\"e\":{\"c\":21,\"v\":13}},\"MatTrans\":{\"tDecalA\":{\"scale\":0.1},\"tDecalB\":{\"scale\":0.1},\"tPattern\":{\"scale\":0.1}},\"publicName\":{\"data\":\"Recurve Bow\"}}}";
            // Each Replace swaps a token for a decimal ID. For example, if gearpid were 512,
            // "v":GEARPART would become "v":512.
            jsonoffgear = jsonoffgear.Replace("ITEMFPS", itemfpspid.ToString());
            jsonoffgear = jsonoffgear.Replace("GEARPART", gearpid.ToString());
            jsonoffgear = jsonoffgear.Replace("BASEITEM", basepid.ToString());
            jsonoffgear = jsonoffgear.Replace("GEARCATEGORY", gearcatpid.ToString());
            // The offline gear entry is given the Melee gear type.
            var offlinegear = new PlayerOfflineGearDataBlock
            {
                Type = eOfflineGearType.Melee
            };
            offlinegear.name = "Recurve Bow";
            offlinegear.GearJSON = jsonoffgear;
            // Unlike the earlier blocks, this one is built first and added afterwards, so its name
            // and GearJSON are already set when AddBlock stores it.
            GameDataBlockBase<PlayerOfflineGearDataBlock>.AddBlock(offlinegear, -1);
        }

        public RecurveBow() { }
    }

}
