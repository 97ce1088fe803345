/*
 * Adds a bow to the game as a new melee gear item and keeps other players' bow and arrow state in
 * step over the network. Load applies Harmony patches, registers two network events whose payloads
 * are the ArrowNetInfo and BowNetInfo structs, and adds the RecurveBow behaviour. It also
 * registers the injected component types and defers Initialize until startup assets have loaded.
 * Initialize builds hidden prefab objects, registers them as assets, and creates datablocks linked
 * by persistent IDs, ending in an offline gear entry described by JSON. The two receive handlers
 * match a sender to a player in the level, then drive that player's arrow handlers in the shared
 * arrowinfo map or that player's third-person bow handler.
 */
using AssetShards;
using Agents;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using FluffyUnderware.DevTools.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using Gear;
using GameData;
using GTFO.API;
using HarmonyLib;
using Localization;
using Player;
using SNetwork;
using Enemies;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace RecurveBow {
    /// <summary>
    /// BepInDependency makes BepInEx load the named API plugin before this one, and BepInEx will
    /// not load this plugin when that dependency is absent. NetworkAPI and AssetAPI below both come
    /// from it.
    /// </summary>
    [BepInPlugin("RecurveBow", "RecurveBow", "0.0.1")]
    [BepInDependency("dev.gtfomodding.gtfo-api")]
    public class Plugin: BasePlugin {
        /// <summary>
        /// Hidden root object for the bow handle model. Initialize creates it and registers it as
        /// an asset so the handle part datablock can resolve it by path.
        /// </summary>
        public static GameObject gearpart = null;
        /// <summary>
        /// Persistent ID of the handle part datablock. It stays 0 until Initialize runs, and
        /// Initialize substitutes it into the gear JSON.
        /// </summary>
        public static uint gearpid = 0;
        /// <summary>
        /// Persistent ID of the ItemDataBlock. Initialize assigns it, and the gear category links
        /// to it as its base item.
        /// </summary>
        public static uint basepid = 0;
        /// <summary>
        /// Persistent ID of the gear category datablock, substituted into the gear JSON.
        /// </summary>
        public static uint gearcatpid = 0;
        /// <summary>
        /// Persistent ID of the FPS settings datablock, used both by the ItemDataBlock and in the
        /// gear JSON.
        /// </summary>
        public static uint itemfpspid = 0;

        public static int arrowindex = 0;
        /// <summary>
        /// Shared per-player store of live arrow handlers, keyed by player and then by the sender's
        /// arrow index. ReceiveArrowNetInfo creates the inner dictionary on demand, adds a handler
        /// on a status 0 packet and removes it on a status 5 packet.
        /// </summary>
        public static Dictionary<PlayerAgent, Dictionary<int, ArrowHandler>> arrowinfo = new Dictionary<PlayerAgent, Dictionary<int, ArrowHandler> > { };

        /// <summary>
        /// Payload of the arrow network event. One packet carries one state change of one arrow,
        /// and STATUS selects which change ReceiveArrowNetInfo applies.
        /// </summary>
        public struct ArrowNetInfo
        {
            /// <summary>
            /// The event name is the struct's type name, and sender and receiver must register
            /// under the same string for packets to be routed to the handler.
            /// </summary>
            public static string NetworkIdentity => nameof(ArrowNetInfo);
            public int ARROWINDEX;
            public int SLOT;
            public Vector3 POSITION;
            public Vector3 DIRECTION;
            public float SPEED;
            /// <summary>
            /// Values the receiver acts on are 0, 2, 3, 4 and 5. Any other value leaves the arrow
            /// untouched.
            /// </summary>
            public int STATUS;
            /// <summary>
            /// Enemy reference sent as a number. Zero means no enemy, and ReceiveArrowNetInfo only
            /// resolves values above zero.
            /// </summary>
            public uint ENEMYAGENT;

            /// <summary>
            /// Any construction of this struct writes a log line, including construction for
            /// sending.
            /// </summary>
            public ArrowNetInfo(int arrowindex, int slot, Vector3 position, Vector3 direction, float speed, int status, uint enemyagent)
            {
                ARROWINDEX = arrowindex;
                SLOT = slot;
                POSITION = position;
                DIRECTION = direction;
                SPEED = speed;
                STATUS = status;
                ENEMYAGENT = enemyagent;

                Debug.Log($"RecurveBow - ArrowNet - sent a package {arrowindex} - {slot} - {position.ToString()} - {direction.ToString()} - {speed} - {status} - {enemyagent}");
            }
        }

        /// <summary>
        /// Local copy of an arrow packet with the same fields. The second constructor copies the
        /// fields one to one from a received ArrowNetInfo.
        /// </summary>
        public struct ArrowInfo
        {
            public int ARROWINDEX;
            public int SLOT;
            public Vector3 POSITION;
            public Vector3 DIRECTION;
            public float SPEED;
            public int STATUS;
            public uint ENEMYAGENT;

            public ArrowInfo(int arrowindex, int slot, Vector3 position, Vector3 direction, float speed, int status, uint enemyagent)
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
            /// Chaining to this() zero-initialises the struct before the fields are copied, as a
            /// struct constructor must assign every field.
            /// </summary>
            public ArrowInfo(ArrowNetInfo network) : this()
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
        /// Payload of the bow network event. FUNC selects an animation coroutine on the receiving
        /// side, and AMMOCOUNT is applied on every packet.
        /// </summary>
        public struct BowNetInfo
        {
            public static string NetworkIdentity => nameof(BowNetInfo);
            /// <summary>
            /// The receiver acts on values 0, 1, 2 and 4. Any other value only updates the ammo
            /// count.
            /// </summary>
            public int FUNC;
            public int SLOT;
            public int AMMOCOUNT;
            public BowNetInfo(int func, int slot, int ammocount)
            {
                FUNC = func;
                SLOT = slot;
                AMMOCOUNT = ammocount;
                Debug.Log($"RecurveBow - BowNet - sent a package {func} - {slot} - {ammocount}");
            }
        }

        /// <summary>
        /// Local mirror of BowNetInfo, built field for field from a received packet by the second
        /// constructor.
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

            public BowInfo(BowNetInfo network) : this()
            {
                FUNC = network.FUNC;
                SLOT = network.SLOT;
                AMMOCOUNT = network.AMMOCOUNT;
            }
        }

        /// <summary>
        /// Plugin entry point called by BepInEx. The datablock and prefab work is deferred to
        /// Initialize because it needs the game's startup assets.
        /// </summary>
        public override void Load() {
            // PatchAll applies every Harmony patch class declared in this assembly.
            new Harmony("RecurveBow").PatchAll();
            // Both events are registered before any packet can arrive, binding each struct's
            // NetworkIdentity string to its static receive handler.
            NetworkAPI.RegisterEvent<BowNetInfo>(BowNetInfo.NetworkIdentity, RecurveBow.ReceiveBowNetInfo);
            NetworkAPI.RegisterEvent<ArrowNetInfo>(ArrowNetInfo.NetworkIdentity, RecurveBow.ReceiveArrowNetInfo);
            // The component instance is kept so its Initialize method can be bound to the
            // asset-loaded callback below.
            var RecurveBowObject = AddComponent<RecurveBow>();
            // These injected MonoBehaviour types must be registered with the IL2CPP runtime before
            // AddComponent is called for them. Initialize adds BowHandlerFP and BowHandlerTP to
            // prefabs, and ReceiveArrowNetInfo adds ArrowHandler at run time.
            ClassInjector.RegisterTypeInIl2Cpp<BowHandlerFP>();
            ClassInjector.RegisterTypeInIl2Cpp<BowHandlerTP>();
            ClassInjector.RegisterTypeInIl2Cpp<BowCreator>();
            ClassInjector.RegisterTypeInIl2Cpp<ArrowHandler>();
            // The managed delegate is converted to an Il2CppSystem.Action so the game's IL2CPP
            // event can hold it.
            Il2CppSystem.Action @object = new Action(RecurveBowObject.Initialize);
            // Initialize runs only once AssetShardManager reports that startup assets are loaded,
            // so the datablocks it adds come after the game's own.
            AssetShardManager.OnStartupAssetsLoaded += @object;
        }

        /// <summary>
        /// Carries the two network receive handlers and the one-time weapon setup. The handlers are
        /// static and work on the shared arrowinfo map, not on this instance.
        /// </summary>
        public class RecurveBow : MonoBehaviour {
            /// <summary>
            /// Finds the sending player, resolves an optional enemy, then applies the state change
            /// selected by STATUS to that player's arrow with the given index.
            /// </summary>
            public static void ReceiveArrowNetInfo(ulong sender, ArrowNetInfo netInfo)
            {
                // This stays null unless the packet names an enemy that can be resolved. The
                // status 3 and status 4 branches depend on it.
                EnemyAgent enemyhit = null;
                Debug.Log("received data from sender " + sender.ToString() + ": arrowindex:" + netInfo.ARROWINDEX.ToString() + " slot:" + netInfo.SLOT.ToString() + " position:" + netInfo.POSITION.ToString() + " direction:" + netInfo.DIRECTION.ToString() + " speed:" + netInfo.SPEED.ToString() + " status:" + netInfo.STATUS.ToString() + " enemyagent:" + netInfo.ENEMYAGENT.ToString());
                // 20 marks "no player found". It is only replaced when a player's owning SNet
                // player lookup equals the sender.
                int index = 20;
                // The loop does not break, so if several players matched, the last match in the
                // list would be used.
                for (int j = 0; j < PlayerManager.PlayerAgentsInLevel.Count; j++)
                {
                    PlayerAgent player = PlayerManager.PlayerAgentsInLevel[j];
                    if (sender == player.m_replicator.OwningPlayer.Lookup) {
                        index = j;
                    }
                }
                // Packets from senders who have no agent in the level are dropped before any arrow
                // state is touched.
                if (index == 20) {
                    return;
                }
                PlayerAgent agentpl = PlayerManager.PlayerAgentsInLevel[index];
                Debug.Log($"RecurveBow - player {agentpl.PlayerName} is sender {agentpl.Sync.Replicator.OwningPlayer.Lookup} in slot {agentpl.PlayerSlotIndex}");
                Dictionary<int, ArrowHandler> arrows;
                // A missing or null inner dictionary is replaced, so later code can index
                // arrowinfo[agentpl] without a null check. arrows and arrowinfo[agentpl] are the
                // same object from here on.
                if (!arrowinfo.TryGetValue(agentpl, out arrows) || arrows == null)
                {
                    arrows = new Dictionary<int, ArrowHandler>();
                    arrowinfo[agentpl] = arrows;
                }
                // The enemy number is placed in a replicator key and resolved through
                // pAgent.TryGet. The ushort cast keeps only the low 16 bits, so 70000 would become
                // 4464. A failed lookup leaves enemyhit null.
                if (netInfo.ENEMYAGENT > 0)
                {
                    SNetStructs.pReplicator key = new SNetStructs.pReplicator();
                    key.keyPlusOne = (ushort)netInfo.ENEMYAGENT;
                    pAgent preplicator = new pAgent();
                    preplicator.pRep= key;
                    Agents.Agent agent;
                    if (preplicator.TryGet(out agent) && agent != null)
                    {
                        // TryCast returns null when the resolved agent is not an EnemyAgent, which
                        // leaves enemyhit null.
                        enemyhit = agent.TryCast<EnemyAgent>();
                    }
                }
                // Status 0 spawns a new arrow object for the sender at the sent position, with the
                // sent direction and speed, and starts its flight with Shoot.
                if (netInfo.STATUS == 0)
                {
                    Debug.Log($"RecurveBow - arrownet - player {agentpl} sent an arrow swishhh (arrow {netInfo.ARROWINDEX} ) ..");
                    GameObject gameObject = new GameObject("Arrow");
                    ArrowHandler arrow = gameObject.AddComponent<ArrowHandler>();
                    arrow.position = netInfo.POSITION;
                    arrow.direction = netInfo.DIRECTION;
                    // The arrow is given the sender's third-person melee weapon found among the
                    // player's children. It is null if the player has none.
                    arrow.weapontp = agentpl.gameObject.GetComponentInChildren<MeleeWeaponThirdPerson>();
                    arrow.speed = netInfo.SPEED;
                    arrow.arrowindex = netInfo.ARROWINDEX;
                    arrow.Shoot();
                    // Assigning by indexer replaces any handler already stored under this index,
                    // so index reuse points the entry at the new arrow.
                    arrowinfo[agentpl][netInfo.ARROWINDEX] = arrow;
                }
                // Status 2 stops an existing arrow in place. It posts a sound event on the arrow's
                // audio, then zeroes speed and velocity and records the status. Unknown indices
                // are ignored.
                if (netInfo.STATUS == 2)
                {
                    Debug.Log($"RecurveBow - arrownet - stopping {agentpl} arrow number {netInfo.ARROWINDEX} ..");
                    if (arrows.TryGetValue(netInfo.ARROWINDEX, out ArrowHandler existing) && existing != null)
                    {
                        arrowinfo[agentpl][netInfo.ARROWINDEX].audio.Post(3762526143u, true);
                        arrowinfo[agentpl][netInfo.ARROWINDEX].speed = 0;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].status = 2;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].velocity = Vector3.zero;
                    }
                }
                // Status 3 swaps the arrow's visual for a prop mesh and pins it at the sent
                // position, or at the hit enemy's position when one is known.
                if (netInfo.STATUS == 3)
                {
                    Debug.Log($"RecurveBow - arrownet - creating prop for {agentpl} arrow number {netInfo.ARROWINDEX} ..");
                    if (arrows.TryGetValue(netInfo.ARROWINDEX, out ArrowHandler existing) && existing != null)
                    {
                        // The old arrow mesh is destroyed before a fresh one from
                        // ArrowHandler.Build(true) is instantiated into the same field.
                        UnityEngine.Object.Destroy(arrowinfo[agentpl][netInfo.ARROWINDEX].arrow);
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow = UnityEngine.Object.Instantiate(ArrowHandler.Build(true));
                        // sharedMaterial is the material asset itself, so setting the grey texture
                        // affects every renderer that uses this material.
                        Material material = arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.GetComponent<MeshRenderer>().sharedMaterial;
                        material.SetTexture("_MainTex", Texture2D.grayTexture);
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.name = "Arrow_Prop";
                        // The handler's position is set first. The mesh is then parented to the
                        // handler and zeroed locally, which leaves the mesh at the handler's
                        // position.
                        arrowinfo[agentpl][netInfo.ARROWINDEX].transform.position = netInfo.POSITION;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.transform.parent = arrowinfo[agentpl][netInfo.ARROWINDEX].transform;
                        // An enemy from this packet overrides any earlier hitagent. Without one, a
                        // hitagent set by an earlier status 4 packet is kept and still moves the
                        // prop to that enemy.
                        if (enemyhit!=null) {
                            arrowinfo[agentpl][netInfo.ARROWINDEX].hitagent = enemyhit;
                        }
                        if (arrowinfo[agentpl][netInfo.ARROWINDEX].hitagent != null)
                        {
                            arrowinfo[agentpl][netInfo.ARROWINDEX].transform.position = arrowinfo[agentpl][netInfo.ARROWINDEX].hitagent.Position;
                        }
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.transform.localPosition = new Vector3(0, 0, 0);
                        // The prop is stretched to a thin rod: 0.05 wide, 2 long and 0.05 deep in
                        // its local axes.
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.transform.localScale = new Vector3(0.05f, 2f, 0.05f);
                        // This flag and the status record that the prop exists. ArrowHandler reads
                        // them, and that code is not in this file.
                        arrowinfo[agentpl][netInfo.ARROWINDEX].proparrowbuilt = true;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].status = 3;
                    }
                }
                // Status 4 needs both a resolved enemy and a known arrow. It records the hit and
                // parents the arrow mesh to the enemy's AimTarget so the mesh moves with that
                // enemy.
                if (netInfo.STATUS == 4)
                {
                    Debug.Log($"RecurveBow - arrownet - attaching {agentpl} arrow number {netInfo.ARROWINDEX} on to enemy..");
                    if (enemyhit != null && arrows.TryGetValue(netInfo.ARROWINDEX, out ArrowHandler existing) && existing != null)
                    {
                        arrowinfo[agentpl][netInfo.ARROWINDEX].hitagent = enemyhit;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].enemyhit = true;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].arrow.transform.parent = enemyhit.AimTarget;
                        arrowinfo[agentpl][netInfo.ARROWINDEX].status = 4;
                    }
                }
                // Status 5 destroys the tip, the mesh and the handler's GameObject, then removes
                // the entry. Later packets for this index find nothing and are skipped.
                if (netInfo.STATUS == 5)
                {
                    Debug.Log($"RecurveBow - arrownet - destroying {agentpl} arrow number {netInfo.ARROWINDEX} ..");
                    if (arrows.TryGetValue(netInfo.ARROWINDEX, out ArrowHandler existing) && existing != null)
                    {
                        UnityEngine.Object.Destroy(arrowinfo[agentpl][netInfo.ARROWINDEX].arrowtip);
                        UnityEngine.Object.Destroy(arrowinfo[agentpl][netInfo.ARROWINDEX].arrow);
                        UnityEngine.Object.Destroy(arrowinfo[agentpl][netInfo.ARROWINDEX].gameObject);
                        arrows.Remove(netInfo.ARROWINDEX);
                    }
                }
            }

            /// <summary>
            /// Finds the sending player and that player's third-person bow handler, updates its
            /// ammo count, then starts the animation coroutine chosen by FUNC.
            /// </summary>
            public static void ReceiveBowNetInfo(ulong sender, BowNetInfo netInfo)
            {
                Debug.Log("RecurveBow - received data from sender " + sender.ToString() + ": func:" + netInfo.FUNC.ToString() + " slot:" + netInfo.SLOT.ToString() + " ammocount:" + netInfo.AMMOCOUNT.ToString());
                // Uses the same sender-to-player search and the same 20 "not found" marker as
                // ReceiveArrowNetInfo.
                int index = 20;
                for (int j = 0; j < PlayerManager.PlayerAgentsInLevel.Count; j++)
                {
                    PlayerAgent player = PlayerManager.PlayerAgentsInLevel[j];
                    if (sender == player.m_replicator.OwningPlayer.Lookup) {
                        index = j;
                    }
                }
                if (index == 20) {
                    return;
                }
                PlayerAgent agentpl = PlayerManager.PlayerAgentsInLevel[index];
                Debug.Log($"RecurveBow - player {agentpl.PlayerName} is sender {agentpl.Sync.Replicator.OwningPlayer.Lookup} in slot {agentpl.PlayerSlotIndex}");
                // The handler exists only on players currently holding the bow's third-person
                // prefab. Otherwise the packet is dropped after logging.
                BowHandlerTP bowhandler = agentpl.gameObject.GetComponentInChildren<BowHandlerTP>();
                if (bowhandler == null) {
                    return;
                }
                // Ammo is written before the FUNC dispatch, so a packet with an unhandled FUNC
                // still updates the count.
                bowhandler.inbackabs = netInfo.AMMOCOUNT;
                if (netInfo.FUNC == 0)
                {
                    // Idle first clears every running flag on the handler so other animation
                    // coroutines can see they were cancelled, then starts the idle animation.
                    bowhandler.reloadrunning = false;
                    bowhandler.aimrunning = false;
                    bowhandler.chargearrowrunning = false;
                    bowhandler.shoverunning = false;
                    // WrapToIl2Cpp turns the managed iterator into an IL2CPP enumerator, which the
                    // game's CoroutineManager needs to run it.
                    CoroutineManager.StartCoroutine(bowhandler.AnimIdle().WrapToIl2Cpp(), null);
                }
                if (netInfo.FUNC == 1)
                {
                    CoroutineManager.StartCoroutine(bowhandler.AnimReload().WrapToIl2Cpp(), null);
                }
                if (netInfo.FUNC == 2)
                {
                    CoroutineManager.StartCoroutine(bowhandler.AnimAim().WrapToIl2Cpp(), null);
                }
                if (netInfo.FUNC == 4)
                {
                    CoroutineManager.StartCoroutine(bowhandler.AnimChargeArrow().WrapToIl2Cpp(), null);
                }

            }

            /// <summary>
            /// Runs once after startup assets load. Each block created here records its
            /// persistentID, and later blocks link to it, so the order of creation must stay as
            /// written.
            /// </summary>
            public void Initialize() {
                // The shard is loaded additively so the current scene stays loaded alongside it.
                AssetShardManager.LoadShard(AssetShardManager.GetShardName(AssetBundleName.ITEM_COMP_LOW, AssetBundleShard.ITEM_COMP_LOW_10), LoadSceneMode.Additive);
                Debug.Log("RecurceBow - building weapon..");

                // The handle root is hidden, not saved with scenes, and parked at y = 1000 so the
                // source model stays out of the playable space.
                gearpart = new GameObject("Handle_Bow_1");
                gearpart.hideFlags = HideFlags.HideAndDontSave;
                gearpart.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
                gearpart.transform.position = new Vector3(0, 1000, 0);

                // A copy of BowCreator's model is used. Its collider is removed so the handle
                // model takes no physics hits.
                GameObject gearpartobj = Instantiate(BowCreator.Build());
                Destroy(gearpartobj.GetComponent<Collider>());
                gearpartobj.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
                gearpartobj.name = "Handle_Bow_1";
                gearpartobj.transform.SetParent(gearpart.transform);
                // The model is scaled non-uniformly: 0.6 wide, 1.5 tall and 0.3 deep relative to
                // the root.
                gearpartobj.transform.localScale = new Vector3(0.6f, 1.5f, 0.3f);
                gearpartobj.hideFlags = HideFlags.HideAndDontSave;
                // After registration, the asset path resolves to gearpart. The handle part block
                // below uses the same string as its Model, so the two must match exactly.
                AssetAPI.RegisterAsset("Assets/Teldenix/BowHandle.prefab", gearpart);
                // AddNewBlock creates a datablock and assigns its persistentID. That ID is saved
                // to gearpid for the gear JSON.
                GearMeleeHandlePartDataBlock parthandle = GameDataBlockBase<GearMeleeHandlePartDataBlock>.AddNewBlock();
                parthandle.name = "recurve_bow_handle";
                parthandle.General.Model = "Assets/Teldenix/BowHandle.prefab";
                parthandle.General.GearCategoryFilter = 0u;
                parthandle.General.AssetBundle = AssetBundleName.ITEM_GEAR;
                parthandle.General.BundleShard = AssetBundleShard.ITEM_GEAR_09;//9
                gearpid = parthandle.persistentID;

                // Every name listed here is used as an FP or TP animation name in the melee
                // animation set below.
                List<string> animbank = new List<string>();
                animbank.Add("Bow_Idle");
                animbank.Add("Bow_settle");
                animbank.Add("Bow_Walk");
                animbank.Add("Bow_chargeup_cancel");
                animbank.Add("Bow_chargeup2_cancel");
                animbank.Add("Bow_Hit");
                animbank.Add("Bow_Hit2");
                animbank.Add("Bow_Push");
                animbank.Add("Bow_Chargeup");
                animbank.Add("Bow_Chargeup2");
                animbank.Add("Bow_ChargeupRelease");
                animbank.Add("Bow_ChargeupRelease2");
                animbank.Add("Bow_Idle_crouch");
                animbank.Add("Bow_SwingLeft");
                animbank.Add("Bow_SwingLeft_crouch");
                animbank.Add("Bow_Charge_Left_Start");
                animbank.Add("Bow_Charge_Left_Start_Crouch");
                animbank.Add("Bow_Charge_Left_Release");
                animbank.Add("Bow_Charge_Left_Release_Crouch");
                List<AnimationClip> animClips = new List<AnimationClip>();
                foreach (string animname in animbank) {
                    AnimationClip animclip = new AnimationClip();
                    animclip.name = animname;
                    // Each clip is empty apart from one animation event that calls a method named
                    // Bow_Anim on the animated object.
                    AnimationEvent animevent = new AnimationEvent();
                    animevent.functionName = "Bow_Anim";
                    animclip.AddEvent(animevent);
                    animClips.Add(animclip);
                }

                // The melee animation set maps bow animation names to the slots of the game's
                // melee system and sets the hit timings.
                MeleeAnimationSetDataBlock meleeanimdatablock = GameDataBlockBase<MeleeAnimationSetDataBlock>.AddNewBlock();
                // Holding longer than 0.2 s starts a charge, full charge damage is reached at 0.6
                // s, and an auto attack triggers at 15 s with a warning 0.5 s earlier at 14.5 s.
                meleeanimdatablock.HoldToChargeTime = 0.2f;
                meleeanimdatablock.MaxDamageChargeTime = 0.6f;
                meleeanimdatablock.AutoAttackTime = 15f;
                meleeanimdatablock.AutoAttackWarningTime = 14.5f;
                meleeanimdatablock.FPIdleAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Idle"};
                meleeanimdatablock.FPSettleAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_settle"};
                meleeanimdatablock.FPWalkAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Walk"};
                meleeanimdatablock.FPRunAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name=""};
                meleeanimdatablock.FPJumpAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name="sledgehammer_jump"};
                meleeanimdatablock.FPLandAnim = new MeleeAnimationSetDataBlock.AnimHash(){Name="sledgehammer_land"};
                meleeanimdatablock.FPChargeCancelAnimRight = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_chargeup_cancel"};
                meleeanimdatablock.FPChargeCancelAnimLeft = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_chargeup2_cancel"};
                // Times in seconds match frame counts at 30 frames per second. The attack lasts 30
                // frames, or 1 s. The hit lands at frame 5, or 0.1667 s, and damage runs from
                // frame 3 (0.1 s) to frame 8 (0.2667 s).
                meleeanimdatablock.FPAttackMissRight = new MeleeAnimationSetDataBlock.MeleeAttackData(){AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0.1f, DamageEndTime = 0.266666681f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.5f, Side = eMeleeAttackSide.AttackRight, Anim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Hit"}, AnimBlendIn = 0f, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageStartFrameTime = 3f, DamageEndFrameTime = 8f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 15f};
                meleeanimdatablock.FPAttackMissLeft = new MeleeAnimationSetDataBlock.MeleeAttackData(){AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0.1f, DamageEndTime = 0.266666681f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.5f, Side = eMeleeAttackSide.AttackLeft, Anim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Hit"}, AnimBlendIn = 0f, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageStartFrameTime = 3f, DamageEndFrameTime = 8f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 15f};
                // Hit variants keep the 30 frame length but have no damage window. The combo can
                // start earlier here, at 9 frames (0.3 s), than the 15 frames (0.5 s) used for
                // misses.
                meleeanimdatablock.FPAttackHitRight = new MeleeAnimationSetDataBlock.MeleeAttackData(){AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0f, DamageEndTime = 0f, AttackCamFwdHitTime = 0f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackRight, Anim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Hit"}, AnimBlendIn = 0f, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageStartFrameTime = 0f, DamageEndFrameTime = 0f, AttackCamFwdHitFrameTime = 0f, ComboEarlyFrameTime = 9f};
                meleeanimdatablock.FPAttackHitLeft = new MeleeAnimationSetDataBlock.MeleeAttackData(){AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0f, DamageEndTime = 0f, AttackCamFwdHitTime = 0f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackLeft, Anim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Hit"}, AnimBlendIn = 0f, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageStartFrameTime = 0f, DamageEndFrameTime = 0f, AttackCamFwdHitFrameTime = 0f, ComboEarlyFrameTime = 9f};
                // Push lasts 25 frames (0.8333 s), and its damage runs from frame 4 (0.1333 s) to
                // frame 10 (0.3333 s).
                meleeanimdatablock.FPAttackPush = new MeleeAnimationSetDataBlock.MeleeAttackData(){AttackLengthTime = 0.8333333f, AttackHitTime = 0.166666672f, DamageStartTime = 0.133333340f, DamageEndTime = 0.333333343f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.5f, Side = eMeleeAttackSide.None, Anim = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Push"}, AnimBlendIn = 0f, AttackLengthFrameTime = 0f, AttackHitFrameTime = 0f, DamageStartFrameTime = 4f, DamageEndFrameTime = 10f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 15f};
                // Charge-up entries set only side, animation and a 0.05 s blend. All other timing
                // fields stay at their defaults.
                meleeanimdatablock.FPAttackChargeUpRight = new MeleeAnimationSetDataBlock.MeleeAttackData() { Side = eMeleeAttackSide.AttackRight, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_Chargeup" }, AnimBlendIn = 0.05f };
                meleeanimdatablock.FPAttackChargeUpLeft = new MeleeAnimationSetDataBlock.MeleeAttackData() { Side = eMeleeAttackSide.AttackLeft, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_Chargeup" }, AnimBlendIn = 0.05f };
                // The release damage window ends at frame 11, which is 0.3667 s at 30 fps.
                meleeanimdatablock.FPAttackChargeUpReleaseRight = new MeleeAnimationSetDataBlock.MeleeAttackData() { AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0f, DamageEndTime = 0.366666675f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackRight, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_ChargeupRelease" }, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageEndFrameTime = 11f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 9f };
                meleeanimdatablock.FPAttackChargeUpReleaseLeft = new MeleeAnimationSetDataBlock.MeleeAttackData() { AttackLengthTime = 1f, AttackHitTime = 0.166666672f, DamageStartTime = 0f, DamageEndTime = 0.366666675f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackLeft, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_ChargeupRelease" }, AttackLengthFrameTime = 30f, AttackHitFrameTime = 5f, DamageEndFrameTime = 11f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 9f };
                // The charged hit lands at frame 4 (0.1333 s), with damage from frame 3 to frame
                // 14, or 0.1 s to 0.4667 s.
                meleeanimdatablock.FPAttackChargeUpHitRight = new MeleeAnimationSetDataBlock.MeleeAttackData() { AttackLengthTime = 1f, AttackHitTime = 0.133333340f, DamageStartTime = 0.1f, DamageEndTime = 0.466666669f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackRight, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_ChargeupRelease" }, AttackLengthFrameTime = 30f, AttackHitFrameTime = 4f, DamageStartFrameTime = 3f, DamageEndFrameTime = 14f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 9f };
                meleeanimdatablock.FPAttackChargeUpHitLeft = new MeleeAnimationSetDataBlock.MeleeAttackData() { AttackLengthTime = 1f, AttackHitTime = 0.133333340f, DamageStartTime = 0.1f, DamageEndTime = 0.466666669f, AttackCamFwdHitTime = 0.166666672f, ComboEarlyTime = 0.3f, Side = eMeleeAttackSide.AttackLeft, Anim = new MeleeAnimationSetDataBlock.AnimHash() { Name = "Bow_ChargeupRelease" }, AttackLengthFrameTime = 30f, AttackHitFrameTime = 4f, DamageStartFrameTime = 3f, DamageEndFrameTime = 14f, AttackCamFwdHitFrameTime = 5f, ComboEarlyFrameTime = 9f };
                // Third-person animation names for standing and crouching use the same clip names
                // added to the animation bank above.
                meleeanimdatablock.TPAnimHashIdle = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Idle"};
                meleeanimdatablock.TPAnimHashIdleCrouch = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Idle_crouch"};
                meleeanimdatablock.TPAnimHashAttackLeft = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_SwingLeft"};
                meleeanimdatablock.TPAnimHashAttackLeftCrouch = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_SwingLeft_crouch"};
                meleeanimdatablock.TPAnimHashAttackLeftCharge = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Charge_Left_Start"};
                meleeanimdatablock.TPAnimHashAttackLeftChargeCrouch = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Charge_Left_Start_Crouch"};
                meleeanimdatablock.TPAnimHashAttackLeftRelease = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Charge_Left_Release"};
                meleeanimdatablock.TPAnimHashAttackLeftReleaseCrouch = new MeleeAnimationSetDataBlock.AnimHash(){Name="Bow_Charge_Left_Release_Crouch"};
                meleeanimdatablock.name = "Bow";
                meleeanimdatablock.internalEnabled = true;

                // The archetype sets damage, multipliers and hit shapes. A charged hit deals 5.5
                // and a light hit deals 2.
                MeleeArchetypeDataBlock archetype = GameDataBlockBase<MeleeArchetypeDataBlock>.AddNewBlock();
                archetype.PublicName = "Bow";
                archetype.NoiseLevel = DamageNoiseLevel.NoOne;
                archetype.ChargedAttackDamage = 5.5f;
                archetype.LightAttackDamage = 2f;
                archetype.LightStaggerMulti = 1f;
                archetype.ChargedStaggerMulti = 1f;
                archetype.LightPrecisionMulti = 1f;
                archetype.ChargedPrecisionMulti = 1f;
                archetype.LightEnvironmentMulti = 0.8f;
                archetype.ChargedEnvironmentMulti = 1.5f;
                archetype.LightBackstabberMulti = 1f;
                archetype.LightSleeperMulti = 1;
                archetype.ChargedSleeperMulti = 1.5f;
                archetype.SkipLimbDestruction = false;
                archetype.CameraDamageRayLength = 1.75f;
                archetype.AttackSphereRadius = 0.25f;
                archetype.PushDamageSphereRadius = 0.7f;
                archetype.CanHitMultipleEnemies = false;
                archetype.EvaluateHoldBeforeAttack = true;
                archetype.PlayImpactEffect = true;
                archetype.AllowRunningWhenCharging = true;
                archetype.PlayerRunSpeedMultiWhileCharging = 1f;
                // The archetype links to the animation set by persistent ID, so the animation
                // block must be created first.
                archetype.MeleeAnimationSet = meleeanimdatablock.persistentID;
                archetype.MeleeSFXSet = 3U;
                // The charged, light and push actions are all set to zero stamina cost in and out
                // of combat, and each still resets the resting timer.
                archetype.ChargedAttackStaminaCost = new PlayerStamina.ActionCost {
                    baseStaminaCostInCombat = 0f,
                    baseStaminaCostOutOfCombat = 0f,
                    resetRestingTimerInCombat = true,
                    resetRestingTimerOutOfCombat = true
                };
                archetype.LightAttackStaminaCost = new PlayerStamina.ActionCost {
                    baseStaminaCostInCombat = 0f,
                    baseStaminaCostOutOfCombat = 0f,
                    resetRestingTimerInCombat = true,
                    resetRestingTimerOutOfCombat = true
                };
                archetype.PushStaminaCost = new PlayerStamina.ActionCost {
                    baseStaminaCostInCombat = 0f,
                    baseStaminaCostOutOfCombat = 0f,
                    resetRestingTimerInCombat = true,
                    resetRestingTimerOutOfCombat = true
                };
                archetype.name = "Bow";
                archetype.internalEnabled = true;

                // First-person prefab tree: root, then MeleeBowWeaponAnimation, which holds the
                // Animator and model data. Under that sit weapon_ref, with melee_align and the two
                // damage references, and the LeftHand and RightHand targets.
                GameObject weaponfp = new GameObject("MeleeWeaponFirstPersonBow");
                weaponfp.hideFlags = HideFlags.HideAndDontSave;
                weaponfp.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;

                // AddChildGameObject comes from the FluffyUnderware extensions imported above and
                // returns the new child.
                GameObject animationParent = weaponfp.transform.AddChildGameObject("MeleeBowWeaponAnimation");
                GameObject weaponRef = animationParent.transform.AddChildGameObject("weapon_ref");
                GameObject itemEquipRoot = weaponRef.transform.AddChildGameObject("melee_align");
                itemEquipRoot.transform.localPosition = new Vector3(0, 0, 0);
                itemEquipRoot.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                GameObject LeftHandTarget = animationParent.transform.AddChildGameObject("LeftHand");
                LeftHandTarget.transform.localPosition = new Vector3(0f, 0f, 0f);
                LeftHandTarget.transform.localEulerAngles = new Vector3(50f, 90f, 340f);
                GameObject RightHandTarget = animationParent.transform.AddChildGameObject("RightHand");
                RightHandTarget.transform.localPosition = new Vector3(0f, 0f, 0f);
                GameObject damageRefAttack = weaponRef.transform.AddChildGameObject("DamageRefAttack");
                GameObject damageRefPush = weaponRef.transform.AddChildGameObject("DamageRefPush");
                MeleeWeaponFirstPerson weaponfirstperson = weaponfp.AddComponent<MeleeWeaponFirstPerson>();
                Animator animator = animationParent.AddComponent<Animator>();
                Il2CppArrayBase<PlayerFPSBody> playerbodysanim = FindObjectsOfType<PlayerFPSBody>();
                foreach (PlayerFPSBody playerbodyanim in playerbodysanim) {
                    foreach (AnimationClip animclip in animClips) {
                        playerbodyanim.m_anim.runtimeAnimatorController.animationClips.Add(animclip);
                    }
                }
                // Model data holds the damage reference points, the animator and the hand
                // alignment transforms that the first-person melee weapon uses.
                MeleeWeaponModelData modeldata = animationParent.AddComponent<MeleeWeaponModelData>();
                weaponfirstperson.WeaponAnimator = animator;
                modeldata.m_damageRefAttack = damageRefAttack.transform;
                modeldata.m_damageRefPush = damageRefPush.transform;
                modeldata.m_animator = weaponfirstperson.WeaponAnimator;
                modeldata.m_leftHandAlign = LeftHandTarget.transform;
                modeldata.m_rightHandAlign = RightHandTarget.transform;
                // The equipped item model is placed under melee_align, and the muzzle alignment is
                // the prefab root.
                weaponfirstperson.m_itemModelHolder = itemEquipRoot.transform;
                weaponfirstperson.MuzzleAlign = weaponfp.transform;
                weaponfirstperson.m_isFirstPerson = true;
                // BowHandlerFP is attached to the prefab, so every instance spawned from BowFP
                // carries it.
                weaponfp.AddComponent<BowHandlerFP>();
                // This path must match the entry added to the ItemDataBlock's FirstPersonPrefabs
                // list below.
                AssetAPI.RegisterAsset("Assets/Teldenix/BowFP.prefab", weaponfp);

                // Third-person prefab tree: root, then Bow_GripAlign holding the IK Animator, with
                // LeftHand, RightHand and weapon_ref under it.
                GameObject weapontp = new GameObject("MeleeWeaponThirdPersonBow");
                weapontp.hideFlags = HideFlags.HideAndDontSave;
                GameObject itemTPGripAndFirearmOffsetTP = weapontp.transform.AddChildGameObject("Bow_GripAlign");
                itemTPGripAndFirearmOffsetTP.transform.localPosition = new Vector3(0f, 0f, 0f);
                itemTPGripAndFirearmOffsetTP.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                GameObject leftHandGripAlign = itemTPGripAndFirearmOffsetTP.transform.AddChildGameObject("LeftHand");
                leftHandGripAlign.transform.localPosition = new Vector3(0, -0.03f, -0.2f);
                leftHandGripAlign.transform.localEulerAngles = new Vector3(285f, 264f, 176f);
                GameObject rightHandGripAlign = itemTPGripAndFirearmOffsetTP.transform.AddChildGameObject("RightHand");
                GameObject itemWeaponRefFront = itemTPGripAndFirearmOffsetTP.transform.AddChildGameObject("weapon_ref");
                MeleeWeaponThirdPerson weaponthirdperson = weapontp.AddComponent<MeleeWeaponThirdPerson>();
                Animator ikanimator = itemTPGripAndFirearmOffsetTP.AddComponent<Animator>();
                // The third-person weapon reads its animation names from the same animation set
                // block the archetype links to.
                weaponthirdperson.MeleeAnimationData = meleeanimdatablock;
                weaponthirdperson.IKAnimator = ikanimator;
                weaponthirdperson.m_leftHandGripAlign = leftHandGripAlign.transform;
                weaponthirdperson.m_rightHandGripAlign = rightHandGripAlign.transform;
                weaponthirdperson.LeftHandGripTrans = leftHandGripAlign.transform;
                weaponthirdperson.RightHandGripTrans = rightHandGripAlign.transform;
                weaponthirdperson.m_itemModelHolder = itemWeaponRefFront.transform;
                // ReceiveBowNetInfo locates remote players' bows through this BowHandlerTP
                // component.
                weapontp.AddComponent<BowHandlerTP>();
                AssetAPI.RegisterAsset("Assets/Teldenix/BowTP.prefab", weapontp);

                // Animation numbers for idle, run, jump and land, assigned to the FPS settings
                // below.
                uint anim_idle = 14u;
                uint anim_run = 10u;
                uint anim_jump = 7u;
                uint anim_land = 8u;

                // FPS settings block for holding the bow. Aiming is disabled, and it sets the hip
                // position, the rotation and the depth of field.
                ItemFPSSettingsDataBlock itemfpssettings = GameDataBlockBase<ItemFPSSettingsDataBlock>.AddNewBlock();
                itemfpssettings.canAim = false;
                itemfpssettings.onlyStartAimOnPressed = false;
                itemfpssettings.bodyOffsetLocal = new Vector3(0f, 0f, 0f);
                itemfpssettings.bodyRotationOffsetLocal = new Vector3(0f, 5f, 0.05f);
                itemfpssettings.localPosHip = new Vector3(0.24f, -0.23f, 0.67f);
                itemfpssettings.localRotHip = new Vector3(-20f, 34f, 72f);
                itemfpssettings.IdleAnimation = anim_idle;
                itemfpssettings.RunAnimation = anim_run;
                itemfpssettings.JumpAnimation = anim_jump;
                itemfpssettings.LandAnimation = anim_land;
                itemfpssettings.DofDefault = new DOFSettingsData() {focusDistance=90,aperture=0.15f,focalLength=0.98f,enabled=true};
                itemfpssettings.ItemCameraFOVZoom = 60;
                itemfpssettings.canRelax = false;
                itemfpssettings.allowRotToAimPos = false;
                itemfpssettings.name = "MeleeWeaponBow";
                itemfpssettings.internalEnabled = true;
                // The ID is captured before the ItemDataBlock is built, because that block and the
                // gear JSON both refer to it.
                itemfpspid = itemfpssettings.persistentID;

                // The item datablock ties the prefabs, the FPS settings, the GearMelee inventory
                // slot and the HUD settings together under one base item.
                ItemDataBlock itemdatablock = GameDataBlockBase<ItemDataBlock>.AddNewBlock();
                itemdatablock.publicName = "Recurve Bow";
                itemdatablock.name = "GEAR_RecurveBow";
                itemdatablock.LocalizedName = 0u;
                itemdatablock.terminalItemLongName = new LocalizedText() {UntranslatedText="" };
                itemdatablock.terminalItemShortName = new LocalizedText() {UntranslatedText="" };
                itemdatablock.addSerialNumberToName = true;
                itemdatablock.registerInTerminalSystem = true;
                itemdatablock.DimensionWarpType = ItemWarpType.None;
                itemdatablock.Shard = AssetBundleShard.ITEM_SLOT_11;//14
                itemdatablock.crosshair = Crosshair.None;
                itemdatablock.ShowCrosshairWhenAiming = false;
                itemdatablock.GUIShowAmmoClip = true;
                itemdatablock.GUIShowAmmoPack = true;
                itemdatablock.GUIShowAmmoTotalRel = true;
                itemdatablock.GUIShowAmmoInfinite = false;
                itemdatablock.canMoveQuick = true;
                itemdatablock.BlockToolAmmoRefill = false;
                itemdatablock.ClassAmmoCostFactor = 1f;
                itemdatablock.ConsumableAmmoMin = 0;
                itemdatablock.ConsumableAmmoMax = 0;
                itemdatablock.PickupPrefabs = new Il2CppSystem.Collections.Generic.List<string>();
                itemdatablock.InstancePrefabs = new Il2CppSystem.Collections.Generic.List<string>();
                itemdatablock.EquipTransitionTime = 1f;
                itemdatablock.AimTransitionTime = 0.5f;
                itemdatablock.FPSArmsAnim = "MeleeWeaponBow";
                itemdatablock.ThirdPersonFullbodyMovementSet = eFullbodyPlayerMovementSet.MeleeBowStandardMovementSet;
                itemdatablock.SightLookAlign = "";
                itemdatablock.MuzzleAlign = "";
                itemdatablock.BackpackAlign = "";
                itemdatablock.internalEnabled = true;
                // Must be assigned after the FPS settings block exists, since itemfpspid is 0
                // until then.
                itemdatablock.FPSSettings = itemfpspid;
                itemdatablock.LeftHandGripAnim = "Bow_Idle";
                itemdatablock.RightHandGripAnim = "Bow_Idle";
                // The lists are created fresh before the registered prefab paths are added, so
                // each list holds exactly one entry.
                itemdatablock.FirstPersonPrefabs = new Il2CppSystem.Collections.Generic.List<string>();
                itemdatablock.FirstPersonPrefabs.Add("Assets/Teldenix/BowFP.prefab");
                itemdatablock.ThirdPersonPrefabs = new Il2CppSystem.Collections.Generic.List<string>();
                itemdatablock.ThirdPersonPrefabs.Add("Assets/Teldenix/BowTP.prefab");
                itemdatablock.inventorySlot = InventorySlot.GearMelee;
                itemdatablock.LeftHandGripAlign = "LeftHand";
                itemdatablock.RightHandGripAlign = "RightHand";
                itemdatablock.audioEventEquip = "foley_equip_melee_generic";
                itemdatablock.HUDIcon = "GUI/Player/silouette/sledgehammer";
                // basepid becomes the gear category's BaseItem below.
                basepid = itemdatablock.persistentID;

                // The gear category joins the base item and the melee archetype. The firearm
                // archetype fields are all set to 0.
                GearCategoryDataBlock gearcategory = GameDataBlockBase<GearCategoryDataBlock>.AddNewBlock();
                gearcategory.PublicName = new LocalizedText() {UntranslatedText = "Bow"};
                gearcategory.Description = new LocalizedText() {UntranslatedText = "boing"};
                gearcategory.FPSArmPoseName = "";
                gearcategory.HUDIcon = "";
                gearcategory.BaseItem = basepid;
                gearcategory.IconRotationOffset = -90f;
                gearcategory.IconZoomOffset = 0.2f;
                gearcategory.ThirdPersonFullbodyMovement = eFullbodyPlayerMovementSet.MeleeBowStandardMovementSet;
                gearcategory.SemiArchetype = 0U;
                gearcategory.BurstArchetype = 0U;
                gearcategory.AutoArchetype = 0U;
                gearcategory.SemiBurstArchetype = 0U;
                // The archetype's ID makes this category use the bow's damage and animation setup.
                gearcategory.MeleeArchetype = archetype.persistentID;
                gearcategory.name = "MeleeBow";
                gearcatpid = gearcategory.persistentID;
                // Gear description as JSON. Each Comps entry pairs a component number c with a
                // value v, and the placeholder words stand in for datablock IDs filled in below.
                string json = "{\"Ver\":1,\"Name\":\"Recurve Bow\",\"Packet\":{\"Comps\":{\"Length\":6,\"a\":{\"c\":2,\"v\":GEARCATEGORY},\"b\":{\"c\":3,\"v\":161},\"c\":{\"c\":4,\"v\":ITEMFPS},\"d\":{\"c\":48,\"v\":GEARPART},\"e\":{\"c\":21,\"v\":13}},\"MatTrans\":{\"tDecalA\":{\"scale\":0.1},\"tDecalB\":{\"scale\":0.1},\"tPattern\":{\"scale\":0.1}},\"publicName\":{\"data\":\"Recurve Bow\"}}}";
                // Each Replace swaps a placeholder for a decimal ID. If gearcatpid were 42,
                // "\"v\":GEARCATEGORY" would become "\"v\":42".
                json = json.Replace("ITEMFPS", itemfpspid.ToString());
                json = json.Replace("GEARPART", gearpid.ToString());
                json = json.Replace("BASEITEM", basepid.ToString());
                json = json.Replace("GEARCATEGORY", gearcatpid.ToString());

                // This block is built with new instead of AddNewBlock, so it is registered
                // explicitly with AddBlock below as extra offline gear.
                PlayerOfflineGearDataBlock extragear = new PlayerOfflineGearDataBlock{Type=eOfflineGearType.ExtraGear};
                extragear.name = "Recurve Bow";
                extragear.GearJSON = json;
                // Registered last, after every ID in the JSON has been filled in.
                GameDataBlockBase<PlayerOfflineGearDataBlock>.AddBlock(extragear);
            }
        }
    }
}
