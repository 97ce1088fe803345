// Stand-in for the game's own global services (layers, input, HUD, settings, sound, the
// first-person camera) and FluffyUnderware's AddChildGameObject, not the game's code: each keeps
// what it is given so that a run can show it.
using System.Collections.Generic;
using Player;
using UnityEngine;

public static class LayerManager
{
    public static int LAYER_FIRST_PERSON_ITEM = 10;
    public static int LAYER_THIRD_PERSON_ITEM = 11;
    public static int LAYER_ENEMY_DAMAGABLE = 13;
    public static int MASK_MELEE_ATTACK_TARGETS = 1 << LAYER_ENEMY_DAMAGABLE;
}

public enum InputAction { Fire, Aim, ScndFire, Shove }

public enum eFocusState { FPS }

public static class InputMapper
{
    // The buttons the player holds down.
    public static readonly HashSet<InputAction> held = new();

    public static bool GetButtonKeyMouseGamepad(InputAction action, eFocusState focus) => held.Contains(action);

    public static bool GetButtonKeyMouse(InputAction action, eFocusState focus) => held.Contains(action);
}

public class PlayerInventoryHud
{
    // Last figures shown per slot: clip, pack, pack relative to full.
    public readonly Dictionary<InventorySlot, (int clip, int pack, float rel)> ammo = new();

    public void SetSlotAmmo(InventorySlot slot, int clip, int pack, float rel) => ammo[slot] = (clip, pack, rel);
}

public class PlayerGuiLayer
{
    public PlayerInventoryHud Inventory = new();
}

public static class GuiManager
{
    public static PlayerGuiLayer PlayerLayer = new();
}

public class FloatSetting
{
    public float Value;
}

public class VideoSettings
{
    public FloatSetting Fov = new() { Value = 80 };
}

public class SettingsData
{
    public VideoSettings Video = new();
}

public static class CellSettingsManager
{
    public static SettingsData SettingsData = new();
}

public class CellSoundPlayer
{
    public Vector3 position;
    public readonly List<uint> posted = new();

    public CellSoundPlayer(Vector3 position) => this.position = position;

    public void Post(uint eventId, bool isGlobal) => posted.Add(eventId);
}

public class FPSCamera
{
    public float fieldOfView;
    public void OverrideFieldOfView(float fov) => fieldOfView = fov;
}

namespace FluffyUnderware.DevTools.Extensions
{
    public static class TransformExt
    {
        public static GameObject AddChildGameObject(this Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }
    }
}
