/*
 * Harmony prefixes that change how the game's melee weapon classes behave when the wielded item's
 * datablock is named "GEAR_RecurveBow". Every other weapon passes straight through because the
 * prefix returns true. Wield and third-person Update patches keep the bow's BowHandlerFP or
 * BowHandlerTP component started and idling. Push and light-attack patches add an up-close hit and
 * a shove animation. The heavy-attack patch uses the charge release to fire an arrow: it empties
 * the clip, tells other players, and spawns an ArrowHandler aimed along the cursor ray, in place
 * of the usual melee swing.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using Gear;
using Enemies;

namespace RecurveBow
{
    [HarmonyPatch]
    class BowPatches : MonoBehaviour
    {
        [HarmonyPatch(typeof(Gear.MeleeWeaponFirstPerson), "OnWield")]
        [HarmonyPrefix]
        private static bool PrefixOnWield(MeleeWeaponFirstPerson __instance)
        {
            // Only the bow is intercepted; returning true still runs the game's own OnWield.
            if (__instance.ItemDataBlock.name == "GEAR_RecurveBow")
            {
                __instance.Owner.AnimatorArms.Play("Spear_Idle", 7, 0.0f);

                BowHandlerFP bowhandler = __instance.GetComponent<BowHandlerFP>();
                
                // The started flag keeps BeginGame to one run per handler, however often the bow
                // is wielded.
                if (bowhandler.started == false)
                {
                    bowhandler.BeginGame();
                }
            }

            return true;
        }

        [HarmonyPatch(typeof(Gear.MeleeWeaponThirdPerson), "OnWield")]
        [HarmonyPrefix]
        private static bool PrefixTPOnWield(MeleeWeaponThirdPerson __instance)
        {
            if (__instance.ItemDataBlock.name == "GEAR_RecurveBow")
            {
                // The component is enabled before use, because the Update patch below only gets
                // calls while it is enabled.
                __instance.enabled = true;
                
                __instance.Owner.AnimatorArms.Play("Spear_Idle", 7, 0.0f);
                
                BowHandlerTP bowhandler = __instance.GetComponent<BowHandlerTP>();
                
                if (bowhandler.started == false)
                {
                    bowhandler.BeginGame();
                }
                
                // Unlike the first-person path, OnWield is called on every wield, not just the
                // first.
                bowhandler.OnWield();
            }
            
            return true;
        }

        [HarmonyPatch(typeof(MeleeWeaponThirdPerson), "Update")]
        [HarmonyPrefix]
        private static bool PrefixTPUpdate(MeleeWeaponThirdPerson __instance)
        {

            
            if (__instance.ItemDataBlock.name == "GEAR_RecurveBow")
            {
                BowHandlerTP bowhandler = __instance.GetComponent<BowHandlerTP>();

                // The handler gets a refresh at most once per second. For example, with lastupdate
                // 10.0, a frame at 10.5 does nothing and a frame at 11.2 refreshes. The timestamp
                // resets even when an aim or reload is running, so the next try comes a second
                // later.
                if (Time.time - bowhandler.lastupdate > 1.0f)
                {
                    if (bowhandler.aimrunning == false && bowhandler.reloadrunning == false)
                    {
                        bowhandler.OnWield();
                    }
                    
                    bowhandler.lastupdate = Time.time;
                }

                // Returning false skips the game's own third-person Update for the bow on every
                // frame.
                return false;
            }

            return true;
        }
        
        [HarmonyPatch(typeof(Gear.MWS_Push), "Enter")]
        [HarmonyPrefix]
        private static bool PrefixPushEnter(MWS_Push __instance)
        {

            if (__instance.m_weapon.ItemDataBlock.name != "GEAR_RecurveBow")
            {
                return true;
            }

            else
            {

                // With Fire held, the push goes ahead only if Aim is also held; otherwise the push
                // state is blocked.
                if (InputMapper.GetButtonKeyMouseGamepad(InputAction.Fire, eFocusState.FPS))
                {
                    if (InputMapper.GetButtonKeyMouseGamepad(InputAction.Aim, eFocusState.FPS))
                    {
                        Debug.Log("RecurveBow - push commences, charge is cancelled");
                        return true;
                    }
                    else
                    {
                        Debug.Log("RecurveBow - push cancelled as only aim is pressed");
                        return false;
                    }
                }

                else
                {
                    
                    // With Fire released, enemies in a 0.5-unit sphere centred 0.5 units ahead of
                    // the owner are collected. The first one found takes melee damage at its
                    // AimTarget, and then the normal push runs.
                    List <EnemyAgent> hiddenenemies = new List<EnemyAgent>();
                    
                    foreach (Collider col in Physics.OverlapSphere(__instance.m_weapon.Owner.Position + __instance.m_weapon.Owner.transform.forward * 0.5f, 0.5f, LayerManager.MASK_MELEE_ATTACK_TARGETS))
                    {
                        if (col.GetComponentInParent<EnemyAgent>() != null)
                        {
                            hiddenenemies.Add(col.GetComponentInParent<EnemyAgent>());
                        }
                    }

                    if (hiddenenemies.Count > 0)
                    {
                        __instance.m_weapon.DoAttackDamage(new MeleeWeaponDamageData()
                        {
                            damageGO = hiddenenemies[0].GetComponentInParent<EnemyAgent>().AimTarget.gameObject,
                            sourcePos = __instance.m_weapon.Owner.Position

                        }, true);
                    }

                    return true;
                }
            }
        }

        [HarmonyPatch(typeof(Gear.MWS_AttackLight), "Enter")]
        [HarmonyPrefix]
        private static bool PrefixAttackLightEnter(MWS_AttackLight __instance)
        {

            if (__instance.m_weapon.ItemDataBlock.name != "GEAR_RecurveBow")
            {
                return true;
            }

            else
            {

                // The two checks are exclusive, so exactly one coroutine starts: the first-person
                // shove for the local player, the third-person one for anyone else.
                if (__instance.m_weapon.Owner == Player.PlayerManager.GetLocalPlayerAgent())
                {
                    CoroutineManager.StartCoroutine(__instance.m_weapon.GetComponent<BowHandlerFP>().AnimShove().WrapToIl2Cpp());
                }
                
                if (__instance.m_weapon.Owner != Player.PlayerManager.GetLocalPlayerAgent())
                {
                    CoroutineManager.StartCoroutine(__instance.m_weapon.GetComponent<BowHandlerTP>().AnimShove().WrapToIl2Cpp());
                }
                
                return true;

            }
        }
  
        [HarmonyPatch(typeof(Gear.MWS_AttackHeavy), "Enter")]
        [HarmonyPrefix]
        private static bool PrefixAttackHeavy(MWS_AttackHeavy __instance)
        {
            Debug.Log("recurvebow - charge up release.");
            if (__instance.m_weapon.ItemDataBlock.name != "GEAR_RecurveBow")
            {
                return true;
            }

            else
            {
                // Remote players, releases without Fire held, and handlers not ready to fire all
                // fall back to the normal heavy attack.
                if (__instance.m_weapon.Owner != Player.PlayerManager.GetLocalPlayerAgent())
                {
                    return true;
                }

                if (!InputMapper.GetButtonKeyMouseGamepad(InputAction.Fire, eFocusState.FPS))
                {
                    return true;
                }

                var bowhandler = __instance.m_weapon.GetComponent<BowHandlerFP>();

                if (bowhandler.arrowshouldfire == false)
                {
                    return true;
                }

                // Command type 5 sends this player's slot index and remaining arrow count to other
                // players.
                GTFO.API.NetworkAPI.InvokeEvent<Plugin.BowNetInfo>(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(5, SNetwork.SNet.LocalPlayer.Session.playerSlotIndex, bowhandler.inbackabs), SNetwork.SNet_ChannelType.SteamP2PNormal);
                
                
                bowhandler.clipabs = 0;
                // The count becomes a fraction for the ammo display. For example, 6 of 12 arrows
                // gives 0.5.
                bowhandler.inbackrel = (float)bowhandler.inbackabs / bowhandler.inbackmax;
                
                GuiManager.PlayerLayer.Inventory.SetSlotAmmo(Player.InventorySlot.GearMelee, 0, bowhandler.inbackabs, bowhandler.inbackrel);
                
                RaycastHit hit;
                

                Ray ray = (Camera.current ?? Camera.main).ScreenPointToRay(Input.mousePosition);
                // The arrow aims at whatever the cursor ray hits. With no hit, a point 1000 units
                // along the ray keeps the direction defined.
                if (!Physics.Raycast(ray, out hit))
                {
                    hit.point = ray.origin + ray.direction * 1000f;
                }

                // Charge time scales the arrow speed into the range 0 to 1. For example, 0.5 s
                // held against a 1 s max charge gives 0.5, and anything past the max gives 1.
                float speed = Mathf.Min((__instance.m_elapsed / __instance.m_weapon.MeleeAnimationData.MaxDamageChargeTime), 1f);

                var arrowparent = new GameObject("Arrow");

                var arrowhandler = arrowparent.AddComponent<ArrowHandler>();


                // The arrow starts at the bow's visible arrow model, which is hidden once the shot
                // is made.
                arrowhandler.position = bowhandler.arrow.transform.position;
                arrowhandler.direction = (hit.point - arrowhandler.position).normalized;
                arrowhandler.weapon = __instance.m_weapon;
                arrowhandler.speed = speed;
                arrowhandler.target = hit.point;
                


                
                arrowhandler.Shoot();
                
                bowhandler.arrow.gameObject.SetActive(false);
                
                // Returning false replaces the heavy melee swing with the shot.
                return false;
            }
        }
    }
}
