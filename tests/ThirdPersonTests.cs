/*
 * Tests of the third-person bow a teammate sees, reading the Bow.Tp handler after frames have run.
 * They cover where the quiver, hands and nocked arrow are fitted, and how many quiver arrows are
 * shown. They also check the two debug cones that mark the string ends at rest and when drawn.
 * Knife and arrow are hidden while another item is wielded. The left hand's rest pose is restored
 * at most once a second and never while aiming or reloading.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("host")]
public class ThirdPersonTests
{
    /// <summary>
    /// Counts quiver arrows that exist and are active.
    /// </summary>
    static int QuiverShown() => Bow.Tp.backpackammo.Count(a => a != null && a.activeSelf);

    [Fact]
    public void WieldingFitsQuiverNockedArrowAndString()
    {
        Bow.Fresh();
        Assert.True(Bow.Tp.started);
        Assert.Equal("Head", Host.Tp.transform.parent.name);
        Assert.Equal("MeleeWeaponSlot_bp", Bow.Tp.quiver.transform.parent.name);
        Assert.Same(Bow.Tp.righthand, Host.Player.SyncIK.rightArmTarget);
        Bow.Reload();
        Frame.Run(100);
        Assert.Equal(Bow.Tp.inbackabs, QuiverShown());
        Assert.True(Bow.Tp.arrow.activeSelf);
        var handle = Host.Tp.GearPartHolder.MeleeHandlePart.transform;
        // The string is drawn as two cones. At rest, the first ends 0.11 behind the handle; when
        // drawn, it ends 0.5 behind the weapon and 0.03 up.
        Assert.Equal(2, DebugDraw3D.cones.Count);
        Bow.Near(handle.position - handle.forward * 0.11f, DebugDraw3D.cones[0].end);

        Host.Aim();
        Host.Draw();
        var weapon = Host.Tp.transform;
        Bow.Near(weapon.position - weapon.forward * 0.5f + weapon.up * 0.03f, DebugDraw3D.cones[0].end);
    }

    [Fact]
    public void TheQuiverShowsTheArrowsLeft()
    {
        Bow.Fresh();
        Bow.Reload();
        Frame.Run(100);
        // The quiver shows one arrow per arrow left, up to nine, so ten left still shows nine.
        foreach (var (left, shown) in new[] { (0, 0), (4, 4), (10, 9) })
        {
            Bow.Tp.inbackabs = left;
            Frame.Run();
            Assert.Equal(shown, QuiverShown());
        }
    }

    [Fact]
    public void KnifeAndNockedArrowHideWhileAnotherItemIsWielded()
    {
        Bow.Fresh();
        Frame.Run(110);
        // Clearing the wielded item hides the knife and the arrow on the next frame. OnWield on
        // the bow brings both back.
        Host.Player.Inventory.WieldedItem = null;
        Frame.Run();
        Assert.False(Bow.Tp.knife.activeSelf);
        Assert.False(Bow.Tp.arrow.activeSelf);
        Host.Player.Inventory.WieldedItem = Host.Tp;
        Host.Tp.OnWield();
        Frame.Run();
        Assert.True(Bow.Tp.knife.activeSelf);
        Assert.True(Bow.Tp.arrow.activeSelf);
    }

    [Fact]
    public void TheRestPoseComesBackAtMostOnceASecondAndNotWhileAimingOrReloading()
    {
        Bow.Fresh();
        Bow.Reload();
        Frame.Run(5);
        var lefthand = Bow.Tp.lefthand;
        var moved = new Vector3(1, 1, 1);
        lefthand.localPosition = moved;
        // The rest pose puts the left hand at y −0.01 within 60 frames; moving it again and
        // waiting 45 frames is too soon for another reset.
        Assert.True(Host.RunUntil(() => lefthand.localPosition.y == -0.01f, 60));
        lefthand.localPosition = moved;
        Frame.Run(45);
        Bow.Near(moved, lefthand.localPosition);

        // With aiming or reloading flagged, 60 frames pass with no reset.
        Bow.Tp.aimrunning = true;
        Frame.Run(60);
        Bow.Near(moved, lefthand.localPosition);
        Bow.Tp.aimrunning = false;
        Bow.Tp.reloadrunning = true;
        Frame.Run(60);
        Bow.Near(moved, lefthand.localPosition);
    }
}
