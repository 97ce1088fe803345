using System.Linq;
using Enemies;
using GTFO.API;
using RecurveBow;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in, its patches and its data blocks live per process: every test runs in this one
// collection, one at a time.
[CollectionDefinition("host", DisableParallelization = true)]
public class HostCollection { }

// Loads the plug-in once through the example's host, and gives each test a freshly equipped bow
// with no enemy, no arrow and no button held.
static class Bow
{
    static Bow()
    {
        Host.Setup();
        Host.Load();
    }

    public static BowHandlerFP Fp => Host.Fp.GetComponent<BowHandlerFP>();
    public static BowHandlerTP Tp => Host.Tp.GetComponent<BowHandlerTP>();

    public static void Fresh()
    {
        InputMapper.held.Clear();
        // Lets a reload of the last bow finish, and its packets arrive, before it goes.
        Frame.Run(60);
        if (Host.Fp != null)
        {
            Object.Destroy(Host.Fp.gameObject);
            Frame.Run(2);
            Object.Destroy(Host.Tp.gameObject);
        }
        foreach (var enemy in Object.FindObjectsOfType<EnemyAgent>())
            Object.Destroy(enemy.gameObject);
        foreach (var arrow in Object.FindObjectsOfType<ArrowHandler>())
            Object.Destroy(arrow.gameObject);
        Host.Equip();
    }

    public static int Mark() => NetworkAPI.delivered.Count;

    public static int[] BowCodes(int mark) => NetworkAPI.delivered.Skip(mark).OfType<Plugin.BowNetInfo>().Select(p => p.FUNC).ToArray();

    public static int[] ArrowCodes(int mark) => NetworkAPI.delivered.Skip(mark).OfType<Plugin.ArrowNetInfo>().Select(p => p.STATUS).ToArray();

    public static void Reload()
    {
        Assert.True(Host.RunUntil(Host.Reloaded));
        Frame.Run(2);
    }

    // An enemy at position, then a reload, an aim and a full draw let go: the arrow that was shot.
    public static ArrowHandler ShootAt(Vector3 position, out EnemyAgent enemy)
    {
        enemy = Host.SpawnEnemy(position);
        Reload();
        Host.Aim();
        return Host.Release(Host.Draw());
    }

    public static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
}
