// The host's part, as the game and BepInEx play it: the steps the example runs, kept here so that
// the tests run the plug-in through the same steps.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AssetShards;
using BepInEx;
using Enemies;
using FluffyUnderware.DevTools.Extensions;
using GameData;
using Gear;
using GTFO.API;
using Player;
using RecurveBow;
using SNetwork;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    public const string KnifeHead = "Assets/AssetPrefabs/Items/Gear/Parts/Melee/Heads/Head_Knife_1.prefab";

    public static PlayerAgent Player;
    public static MeleeWeaponFirstPerson Fp;
    public static MeleeWeaponThirdPerson Tp;
    private static bool loaded;
    private static ushort enemies;

    // The folder that holds Assets/RecurveBow.
    public static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "Assets", "RecurveBow"))) dir = dir.Parent;
        return dir.FullName;
    }

    // 1. The config path, the game's knife head, the local player in slot 0 and the camera at its eyes.
    public static void Setup()
    {
        Paths.ConfigPath = Path.Combine(RepoRoot(), "config");
        var knife = new GameObject("Head_Knife_1");
        knife.AddComponent<MeshRenderer>();
        AssetAPI.RegisterAsset(KnifeHead, knife);

        SNet.LocalPlayer = new SNet_Player { Lookup = 1001 };
        Player = new GameObject("PlayerAgent_0").AddComponent<PlayerAgent>();
        Player.PlayerName = "Player0";
        Player.m_replicator.OwningPlayer = SNet.LocalPlayer;
        var body = Player.transform.AddChildGameObject("Body");
        Player.AnimatorBody = body.AddComponent<Animator>();
        body.transform.AddChildGameObject("Head").transform.localPosition = new Vector3(0, 1.6f, 0);
        body.transform.AddChildGameObject("RightIndex1").transform.localPosition = new Vector3(0.3f, 1.2f, 0.1f);
        body.transform.AddChildGameObject("MeleeWeaponSlot_bp").transform.localPosition = new Vector3(0, 1.3f, -0.2f);
        var fpsBody = Player.transform.AddChildGameObject("FPSBody");
        Player.AnimatorArms = fpsBody.AddComponent<PlayerFPSBody>().m_anim = fpsBody.AddComponent<Animator>();
        var holder = fpsBody.transform.AddChildGameObject("FPItemHolder");
        holder.transform.localPosition = new Vector3(0, 1.6f, 0);
        Player.FPItemHolder = holder.AddComponent<FirstPersonItemHolder>();
        holder.transform.AddChildGameObject("RightIndex1").transform.localPosition = new Vector3(0.2f, -0.2f, 0.3f);
        var eyes = Player.transform.AddChildGameObject("Camera");
        eyes.transform.localPosition = new Vector3(0, 1.6f, 0);
        Camera.main = Camera.current = eyes.AddComponent<Camera>();
        PlayerManager.PlayerAgentsInLevel.Add(Player);
    }

    // 2. BepInEx loads the plug-in once; the game then says its startup assets are loaded.
    public static void Load()
    {
        if (loaded) return;
        loaded = true;
        new Plugin().Load();
        AssetShardManager.OnStartupAssetsLoaded();
    }

    public static PlayerOfflineGearDataBlock OfflineGear() => GameDataBlockBase<PlayerOfflineGearDataBlock>.GetBlock("Recurve Bow");

    // The id of a gear component in the offline gear's JSON, by its component number.
    public static uint GearComp(int c) =>
        JsonDocument.Parse(OfflineGear().GearJSON).RootElement.GetProperty("Packet").GetProperty("Comps").EnumerateObject()
            .Where(p => p.Value.ValueKind == JsonValueKind.Object && p.Value.GetProperty("c").GetInt32() == c)
            .Select(p => p.Value.GetProperty("v").GetUInt32()).First();

    // 3. Equips the bow from the offline gear, first and third person, and wields both.
    public static void Equip()
    {
        var category = GameDataBlockBase<GearCategoryDataBlock>.GetBlock(GearComp(2));
        var item = GameDataBlockBase<ItemDataBlock>.GetBlock(category.BaseItem);
        var archetype = GameDataBlockBase<MeleeArchetypeDataBlock>.GetBlock(category.MeleeArchetype);
        var handle = GameDataBlockBase<GearMeleeHandlePartDataBlock>.GetBlock(GearComp(48)).General.Model;
        Fp = Wear<MeleeWeaponFirstPerson>(item.FirstPersonPrefabs[0], Player.FPItemHolder.transform, item, handle, archetype.MeleeAnimationSet);
        Tp = Wear<MeleeWeaponThirdPerson>(item.ThirdPersonPrefabs[0], Player.AnimatorBody.transform, item, handle, archetype.MeleeAnimationSet);
        Player.Inventory.WieldedItem = Tp;
        Fp.OnWield();
        Tp.OnWield();
    }

    private static T Wear<T>(string prefab, Transform holder, ItemDataBlock item, string handlePrefab, uint animationSet) where T : ItemEquippable
    {
        var weapon = Object.Instantiate(AssetAPI.GetLoadedAsset<GameObject>(prefab)).GetComponent<T>();
        weapon.transform.SetParent(holder, false);
        var handle = Object.Instantiate(AssetAPI.GetLoadedAsset<GameObject>(handlePrefab));
        handle.transform.SetParent(weapon.m_itemModelHolder, false);
        handle.transform.localPosition = Vector3.zero;
        var sight = weapon.m_itemModelHolder.AddChildGameObject("Sight");
        weapon.Owner = Player;
        weapon.ItemDataBlock = item;
        weapon.ItemFPSData = GameDataBlockBase<ItemFPSSettingsDataBlock>.GetBlock(item.FPSSettings);
        weapon.MeleeAnimationData = GameDataBlockBase<MeleeAnimationSetDataBlock>.GetBlock(animationSet);
        weapon.GearPartHolder = new GearPartHolder { MeleeHandlePart = handle, SightPart = sight };
        weapon.LeftHandGripTrans = weapon.GetComponentsInChildren<Transform>().First(t => t.name == item.LeftHandGripAlign);
        weapon.RightHandGripTrans = weapon.GetComponentsInChildren<Transform>().First(t => t.name == item.RightHandGripAlign);
        return weapon;
    }

    // 4. An enemy: a body two metres tall that can be hit, and its aim target at chest height.
    // Each gets a replicator key of its own.
    public static EnemyAgent SpawnEnemy(Vector3 position)
    {
        var enemy = new GameObject("Enemy").AddComponent<EnemyAgent>();
        enemy.transform.position = position;
        enemy.m_replicator.Key = ++enemies;
        var body = enemy.transform.AddChildGameObject("Body");
        body.transform.localPosition = new Vector3(0, 1, 0);
        body.transform.localScale = new Vector3(1, 2, 1);
        body.layer = LayerManager.LAYER_ENEMY_DAMAGABLE;
        body.AddComponent<Collider>();
        enemy.AimTarget = enemy.transform.AddChildGameObject("AimTarget").transform;
        enemy.AimTarget.localPosition = new Vector3(0, 1.5f, 0);
        return enemy;
    }

    // Runs frames until done holds, at most limit of them.
    public static bool RunUntil(Func<bool> done, int limit = 3000)
    {
        for (int i = 0; i < limit && !done(); i++) Frame.Run();
        return done();
    }

    public static bool Reloaded() => GuiManager.PlayerLayer.Inventory.ammo.TryGetValue(InventorySlot.GearMelee, out var a) && a.clip == 1;

    // Holds Fire: the bow is raised to aim.
    public static void Aim()
    {
        InputMapper.held.Add(InputAction.Fire);
        Frame.Run(10);
    }

    // Holds both buttons while the weapon charges; returns the seconds charged.
    public static float Draw()
    {
        InputMapper.held.Add(InputAction.ScndFire);
        Fp.ChangeState(eMeleeWeaponState.ChargeHold);
        Frame.Run(30);
        return 30 * Time.deltaTime;
    }

    // The game's heavy attack, entered after the weapon charged for elapsed seconds.
    public static void AttackHeavy(float elapsed) => new MWS_AttackHeavy { m_weapon = Fp, m_elapsed = elapsed }.Enter();

    // Lets go after a draw: the heavy attack, the buttons released and the weapon back at rest.
    // Returns the arrow shot, if any.
    public static ArrowHandler Release(float elapsed)
    {
        AttackHeavy(elapsed);
        InputMapper.held.Clear();
        Fp.ChangeState(eMeleeWeaponState.CarryUnheld);
        return ShotArrow();
    }

    // The arrow this player shot last, while it exists.
    public static ArrowHandler ShotArrow() => Object.FindObjectsOfType<ArrowHandler>().LastOrDefault(a => a.weapon != null);
}
