/*
 * Tests of how teammates see the bow through the third-person handler and the network packets. Bow
 * codes sent as BowNetInfo switch the third-person aim, draw and reload animations and update the
 * arrow counts. Arrow packets create mirror arrows in Plugin.arrowinfo that follow the shooter's
 * status changes through to the enemy hit and removal. Packets from an unknown sender, or for an
 * arrow index with no record, leave the counts and the number of ArrowHandler objects unchanged.
 */
using GTFO.API;
using RecurveBow;
using SNetwork;
using UnityEngine;
using Xunit;

[Collection("host")]
public class TeammateTests
{
    [Fact]
    public void ATeammateSeesTheBowAimButNotAfterAReload()
    {
        Bow.Fresh();
        Bow.Reload();
        // Reload does not start the third-person aim; only the later Aim does.
        Assert.False(Bow.Tp.aimrunning);
        Host.Aim();
        Assert.True(Bow.Tp.aimrunning);
    }

    [Fact]
    public void ATeammatesArrowFollowsTheShootersPackets()
    {
        Bow.Fresh();
        var arrow = Bow.ShootAt(new Vector3(0, 0, 6), out var enemy);
        Frame.Run();
        // arrowinfo[0] holds mirror records indexed by the shooter's arrowindex; this one is bound
        // to the third-person weapon only.
        var mirror = Plugin.arrowinfo[0][arrow.arrowindex];
        Assert.Same(Host.Tp, mirror.weapontp);
        Assert.True(mirror.weapon == null);
        Assert.True(Host.RunUntil(() => mirror.status == 4));
        Assert.True(mirror.enemyhit);
        Assert.Equal("Arrow_Prop", mirror.arrow.name);
        Assert.Same(enemy.AimTarget, mirror.arrow.transform.parent);
        Assert.Equal(1, enemy.Hits);
        Assert.True(Host.RunUntil(() => mirror == null));
    }

    [Fact]
    public void EachBowCodeDoesWhatItSays()
    {
        Bow.Fresh();
        Bow.Reload();
        Frame.Run(60);
        var tp = Bow.Tp;
        void Send(int func)
        {
            // Every packet uses arrow count 7, which is why code 3 also sets inbackabs to 7.
            NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(func, 0, 7), SNet_ChannelType.GameNonCritical);
            Frame.Run();
        }
        Send(3);
        Assert.True(tp.aimrunning);
        Assert.Equal(7, tp.inbackabs);
        Send(4);
        Assert.True(tp.chargearrowrunning);
        // Codes 0 and 2 both leave aim, draw and reload all stopped.
        Send(0);
        Assert.False(tp.aimrunning || tp.chargearrowrunning || tp.reloadrunning);
        Send(2);
        Assert.False(tp.aimrunning || tp.chargearrowrunning || tp.reloadrunning);
        Send(1);
        Assert.True(tp.reloadrunning);
        Send(0);
        // After code 0 stops the reload, code 5 starts it again.
        Send(5);
        Assert.True(tp.reloadrunning);
        Send(6);
        Assert.Equal(0, tp.clipabs);
    }

    [Fact]
    public void PacketsFromStrangersOrForUnknownArrowsChangeNothing()
    {
        Bow.Fresh();
        // Sender 4242 is no player, so the counts keep the values Bow.Fresh set.
        Plugin.RecurveBow.ReceiveBowNetInfo(4242, new Plugin.BowNetInfo(6, 0, 3));
        Assert.Equal(1, Bow.Tp.clipabs);
        Assert.Equal(10, Bow.Tp.inbackabs);

        int arrows = Object.FindObjectsOfType<ArrowHandler>().Length;
        ulong local = SNet.LocalPlayer.Lookup;
        // A status 1 packet for index 40, then statuses 2 to 5 for unknown index 999, must not
        // create any ArrowHandler.
        Plugin.RecurveBow.ReceiveArrowNetInfo(local, new Plugin.ArrowNetInfo(1, 40, Vector3.zero, Vector3.forward, 1, 0, 0));
        for (int status = 2; status <= 5; status++)
            Plugin.RecurveBow.ReceiveArrowNetInfo(local, new Plugin.ArrowNetInfo(999, 0, Vector3.zero, Vector3.forward, 1, status, 0));
        Assert.Equal(arrows, Object.FindObjectsOfType<ArrowHandler>().Length);
    }
}
