// Stand-in for the game's data blocks (GameData), asset shards (AssetShards) and localisation,
// not the game's own: plain classes with the fields the plug-in fills. AddNewBlock hands out the
// next persistentID and keeps the block; the host finds blocks by id or name.
using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameData
{
    internal static class BlockIds
    {
        internal static uint last;
    }

    public class GameDataBlockBase<T> where T : GameDataBlockBase<T>, new()
    {
        private static readonly List<T> blocks = new();

        public uint persistentID;
        public string name;
        public bool internalEnabled;

        public static T AddNewBlock()
        {
            var block = new T { persistentID = ++BlockIds.last };
            blocks.Add(block);
            return block;
        }

        public static void AddBlock(T block, int fileIndex) => blocks.Add(block);

        public static T GetBlock(uint id) => blocks.Find(b => b.persistentID == id);

        public static T GetBlock(string name) => blocks.Find(b => b.name == name);
    }

    public enum eMeleeAttackSide { LEFT, RIGHT, BOTH }
    public enum DamageNoiseLevel { Low, Medium, High }
    public enum ItemWarpType { NoWarp }
    public enum Crosshair { None }
    public enum eFullbodyPlayerMovementSet { Melee }
    public enum eOfflineGearType { Melee }

    public class AnimationData
    {
        public string Name;
    }

    public class MeleeAttackData
    {
        public float AttackLengthTime, AttackHitTime, DamageStartTime, DamageEndTime, AttackCamFwdHitTime, ComboEarlyTime, AnimBlendIn;
        public eMeleeAttackSide Side;
        public AnimationData Anim;
        public int AttackLengthFrameTime, AttackHitFrameTime, DamageStartFrameTime, DamageEndFrameTime, AttackCamFwdHitFrameTime, ComboEarlyFrameTime;
    }

    public class MeleeAnimationSetDataBlock : GameDataBlockBase<MeleeAnimationSetDataBlock>
    {
        public float HoldToChargeTime, MaxDamageChargeTime, AutoAttackTime, AutoAttackWarningTime;
        public AnimationData FPIdleAnim, FPWalkAnim, FPSettleAnim, FPRunAnim, FPJumpAnim, FPLandAnim, FPChargeCancelAnimRight, FPChargeCancelAnimLeft;
        public MeleeAttackData FPAttackMissRight, FPAttackMissLeft, FPAttackHitRight, FPAttackHitLeft, FPAttackPush,
            FPAttackChargeUpRight, FPAttackChargeUpLeft, FPAttackChargeUpReleaseRight, FPAttackChargeUpReleaseLeft,
            FPAttackChargeUpHitRight, FPAttackChargeUpHitLeft;
        public AnimationData TPAnimHashIdle, TPAnimHashIdleCrouch, TPAnimHashAttackLeft, TPAnimHashAttackLeftCrouch,
            TPAnimHashAttackLeftCharge, TPAnimHashAttackLeftChargeCrouch, TPAnimHashAttackLeftRelease, TPAnimHashAttackLeftReleaseCrouch;
    }

    public class StaminaCost
    {
        public float baseStaminaCostInCombat, baseStaminaCostOutOfCombat;
        public bool resetRestingTimerInCombat, resetRestingTimerOutOfCombat;
    }

    public class MeleeArchetypeDataBlock : GameDataBlockBase<MeleeArchetypeDataBlock>
    {
        public string PublicName;
        public DamageNoiseLevel NoiseLevel;
        public float ChargedAttackDamage, LightAttackDamage, LightStaggerMulti, ChargedStaggerMulti, LightPrecisionMulti,
            ChargedPrecisionMulti, LightEnvironmentMulti, ChargedEnvironmentMulti, LightBackstabberMulti, LightSleeperMulti,
            ChargedSleeperMulti, CameraDamageRayLength, AttackSphereRadius, PushDamageSphereRadius, PlayerRunSpeedMultiWhileCharging;
        public bool SkipLimbDestruction, CanHitMultipleEnemies, EvaluateHoldBeforeAttack, PlayImpactEffect, AllowRunningWhenCharging;
        public uint MeleeAnimationSet, MeleeSFXSet;
        public StaminaCost ChargedAttackStaminaCost, LightAttackStaminaCost, PushStaminaCost;
    }

    public class DepthOfField
    {
        public bool enabled;
        public float focusDistance, aperture, focalLength;
    }

    public class ItemFPSSettingsDataBlock : GameDataBlockBase<ItemFPSSettingsDataBlock>
    {
        public bool canAim, onlyStartAimOnPressed, canRelax, allowRotToAimPos;
        public Vector3 bodyOffsetLocal, bodyRotationOffsetLocal, localPosHip, localRotHip;
        public uint IdleAnimation, RunAnimation, JumpAnimation, LandAnimation;
        public DepthOfField DofDefault;
        public int ItemCameraFOVZoom;
    }

    public class ItemDataBlock : GameDataBlockBase<ItemDataBlock>
    {
        public string publicName, FPSArmsAnim, SightLookAlign, MuzzleAlign, BackpackAlign, LeftHandGripAnim, RightHandGripAnim,
            LeftHandGripAlign, RightHandGripAlign, audioEventEquip, HUDIcon;
        public uint LocalizedName, FPSSettings;
        public Localization.LocalizedText terminalItemLongName, terminalItemShortName;
        public bool addSerialNumberToName, registerInTerminalSystem, ShowCrosshairWhenAiming, GUIShowAmmoClip, GUIShowAmmoPack,
            GUIShowAmmoTotalRel, GUIShowAmmoInfinite, canMoveQuick, BlockToolAmmoRefill;
        public ItemWarpType DimensionWarpType;
        public AssetShards.AssetBundleShard Shard;
        public Crosshair crosshair;
        public float ClassAmmoCostFactor, EquipTransitionTime, AimTransitionTime;
        public int ConsumableAmmoMin, ConsumableAmmoMax;
        public List<string> PickupPrefabs, InstancePrefabs, FirstPersonPrefabs, ThirdPersonPrefabs;
        public eFullbodyPlayerMovementSet ThirdPersonFullbodyMovementSet;
        public InventorySlot inventorySlot;
    }

    public class GearCategoryDataBlock : GameDataBlockBase<GearCategoryDataBlock>
    {
        public Localization.LocalizedText PublicName, Description;
        public string FPSArmPoseName, HUDIcon;
        public uint BaseItem, SemiArchetype, BurstArchetype, AutoArchetype, SemiBurstArchetype, MeleeArchetype;
        public float IconRotationOffset, IconZoomOffset;
        public eFullbodyPlayerMovementSet ThirdPersonFullbodyMovement;
    }

    public class GearPartGeneralData
    {
        public string Model;
        public uint GearCategoryFilter;
        public AssetShards.AssetBundleName AssetBundle;
        public AssetShards.AssetBundleShard BundleShard;
    }

    public class GearMeleeHandlePartDataBlock : GameDataBlockBase<GearMeleeHandlePartDataBlock>
    {
        public GearPartGeneralData General = new();
    }

    public class PlayerOfflineGearDataBlock : GameDataBlockBase<PlayerOfflineGearDataBlock>
    {
        public eOfflineGearType Type;
        public string GearJSON;
    }
}

namespace Localization
{
    public class LocalizedText
    {
        public string UntranslatedText;
    }
}

namespace AssetShards
{
    public enum AssetBundleName { None }
    public enum AssetBundleShard { None }

    public static class AssetShardManager
    {
        /// <summary>
        /// A plain delegate field that nothing here raises; the example's host invokes it itself
        /// after loading the plug-in, where the game calls it once its startup assets are loaded.
        /// </summary>
        public static Il2CppSystem.Action OnStartupAssetsLoaded;
        public static readonly List<string> loadedShards = new();

        public static string GetShardName(AssetBundleName bundle, AssetBundleShard shard) => $"{(int)bundle}_{(int)shard}";

        /// <summary>
        /// Only the name is kept and the mode is ignored; nothing is loaded, where the game loads
        /// the shard's assets.
        /// </summary>
        public static void LoadShard(string name, LoadSceneMode mode) => loadedShards.Add(name);
    }
}
