/*
 * Startup tests that check the plugin's loading after Bow.Fresh. They cover the Harmony prefixes
 * owned by "RecurveBow" on six melee methods and the assets registered through AssetAPI. They also
 * cover the data blocks linked from the gear category down to the animation set, and the ids
 * written into the offline gear. The last test runs BowCreator.Build against a temporary config
 * path. It shows that a mesh exists only when an image is present, and that rows reaching the
 * image's right edge are left out.
 */
using System.IO;
using BepInEx;
using GameData;
using Gear;
using GTFO.API;
using HarmonyLib;
using RecurveBow;
using UnityEngine;
using Xunit;

[Collection("host")]
public class StartupTests
{
    [Fact]
    public void LoadPatchesTheMeleeCodeInjectsTheTypesAndHooksStartup()
    {
        Bow.Fresh();
        var patched = new[]
        {
            AccessTools.Method(typeof(MeleeWeaponFirstPerson), "OnWield"),
            AccessTools.Method(typeof(MeleeWeaponThirdPerson), "OnWield"),
            AccessTools.Method(typeof(MeleeWeaponThirdPerson), "Update"),
            AccessTools.Method(typeof(MWS_Push), "Enter"),
            AccessTools.Method(typeof(MWS_AttackLight), "Enter"),
            AccessTools.Method(typeof(MWS_AttackHeavy), "Enter"),
        };
        // Every listed method must carry at least one prefix whose owner is "RecurveBow".
        foreach (var method in patched)
            Assert.Contains(Harmony.GetPatchInfo(method).Prefixes, p => p.owner == "RecurveBow");
        // ArrowHandler is added to an empty object only to show the type can be used as a
        // component once loading is done.
        new GameObject().AddComponent<ArrowHandler>();
        Assert.NotNull(AssetAPI.GetLoadedAsset<GameObject>("Assets/Teldenix/BowFP.prefab"));
    }

    [Fact]
    public void StartupBuildsTheHandleAndRegistersTheBowsBlocksAndPrefabs()
    {
        Bow.Fresh();
        var handle = AssetAPI.GetLoadedAsset<GameObject>("Assets/Teldenix/BowHandle.prefab");
        // The placeholder silhouette is opaque on rows 20 to 672: 131 sampled rows.
        Assert.Equal(8 * 131, handle.GetComponentInChildren<MeshFilter>().mesh.vertices.Length);
        Assert.Equal("Assets/Teldenix/BowHandle.prefab", GameDataBlockBase<GearMeleeHandlePartDataBlock>.GetBlock(Plugin.gearpid).General.Model);
        var category = GameDataBlockBase<GearCategoryDataBlock>.GetBlock(Plugin.gearcatpid);
        var item = GameDataBlockBase<ItemDataBlock>.GetBlock(category.BaseItem);
        Assert.Equal("GEAR_RecurveBow", item.name);
        Assert.Equal(Plugin.itemfpspid, item.FPSSettings);
        // The first-person and third-person prefabs named by the item carry the bow handler
        // components.
        Assert.NotNull(AssetAPI.GetLoadedAsset<GameObject>(item.FirstPersonPrefabs[0]).GetComponent<BowHandlerFP>());
        Assert.NotNull(AssetAPI.GetLoadedAsset<GameObject>(item.ThirdPersonPrefabs[0]).GetComponent<BowHandlerTP>());
        var archetype = GameDataBlockBase<MeleeArchetypeDataBlock>.GetBlock(category.MeleeArchetype);
        Assert.Equal(0.6f, GameDataBlockBase<MeleeAnimationSetDataBlock>.GetBlock(archetype.MeleeAnimationSet).MaxDamageChargeTime);
    }

    [Fact]
    public void TheOfflineGearHoldsTheIdsHandedOutAndNoPlaceholder()
    {
        Bow.Fresh();
        // Indices 2, 4 and 48 of the offline gear's component list hold the category, item FPS and
        // handle part ids.
        Assert.Equal(Plugin.gearcatpid, Host.GearComp(2));
        Assert.Equal(Plugin.itemfpspid, Host.GearComp(4));
        Assert.Equal(Plugin.gearpid, Host.GearComp(48));
        // None of the placeholder words may be left in the gear JSON after the ids are filled in.
        foreach (var word in new[] { "GEARCATEGORY", "GEARPART", "BASEITEM", "ITEMFPS" })
            Assert.DoesNotContain(word, Host.OfflineGear().GearJSON);
    }

    // The test silhouette, rows from the bottom: 100 to 199 opaque from x 50 to 149, and 300 to 319
    // opaque from x 200 to the right edge.
    [Fact]
    public void BowCreatorMeshesEachSampledRowAndSkipsRowsRunningToTheEdge()
    {
        string config = Paths.ConfigPath, root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Paths.ConfigPath = Path.Combine(root, "config");
            // With no image under the temporary Assets folder, Build returns an object without a
            // MeshFilter.
            Assert.Null(BowCreator.Build().GetComponent<MeshFilter>());

            Directory.CreateDirectory(Path.Combine(root, "Assets", "RecurveBow"));
            File.Copy(Path.Combine("data", "silhouette.png"), Path.Combine(root, "Assets", "RecurveBow", "recurvebow1.png"));
            var mesh = BowCreator.Build().GetComponent<MeshFilter>().mesh;
            // Rows 100 to 199 sampled every fifth row give 100, 105 … 195, which is 20 rows and
            // 160 vertices. The rows 300 to 319 that reach the edge add none, and 19 spans between
            // rows take 24 indices each.
            Assert.Equal(8 * 20, mesh.vertices.Length);
            Assert.Equal(24 * 19, mesh.triangles.Length);
            // Vertex 0 is row 100 at its left edge x 50 on the +0.02 side, and vertex 159 is row
            // 195 at its right edge x 149 on the −0.02 side.
            Bow.Near(new Vector3(0.02f, 100 / 693f - 0.5f, 50 / 237f - 0.48f), mesh.vertices[0]);
            Bow.Near(new Vector3(-0.02f, 195 / 693f - 0.5f, 149 / 237f - 0.48f), mesh.vertices[159]);
        }
        finally
        {
            Paths.ConfigPath = config;
        }
    }
}
