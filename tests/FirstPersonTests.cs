/*
 * xUnit tests in the shared "host" collection that drive the first-person bow through the Bow,
 * Host and Frame helpers. They check the bow component, the player model and the HUD ammo entry
 * for the melee slot. Each test starts from Bow.Fresh() and steps the weapon with Reload, Aim,
 * Draw or explicit state changes. Frame.Run advances frames so that per-frame code can act before
 * the asserts. The first test points Paths.ConfigPath at a temporary directory only while
 * Bow.Fresh runs and restores it in finally.
 */
using System.IO;
using BepInEx;
using Gear;
using Player;
using UnityEngine;
using Xunit;

[Collection("host")]
public class FirstPersonTests
{
    /// <summary>
    /// Reads the melee-slot ammo tuple. It is (0, 10, 1f) after wielding and (1, 9, 0.9f) after one
    /// reload, so rel matches pack divided by ten in both cases.
    /// </summary>
    static (int clip, int pack, float rel) Hud => GuiManager.PlayerLayer.Inventory.ammo[InventorySlot.GearMelee];

    [Fact]
    public void WieldingFitsArrowsKnifeAndCamoAndShowsTenOnTheHud()
    {
        // The current config path is saved first so the finally block can put it back even if
        // Bow.Fresh throws; the temporary root is not deleted.
        string config = Paths.ConfigPath, root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Paths.ConfigPath = Path.Combine(root, "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Path.Combine(root, "Assets", "RecurveBow"));
            // The test silhouette is copied in under the camo file name, with its Assets folder
            // beside the temporary config folder.
            File.Copy(Path.Combine("data", "silhouette.png"), Path.Combine(root, "Assets", "RecurveBow", "recurvebowcamo.png"));
            Bow.Fresh();
        }
        finally
        {
            Paths.ConfigPath = config;
        }
        var handle = Host.Fp.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>();
        Assert.True(Bow.Fp.started);
        Assert.Same(handle.transform, Bow.Fp.arrow.transform.parent);
        Assert.False(Bow.Fp.arrow.activeSelf);
        Assert.Equal("RightIndex1", Bow.Fp.handarrow.transform.parent.name);
        Assert.Contains(handle.GetComponentsInChildren<Transform>(), t => t.name == "Bow_Knife_Attachment");
        // Checks only that some image replaced the black default texture, not which image it is.
        Assert.NotSame(Texture2D.blackTexture, handle.sharedMaterial.textures["_MainTex"]);
        // Right after wielding, the string holds nothing and the quiver holds all ten arrows.
        Assert.Equal((0, 10, 1f), Hud);
    }

    [Fact]
    public void PlaySendsEachPoseToTeammates()
    {
        Bow.Fresh();
        // Mark records a point in the sent traffic, and BowCodes(mark) returns only the bow codes
        // sent after it.
        int mark = Bow.Mark();
        Bow.Reload();
        Host.Aim();
        Host.Draw();
        // Releasing every input and forcing CarryUnheld is what makes the bow idle and send code 0
        // during the next frames.
        InputMapper.held.Clear();
        Host.Fp.ChangeState(eMeleeWeaponState.CarryUnheld);
        Frame.Run(3);
        // reload, idle, reload done, aim, draw, idle
        Assert.Equal(new[] { 1, 0, 2, 3, 4, 0 }, Bow.BowCodes(mark));

        // A charged melee swing from idle is cancelled: idle is sent, the weapon is put back at rest
        // and the bow idles again.
        mark = Bow.Mark();
        // Holding Fire and ScndFire through ChargeDown and ChargeAttackWindup would start a
        // charged swing; the asserts below show it ends back in CarryUnheld.
        InputMapper.held.UnionWith(new[] { InputAction.Fire, InputAction.ScndFire });
        Host.Fp.ChangeState(eMeleeWeaponState.ChargeDown);
        Frame.Run(3);
        Host.Fp.ChangeState(eMeleeWeaponState.ChargeAttackWindup);
        Frame.Run(3);
        Assert.Equal(eMeleeWeaponState.CarryUnheld, Host.Fp.CurrentStateName);
        Assert.Equal(new[] { 0, 0 }, Bow.BowCodes(mark));

        // A shove while aiming pushes the bow forward.
        InputMapper.held.Clear();
        Host.Aim();
        InputMapper.held.Add(InputAction.Shove);
        Frame.Run();
        // Same forward offset as the light-attack test in MeleeTests, so both paths share one
        // shove pose.
        Bow.Near(new Vector3(0.14f, 0.3f, -0.1f), Host.Fp.m_itemModelHolder.localPosition);
    }

    [Fact]
    public void ReloadTakesOneArrowFromTheQuiverOntoTheString()
    {
        Bow.Fresh();
        Bow.Reload();
        // Ten arrows become nine in the quiver plus one on the string.
        Assert.Equal(9, Bow.Fp.inbackabs);
        Assert.Equal(1, Bow.Fp.clipabs);
        Assert.True(Bow.Fp.arrow.activeSelf);
        Assert.Equal((1, 9, 0.9f), Hud);
    }

    [Fact]
    public void AimingZoomsToTheItemsFieldOfViewAndIdlingGivesTheSettingBack()
    {
        Bow.Fresh();
        Bow.Reload();
        Host.Aim();
        Assert.Equal(Host.Fp.ItemFPSData.ItemCameraFOVZoom, Host.Player.FPSCamera.fieldOfView);
        InputMapper.held.Clear();
        Frame.Run(3);
        // After three idle frames the camera goes back to the player's video FOV setting, not to
        // any value saved before aiming.
        Assert.Equal(CellSettingsManager.SettingsData.Video.Fov.Value, Host.Player.FPSCamera.fieldOfView);
    }

    [Fact]
    public void DrawingMakesTheArrowReadyToFire()
    {
        Bow.Fresh();
        Bow.Reload();
        Host.Aim();
        Assert.False(Bow.Fp.arrowshouldfire);
        Host.Draw();
        Assert.True(Bow.Fp.arrowshouldfire);
        // Drawing pulls the nocked arrow backwards along its local z axis.
        Assert.True(Bow.Fp.arrow.transform.localPosition.z < 0);
    }
}
