// Stand-in for the game's melee weapons (Gear namespace), not the game's own: the weapon
// components and melee states with the members the plug-in uses. The methods the plug-in patches
// (OnWield, Update, Enter) are real, never inlined, so that Harmony's prefixes run.
using System.Runtime.CompilerServices;
using Enemies;
using GameData;
using Player;
using UnityEngine;

namespace Gear
{
    public enum eMeleeWeaponState
    {
        CarryUnheld, Position1, Push, ChargeDown, ChargeHold, ChargeRelease, ChargeAttackWindup, ChargeAttackKeep,
        PrimaryFire_Anticipation, PrimaryFire_AttackWindup, PrimaryFire_Attack, PrimaryFire_AttackKeep,
        PrimaryFire_Swing, PrimaryFire_SwingLand, PrimaryFire_Hit, PrimaryFire_ReturnToCarry
    }

    public class GearPartHolder
    {
        public GameObject SightPart;
        public GameObject MeleeHandlePart;
    }

    public class ItemEquippable : MonoBehaviour
    {
        public PlayerAgent Owner;
        public ItemDataBlock ItemDataBlock;
        public ItemFPSSettingsDataBlock ItemFPSData;
        public MeleeAnimationSetDataBlock MeleeAnimationData;
        public GearPartHolder GearPartHolder;
        public Transform LeftHandGripTrans, RightHandGripTrans;
        public Transform m_itemModelHolder;

        public void StopAnimationSequenceCoroutine() { }
    }

    public class MeleeWeaponDamageData
    {
        public GameObject damageGO;
        public Vector3 sourcePos;
    }

    public class MeleeWeaponFirstPerson : ItemEquippable
    {
        public Animator WeaponAnimator;
        public Transform MuzzleAlign;
        public bool m_isFirstPerson;

        public eMeleeWeaponState CurrentStateName { get; private set; }

        public void ChangeState(eMeleeWeaponState state) => CurrentStateName = state;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnWield() { }

        // The hit lands on the enemy above the damaged object.
        public void DoAttackDamage(MeleeWeaponDamageData data, bool isPush)
        {
            var enemy = data.damageGO.GetComponentInParent<EnemyAgent>();
            // Only a counter on the enemy goes up, and no damage is dealt, whereas the game's
            // weapon applies melee damage to what it strikes.
            if (enemy != null) enemy.Hits++;
        }
    }

    public class MeleeWeaponThirdPerson : ItemEquippable
    {
        public Animator IKAnimator;
        public Transform m_leftHandGripAlign, m_rightHandGripAlign;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnWield() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update() { }
    }

    public class MeleeWeaponModelData : MonoBehaviour
    {
        public Transform m_damageRefAttack, m_damageRefPush, m_leftHandAlign, m_rightHandAlign;
        public Animator m_animator;
    }

    // Entering a state makes it the weapon's current one.
    public class MWS_Base
    {
        public MeleeWeaponFirstPerson m_weapon;
        public virtual void Enter() { }
    }

    public class MWS_Push : MWS_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() => m_weapon.ChangeState(eMeleeWeaponState.Push);
    }

    public class MWS_AttackLight : MWS_Base
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() => m_weapon.ChangeState(eMeleeWeaponState.PrimaryFire_Attack);
    }

    public class MWS_AttackHeavy : MWS_Base
    {
        public float m_elapsed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Enter() => m_weapon.ChangeState(eMeleeWeaponState.ChargeRelease);
    }
}
