/*
 * Tests of firing arrows and what happens after release, using the Bow and Host helpers plus a
 * frame runner. Shot arrows expose a numeric status that the tests wait on: 4 after an enemy hit
 * and 3 after hitting a plain collider. The arrow object is later destroyed on its own.
 * ArrowCodes(mark) lists the arrow codes sent since a mark, so the tests can check the order of
 * updates sent to teammates. One test shows that a heavy attack without a held draw falls through
 * to the game's own charge release.
 */
using Gear;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[Collection("host")]
public class ShootingTests
{
    [Fact]
    public void ADrawnShotHitsTheEnemyAndTheArrowGoesAfterItsLifetime()
    {
        Bow.Fresh();
        int mark = Bow.Mark();
        // ShootAt reloads, aims, draws and releases toward an enemy spawned at the given point,
        // handing back the flying arrow.
        var arrow = Bow.ShootAt(new Vector3(0, 0, 6), out var enemy);
        Assert.NotNull(arrow);
        Assert.False(Bow.Fp.arrow.activeSelf);
        // Releasing empties the string: the HUD clip drops to zero and the nocked arrow is hidden.
        Assert.Equal(0, GuiManager.PlayerLayer.Inventory.ammo[InventorySlot.GearMelee].clip);

        Assert.True(Host.RunUntil(() => arrow.status == 4));
        Assert.Equal(1, enemy.Hits);
        Assert.Equal("Arrow_Prop", arrow.arrow.name);
        Assert.Same(enemy.AimTarget, arrow.arrow.transform.parent);
        var (tip, prop) = (arrow.arrowtip, arrow.arrow);
        // After 100 more frames the stuck arrow still exists, so removal waits for a lifetime
        // longer than that.
        Frame.Run(100);
        Assert.True(arrow != null);

        Assert.True(Host.RunUntil(() => arrow == null));
        Assert.True(tip == null && prop == null);
        Frame.Run();
        // Launch, flight and hit codes come first, and 5 is sent only after the arrow has been
        // destroyed.
        Assert.Equal(new[] { 0, 2, 3, 4, 5 }, Bow.ArrowCodes(mark));
    }

    [Fact]
    public void AShotAtOpenSkyWithNoCurrentCameraFliesAlongTheMainCamerasView()
    {
        Bow.Fresh();
        Bow.Reload();
        Host.Aim();
        var camera = Camera.current;
        // With Camera.current cleared, the shot direction must come from the saved camera's
        // forward; the finally block restores it for the other tests.
        Camera.current = null;
        try
        {
            var arrow = Host.Release(Host.Draw());
            Assert.True(Vector3.Dot(camera.transform.forward, arrow.direction) > 0.99f, $"flies along {arrow.direction}");
        }
        finally
        {
            Camera.current = camera;
        }
    }

    [Fact]
    public void WithoutADrawOrWithFireLetGoTheGamesHeavyAttackRuns()
    {
        Bow.Fresh();
        Bow.Reload();
        Host.Aim();
        // A 0.6 s charge equals the MaxDamageChargeTime checked in StartupTests. Without a draw,
        // no arrow is shot and the state reaches ChargeRelease.
        Host.AttackHeavy(0.6f);
        Assert.Null(Host.ShotArrow());
        Assert.Equal(eMeleeWeaponState.ChargeRelease, Host.Fp.CurrentStateName);

        Host.Draw();
        // Drawn, but with Fire let go: the heavy attack runs again and the arrow stays on the
        // string, with clipabs still 1.
        InputMapper.held.Remove(InputAction.Fire);
        Host.AttackHeavy(0.6f);
        Assert.Null(Host.ShotArrow());
        Assert.Equal(eMeleeWeaponState.ChargeRelease, Host.Fp.CurrentStateName);
        Assert.Equal(1, Bow.Fp.clipabs);
    }

    [Fact]
    public void AShotAtAColliderThatIsNoEnemyHitsNobodyAndGoesToo()
    {
        Bow.Fresh();
        var wall = new GameObject("Wall");
        // The wall stands halfway to the enemy at z 8, so the arrow meets it first.
        wall.transform.position = new Vector3(0, 1.6f, 4);
        wall.AddComponent<Collider>();
        int mark = Bow.Mark();
        var arrow = Bow.ShootAt(new Vector3(0, 0, 8), out var enemy);
        Assert.True(Host.RunUntil(() => arrow.status >= 3));
        Frame.Run(5);
        Object.Destroy(wall);
        // Five frames later the status is still 3, so hitting a non-enemy does not go on to status
        // 4.
        Assert.Equal(3, arrow.status);
        Assert.True(arrow.hitagent == null);
        Assert.Equal(0, enemy.Hits);
        Assert.Equal(new[] { 0, 2, 3 }, Bow.ArrowCodes(mark));
        Assert.True(Host.RunUntil(() => arrow == null));
        Frame.Run();
        // Code 5 is appended only after destruction, and no code 4 is ever sent.
        Assert.Equal(new[] { 0, 2, 3, 5 }, Bow.ArrowCodes(mark));
    }
}
