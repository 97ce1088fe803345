/*
 * Tests of the patched melee states on the first-person bow weapon, calling each state's Enter
 * directly with the host weapon assigned. The push test shows the input rules: Fire with Aim keeps
 * Push, Fire alone returns to CarryUnheld without a hit, and no input keeps Push and hits only the
 * near enemy. The light-attack test checks that the game state still changes while the bow takes
 * its shove offset.
 */
using Gear;
using UnityEngine;
using Xunit;

[Collection("host")]
public class MeleeTests
{
    [Fact]
    public void PushGoesOnWithFireAndAimStopsWithFireAloneAndHitsAnEnemyClose()
    {
        Bow.Fresh();
        var push = new MWS_Push { m_weapon = Host.Fp };
        var close = Host.SpawnEnemy(new Vector3(0, 0, 0.5f));
        var far = Host.SpawnEnemy(new Vector3(0, 0, 5));

        InputMapper.held.UnionWith(new[] { InputAction.Fire, InputAction.Aim });
        push.Enter();
        Assert.Equal(eMeleeWeaponState.Push, Host.Fp.CurrentStateName);
        Host.Fp.ChangeState(eMeleeWeaponState.CarryUnheld);
        // Fire without Aim makes Enter fall back to CarryUnheld, and no hit is dealt.
        InputMapper.held.Remove(InputAction.Aim);
        push.Enter();
        Assert.Equal(eMeleeWeaponState.CarryUnheld, Host.Fp.CurrentStateName);
        Assert.Equal(0, close.Hits);

        // With no input held, the push goes on and hits the enemy at 0.5 units but not the one at
        // 5.
        InputMapper.held.Clear();
        push.Enter();
        Assert.Equal(eMeleeWeaponState.Push, Host.Fp.CurrentStateName);
        Assert.Equal(1, close.Hits);
        Assert.Equal(0, far.Hits);
    }

    [Fact]
    public void ALightAttackPutsTheLocalBowInTheShovePose()
    {
        Bow.Fresh();
        // The state is created by hand and entered once; only the model offset and the resulting
        // state name are checked.
        new MWS_AttackLight { m_weapon = Host.Fp }.Enter();
        Bow.Near(new Vector3(0.14f, 0.3f, -0.1f), Host.Fp.m_itemModelHolder.localPosition);
        Assert.Equal(eMeleeWeaponState.PrimaryFire_Attack, Host.Fp.CurrentStateName);
    }
}
