// The start: plays the host's part for the plug-in, then prints what came of it.
using System.Linq;
using GTFO.API;
using Player;
using UnityEngine;

// Setup sets the config path, registers the knife head asset and makes the local player with its
// camera before the plug-in is loaded.
Host.Setup();
Host.Load();
var handle = AssetAPI.GetLoadedAsset<GameObject>("Assets/Teldenix/BowHandle.prefab").GetComponentInChildren<MeshFilter>().mesh;
Debug.Log($"example: handle mesh {handle.vertices.Length} vertices, {handle.triangles.Length} triangle indices");
Debug.Log($"example: offline gear ids: category {Host.GearComp(2)}, item fps {Host.GearComp(4)}, handle part {Host.GearComp(48)}");

Host.Equip();
var enemy = Host.SpawnEnemy(new Vector3(0, 0, 6));
// RunUntil gives up after 3000 frames, 60 seconds at the 0.02 s step, and its result is not
// checked here; the HUD entry read next exists only once ammo has been set for the melee slot.
Host.RunUntil(Host.Reloaded);
var ammo = GuiManager.PlayerLayer.Inventory.ammo[InventorySlot.GearMelee];
Debug.Log($"example: after the reload the HUD shows clip {ammo.clip}, pack {ammo.pack}");

Host.Aim();
Debug.Log($"example: field of view while aiming {Host.Player.FPSCamera.fieldOfView}");
// Draw holds both buttons for 30 frames and returns 30 × 0.02 = 0.6 seconds of charge, which
// Release hands to the heavy attack before it looks up the arrow.
var arrow = Host.Release(Host.Draw());
// A status of 3 means the arrow landed as a prop and 4 means it stuck in an enemy; only the
// shooter's side lands an arrow.
Host.RunUntil(() => arrow.status >= 3);
// Each frame starts by delivering queued packets, so the two extra frames let the packets sent on
// landing arrive before they are printed.
Frame.Run(2);

foreach (var packet in NetworkAPI.delivered)
    Debug.Log($"example: delivered {packet.GetType().Name} {string.Join(" ", packet.GetType().GetFields().Select(f => $"{f.Name}={f.GetValue(packet)}"))}");
Debug.Log($"example: the arrow landed at {arrow.transform.position} and hit {(arrow.hitagent != null ? arrow.hitagent.name : "no enemy")}");
Debug.Log($"example: the enemy took {enemy.Hits} hit(s)");
