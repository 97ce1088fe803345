/*
 * Turns a first-person melee weapon into a bow and animates it by hand. BeginGame reshapes the
 * weapon once: it sets the sight, applies an optional camo texture, adds a knife blade, a nocked
 * arrow and an arrow held in the right hand, and disables the Animator. After that, FixedUpdate
 * reads the fire, secondary-fire and shove inputs and the melee state each physics step, and
 * starts one pose coroutine at a time: idle, aim, melee charge, arrow draw or shove. FixedUpdate
 * and the coroutines coordinate through animname, nextanim, animrunning and animneedsbreak.
 * FixedUpdate asks the running coroutine to stop, the coroutine clears animrunning and exits, and
 * a later step starts whatever nextanim names. A separate reload coroutine moves one arrow from
 * the reserve into the clip and updates the inventory HUD. Most pose changes also send an integer
 * code over the network, together with the local player's slot and the reserve count.
 */
using System.Collections;
using System.IO;
using Gear;
using GTFO.API;
using BepInEx;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using SNetwork;
using UnityEngine;
using Player;

namespace RecurveBow
{
    class BowHandlerFP : MonoBehaviour
    {
        /// <summary>
        /// Set only at the end of a successful BeginGame; until then FixedUpdate does nothing, so
        /// an early return from BeginGame leaves the bow inert.
        /// </summary>
        public bool started = false;

        /// <summary>
        /// Name of the pose coroutine currently running ("Idle", "Aim", "ChargeMelee",
        /// "ChargeArrow", "Shove"), or "" after a coroutine has exited on a break. FixedUpdate
        /// compares against these exact strings.
        /// </summary>
        private string animname = "Idle";

        /// <summary>
        /// Which coroutine FixedUpdate should start next once nothing is running. Coroutines set it
        /// to "" when they start, and FixedUpdate resets it to "Idle" after each launch.
        /// </summary>
        public string nextanim = "";

        /// <summary>
        /// Stop request to the running coroutine. Each pose loop checks it once per frame and
        /// exits, clearing animrunning. FixedUpdate clears a leftover flag once no coroutine is
        /// running.
        /// </summary>
        public bool animneedsbreak = false;

        /// <summary>
        /// True while a pose coroutine owns the grip transforms. FixedUpdate starts no new pose
        /// from nextanim while this is set.
        /// </summary>
        public bool animrunning = false;

        private Gear.MWS_Base mystate = new Gear.MWS_Base();

        private Gear.MeleeWeaponFirstPerson weapon;

        /// <summary>
        /// Melee state seen on an earlier step. It is used to react to PrimaryFire_Attack only on
        /// the step it begins, so one shove press doesn't start several shoves. The coroutines also
        /// overwrite it to arm or suppress that check.
        /// </summary>
        private Gear.eMeleeWeaponState prevstate;

        private PlayerAgent plr;

        /// <summary>
        /// Replaced in BeginGame by the weapon's "melee_align" child. Every pose coroutine moves
        /// and rotates it.
        /// </summary>
        private Transform meleealign = new Transform();

        private Texture2D camotexture = new Texture2D(512, 512);

        private GameObject sight;

        /// <summary>
        /// Field of view read at BeginGame, restored by the idle, shove and melee-charge poses
        /// after the aim zoom.
        /// </summary>
        private float origfov;

        /// <summary>
        /// Time of the last shove; AnimAim allows a new shove only 1.5 s after it.
        /// </summary>
        private float shoveTime;

        /// <summary>
        /// Arrow shown on the bow string; visible only while clipabs &gt; 0, and AnimChargeArrow
        /// slides it back as the draw charges.
        /// </summary>
        public GameObject arrow;

        /// <summary>
        /// Arrow attached to the right index finger bone, shown only during the second half of a
        /// reload.
        /// </summary>
        public GameObject handarrow;

        /// <summary>
        /// Set when an arrow draw starts and cleared by FixedUpdate whenever the clip is empty.
        /// </summary>
        public bool arrowshouldfire = false;

        /// <summary>
        /// Reserve arrows (inbackabs) out of a maximum (inbackmax), loaded clip count (clipabs, 0
        /// or 1 here) and the reserve fraction shown on the HUD (inbackrel).
        /// </summary>
        public int inbackabs = 10;

        public int inbackmax = 10;

        public int clipabs = 0;

        /// <summary>
        /// Always recomputed as inbackabs / inbackmax, e.g. 10 / 10 = 1.0 and after one reload 9 /
        /// 10 = 0.9.
        /// </summary>
        public float inbackrel = 0f;

        /// <summary>
        /// Guards AnimReload, which FixedUpdate starts on every step while the clip is empty;
        /// without it each step would launch another overlapping reload.
        /// </summary>
        private bool reloadrunning = false;

        private void Awake()
        {
            // Loads the optional camo image once, before BeginGame needs it. If the file is absent
            // the blank 512x512 texture is kept but never applied.
            var texpath = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
            if (File.Exists(texpath))
            {
                Debug.Log("RecurveBow - loading bow texture from file recurvebowcamo.png");
                byte[] buffer = File.ReadAllBytes(texpath);
                // LoadImage resizes the texture to the image's own dimensions and fills it from
                // the PNG bytes.
                ImageConversion.LoadImage(camotexture, buffer);
                camotexture.Apply();
                DontDestroyOnLoad(camotexture);
            }
            // HideAndDontSave keeps the texture out of the hierarchy and out of scene saves, and
            // stops it being unloaded as an unused asset.
            camotexture.hideFlags = HideFlags.HideAndDontSave;
        }

        /// <summary>
        /// One-time setup, which must run before FixedUpdate does anything. It needs a
        /// MeleeWeaponFirstPerson on this object and a FirstPersonItemHolder above it; otherwise it
        /// logs and returns with started still false.
        /// </summary>
        public void BeginGame()
        {
            weapon = gameObject.GetComponent<MeleeWeaponFirstPerson>();
            if(weapon == null)
            {
                Debug.Log("RecurveBow - weapon was null");
                return;
            }
            if (gameObject.GetComponentInParent<FirstPersonItemHolder>() == null)
            {
                Debug.Log("RecurveBow - fpih was null");
                return;
            }
            plr = weapon.Owner;
            Debug.Log("RecurveBow - fp we are here..");

            // If several children are named "melee_align", the last one found wins.
            foreach (Transform child in weapon.GetComponentsInChildren<Transform>())
            {
                if (child.name == "melee_align")
                {
                    meleealign = child;
                }
            }

            weapon.GearPartHolder.SightPart.transform.localScale = new Vector3(1f, 1f, 1f);
            weapon.GearPartHolder.SightPart.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            weapon.GearPartHolder.SightPart.transform.localEulerAngles = new Vector3(0f, 0f, 90f);

            // Same pose that AnimIdle eases back to, so the first idle starts without a jump.
            meleealign.transform.localPosition = new Vector3(0.14f, 0.2f, -0.2f);
            meleealign.transform.localEulerAngles = new Vector3(335f, 340f, 216f);

            // With the Animator off and the weapon's animation sequence stopped, the grip and
            // alignment poses written by the coroutines here are not overwritten each frame.
            weapon.GetComponentInChildren<Animator>().enabled = false;
            weapon.StopAnimationSequenceCoroutine();

            origfov = CellSettingsManager.SettingsData.Video.Fov.Value;
            string texturepath = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
            // Texture only goes on when the file exists. Setting it on sharedMaterial changes the
            // material itself, so every renderer that shares it shows the camo.
            if (File.Exists(texturepath))
            {
                weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", camotexture);
            }
            else
            {
                Debug.Log("RecurveBow - cant find bow texture");
            }

            // A knife head from the game's loaded assets, squashed and parented to the handle mesh
            // to act as the bow's blade. It goes on the first-person item layer so it renders with
            // the weapon.
            GameObject knife = GameObject.Instantiate(AssetAPI.GetLoadedAsset<GameObject>(@"Assets/AssetPrefabs/Items/Gear/Parts/Melee/Heads/Head_Knife_1.prefab"));
            knife.name = "Bow_Knife_Attachment";
            knife.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
            knife.transform.localPosition = new Vector3(0f, 0f, 0f);
            knife.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            knife.transform.localScale = new Vector3(1f, 1f, 1f);
            knife.GetComponentsInChildren<MeshRenderer>()[0].gameObject.transform.localScale = new Vector3(0.5f, 0.2f, 1.2f);
            knife.GetComponentInChildren<MeshRenderer>().gameObject.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            knife.GetComponentInChildren<MeshRenderer>().gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
            knife.GetComponentInChildren<MeshRenderer>().gameObject.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
            arrow = GameObject.Instantiate(ArrowHandler.Build(true));
            // Chained assignment: the knife is parented to the handle mesh again, and the arrow
            // gets the same parent.
            arrow.transform.parent = knife.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
            arrow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.6f);
            arrow.transform.localScale = new Vector3(0.013f, 1.2839f, 0.005f);
            // Nocked arrow stays hidden until a reload sets clipabs to 1.
            arrow.gameObject.SetActive(false);
            var rightindex = new Transform();
            // Last bone named "RightIndex1" under the player's first-person item holder carries
            // the hand arrow.
            foreach (Transform bone in plr.FPItemHolder.GetComponentsInChildren<Transform>())
            {
                if(bone.name == "RightIndex1")
                {
                    rightindex = bone;
                }
            }
            handarrow = GameObject.Instantiate(ArrowHandler.Build(true));
            handarrow.transform.parent = rightindex;
            handarrow.transform.localEulerAngles = new Vector3(325, 62, 130);
            handarrow.transform.localPosition = new Vector3(0f, 0f, 0f);

            // The float cast matters: with integer division 9 / 10 would give 0. inbackmax must be
            // nonzero, since float division by zero gives infinity or NaN instead of throwing.
            inbackrel = (float)inbackabs / inbackmax;
            GuiManager.PlayerLayer.Inventory.SetSlotAmmo(InventorySlot.GearMelee, 0, inbackabs, inbackrel);
            started = true;
        }
        
        /// <summary>
        /// Per physics step: handles clip state first, then walks an else-if chain in which the
        /// first matching input case either starts a pose directly or sets the break request and
        /// returns. Only when no case matches does it fall through to launch nextanim.
        /// </summary>
        private void FixedUpdate()
        {
            if (started == false)
            {
                return;
            }
            // Empty clip: hide the string arrow, clear the fire flag, and keep starting AnimReload
            // while the reserve has arrows; reloadrunning stops the repeats from overlapping.
            if (clipabs <= 0)
            {
                arrowshouldfire = false;
                arrow.gameObject.SetActive(false);
                if (inbackabs > 0)
                {
                    CoroutineManager.StartCoroutine(AnimReload().WrapToIl2Cpp());
                }
            }
            if (clipabs > 0)
            {
                arrow.gameObject.SetActive(true);
            }
            // Shove while the weapon enters PrimaryFire_Attack starts a shove once; AnimShove sets
            // prevstate to PrimaryFire_Attack, so the next case then returns on every step until
            // the attack state ends.
            if (weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Attack &&
            (InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == true)
            && prevstate != eMeleeWeaponState.PrimaryFire_Attack
            )
            {
                CoroutineManager.StartCoroutine(AnimShove().WrapToIl2Cpp());
                return;
            }
            else if(weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Attack && prevstate == eMeleeWeaponState.PrimaryFire_Attack)
            {
                return;
            }
            else if (InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == false
                && InputMapper.GetButtonKeyMouse(InputAction.ScndFire, eFocusState.FPS) == false
                && animrunning == false
                )
            {
                CoroutineManager.StartCoroutine(AnimIdle().WrapToIl2Cpp());
                return;
            }
            else if (
                InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == false
                && InputMapper.GetButtonKeyMouse(InputAction.ScndFire, eFocusState.FPS) == false
                && animrunning == true
                && animname != "Idle"
                && InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == false
                )
            {
                animneedsbreak = true;
                nextanim = "Idle";
                return;
            }
            else if (
                InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == false
                && animrunning == true && animname == "Aim")
            {
                animneedsbreak = true;
                nextanim = "Idle";
                return;
            }
            else if (InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == true
                && InputMapper.GetButtonKeyMouse(InputAction.ScndFire, eFocusState.FPS) == true
                && animrunning == true && animname == "Aim")
            {
                return;
            }
            else if (InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == true
                && InputMapper.GetButtonKeyMouse(InputAction.ScndFire, eFocusState.FPS) == true
                && animrunning == true && animname == "ChargeArrow")
            {
                return;
            }
            else if (
                InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == true
                && InputMapper.GetButtonKeyMouse(InputAction.ScndFire, eFocusState.FPS) == false
                && animrunning == true
                && animname != "Aim")
            {
                animneedsbreak = true;
                nextanim = "Aim";
                return;
            }
            else if (InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == true && animrunning == true && animname == "Aim")
            {
                return;
            }
            // Reached only when no case above returned.
            prevstate = weapon.CurrentStateName;
            // The running coroutine hasn't yet seen the break request; wait for it to exit.
            if(animrunning == true && animneedsbreak == true)
            {
                return;
            }
            else
            {
                // No coroutine is running, so a leftover break flag is cleared and cannot stop the
                // one about to start.
                if (animneedsbreak == true)
                {
                    animneedsbreak = false;
                }
            }
            if (animrunning == true)
            {
                return;
            }
            // nextanim may come from FixedUpdate or from a coroutine that exited with a hand-off,
            // such as AnimIdle asking for "ChargeMelee" or AnimChargeArrow asking for "Aim".
            if (nextanim == "Idle")
            {
                CoroutineManager.StartCoroutine(AnimIdle().WrapToIl2Cpp());
            }
            if (nextanim == "Aim")
            {
                CoroutineManager.StartCoroutine(AnimAim().WrapToIl2Cpp());
            }
            if (nextanim == "ChargeMelee")
            {
                CoroutineManager.StartCoroutine(AnimChargeMelee().WrapToIl2Cpp());
            }
            if (nextanim == "ChargeArrow")
            {
                CoroutineManager.StartCoroutine(AnimChargeArrow().WrapToIl2Cpp());
            }
            if (nextanim == "Shove")
            {
                CoroutineManager.StartCoroutine(AnimShove().WrapToIl2Cpp());
            }
            // Base grip pose for the new animation: right hand placed 0.3 units back along the
            // left grip's forward axis.
            weapon.LeftHandGripTrans.localPosition = new Vector3(0.11f, 0.2f, -0.29f);
            weapon.LeftHandGripTrans.localEulerAngles = new Vector3(42f, 92f, 333f);
            weapon.RightHandGripTrans.position = weapon.LeftHandGripTrans.position - ((weapon.LeftHandGripTrans.forward) * 0.3f);
            nextanim = "Idle";
        }
        /// <summary>
        /// Eases the hands and melee_align back to the resting pose in 0.25 s (elapsed time x 4),
        /// then keeps running only to watch for a melee charge, a shove or a break request. It also
        /// restores the normal field of view and sends code 0.
        /// </summary>
        private IEnumerator AnimIdle()
        {
            arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.6f);
            plr.FPSCamera.OverrideFieldOfView(origfov);
            void sendinfo(int e)
            {
                NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(e, SNet.LocalPlayer.Session.playerSlotIndex, inbackabs), SNet_ChannelType.GameNonCritical);
            }
            sendinfo(0);
            Debug.Log("RecurveBow - idle coroutine");
            animname = "Idle";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;
            float starttime = Time.time;
            bool animdone = false;
            float progress = 0f;
            Vector3 origpos = weapon.LeftHandGripTrans.localPosition;
            Vector3 origeul = weapon.LeftHandGripTrans.localEulerAngles;
            Vector3 origalign = meleealign.transform.localPosition;
            Vector3 newalign = new Vector3(0.14f, 0.2f, -0.2f);
            Vector3 origaligneul = meleealign.transform.localEulerAngles;
            Vector3 newaligneul = new Vector3(335, 340, 216);
            Vector3 origloc = weapon.RightHandGripTrans.localPosition;
            Vector3 origeul2 = weapon.RightHandGripTrans.localEulerAngles;
            Vector3 newpos2 = new Vector3(0.11f, 0.2f, -0.29f);
            Vector3 neweul2 = new Vector3(42f, 92f, 333f);
            Vector3 newloc = new Vector3(-0.26f, 0f, -0.53f);
            Vector3 neweul3 = new Vector3(36f, 64f, 327f);
            while (true)
            {
                // A melee charge while idle hands off to AnimChargeMelee through nextanim and the
                // break flag.
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeDown || weapon.CurrentStateName == eMeleeWeaponState.ChargeHold)
                {
                    nextanim = "ChargeMelee";
                    animneedsbreak = true;
                    animrunning = false;
                    yield break;
                }
                if (weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Attack && prevstate != eMeleeWeaponState.PrimaryFire_Attack && InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == true)
                {
                    animname = "Shove";
                    CoroutineManager.StartCoroutine(AnimShove().WrapToIl2Cpp());
                    yield break;
                }
                // Marks the previous state as not attacking, so the shove check above can fire on
                // the next attack.
                prevstate = eMeleeWeaponState.CarryUnheld;
                if (animneedsbreak == true)
                {
                    animrunning = false;
                    animname = "";
                    yield break;
                }
                // Progress worked example: 0.1 s in gives 0.4. When it first reaches 1 or more it
                // is held at 0.99999 for one last near-target lerp. On later frames it is
                // recomputed past 1, animdone stays true, and the lerp block is skipped, so the
                // pose is no longer written.
                if (progress < 1f)
                {
                    progress = (Time.time - starttime) * 4;
                }
                if (animdone == false && progress >= 1f)
                {
                    animdone = true;
                    progress = 0.99999f;
                }
                if (progress < 1f)
                {
                    meleealign.transform.localPosition = Vector3.Lerp(origalign, newalign, progress);
                    meleealign.transform.localEulerAngles = Vector3.Lerp(origaligneul, newaligneul, progress);
                    weapon.LeftHandGripTrans.localPosition = Vector3.Lerp(origpos, newpos2, progress);
                    weapon.LeftHandGripTrans.localEulerAngles = Vector3.Lerp(origeul, neweul2, progress);
                    weapon.RightHandGripTrans.localPosition = Vector3.Lerp(origloc, newloc, progress);
                    weapon.RightHandGripTrans.localEulerAngles = Vector3.Lerp(origeul2, neweul3, progress);
                }
                yield return null;
            }
        }
        /// <summary>
        /// Raises the bow to the aim pose over 0.25 s and zooms to the weapon's FOV, sending code
        /// 3. It stays until Fire is released, a break arrives, a melee charge starts (handing off
        /// to ChargeArrow), or a shove is allowed.
        /// </summary>
        private IEnumerator AnimAim()
        {
            void sendinfo(int e)
            {
                NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(e, SNet.LocalPlayer.Session.playerSlotIndex, inbackabs), SNet_ChannelType.GameNonCritical);
            }
            sendinfo(3);
            Debug.Log("RecurveBow - aim coroutine");
            arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.6f);
            animname = "Aim";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;
            float progress = 0f;
            Vector3 origpos = weapon.LeftHandGripTrans.localPosition;
            Vector3 origeul = weapon.LeftHandGripTrans.localEulerAngles;
            Vector3 origalign = meleealign.transform.localPosition;
            Vector3 newalign = new Vector3(0.26f, 0.14f, -0.285f);
            Vector3 origaligneul = meleealign.transform.localEulerAngles;
            Vector3 newaligneul = new Vector3(333, 334, 258);
            Vector3 newpos = new Vector3(0.22f, 0.145f, -0.37f);
            Vector3 neweul = new Vector3(24f, 92f, 333f);
            plr.FPSCamera.OverrideFieldOfView(weapon.ItemFPSData.ItemCameraFOVZoom);
            float starttime = Time.time;
            bool animdone = false;
            while (true)
            {
                if ((weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Attack || prevstate != eMeleeWeaponState.PrimaryFire_Attack) && InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == true && (Time.time - shoveTime) > 1.5f)
                {
                    prevstate = eMeleeWeaponState.CarryUnheld;
                    animname = "Shove";
                    CoroutineManager.StartCoroutine(AnimShove().WrapToIl2Cpp());
                    yield break;
                }
                prevstate = eMeleeWeaponState.CarryUnheld;
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeDown || weapon.CurrentStateName == eMeleeWeaponState.ChargeHold)
                {
                    nextanim = "ChargeArrow";
                    animneedsbreak = true;
                    animrunning = false;
                    yield break;
                }
                else if (animneedsbreak == true || InputMapper.GetButtonKeyMouse(InputAction.Fire, eFocusState.FPS) == false)
                {
                    animrunning = false;
                    animname = "";
                    nextanim = "Idle";
                    yield break;
                }
                if (progress < 1f)
                {
                    progress = (Time.time - starttime) * 4;
                }
                if (animdone == false && progress >= 1f)
                {
                    animdone = true;
                    progress = 0.99999f;
                }
                if (progress < 1f)
                {
                    meleealign.transform.localPosition = Vector3.Lerp(origalign, newalign, progress);
                    meleealign.transform.localEulerAngles = Vector3.Lerp(origaligneul, newaligneul, progress);
                    weapon.LeftHandGripTrans.localPosition = Vector3.Lerp(origpos, newpos, progress);
                    weapon.LeftHandGripTrans.localEulerAngles = Vector3.Lerp(origeul, neweul, progress);
                }
                yield return null;
            }
        }
        /// <summary>
        /// Snaps melee_align and both grips to a fixed thrust pose, restores the FOV and stamps
        /// shoveTime, then holds for 0.25 s and hands back to idle. Setting prevstate to
        /// PrimaryFire_Attack stops FixedUpdate from starting a second shove in the same attack.
        /// </summary>
        public IEnumerator AnimShove()
        {
            animrunning = true;
            animname = "Shove";
            prevstate = eMeleeWeaponState.PrimaryFire_Attack;
            plr.FPSCamera.OverrideFieldOfView(origfov);
            Debug.Log("RecurveBow - shove coroutine");
            shoveTime = Time.time;
            meleealign.transform.localPosition = new Vector3(0.14f, 0.3f, -0.1f);
            meleealign.transform.localEulerAngles = new Vector3(335, 340, 216);
            weapon.LeftHandGripTrans.localPosition = new Vector3(0.11f, 0.3f, -0.19f);
            weapon.LeftHandGripTrans.localEulerAngles = new Vector3(42f, 92f, 333f);
            weapon.RightHandGripTrans.localPosition = new Vector3(0.17f, 0.13f, -0.15f);
            weapon.RightHandGripTrans.localEulerAngles = new Vector3(36f, 64f, 327f);
            yield return new WaitForSeconds(0.25f);
            nextanim = "Idle";
            animneedsbreak = false;
            animrunning = false;
            yield return null;
        }
        /// <summary>
        /// Holds while the melee weapon charges from idle. Entering the charged-attack windup/keep
        /// states, or pressing shove, cancels the charge to CarryUnheld, sends code 0 and returns
        /// to idle. Any release or primary-fire attack state turns into a shove instead.
        /// </summary>
        private IEnumerator AnimChargeMelee()
        {
            plr.FPSCamera.OverrideFieldOfView(origfov);
            Debug.Log("RecurveBow - chargemelee coroutine");
            animname = "ChargeMelee";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;
            while (true)
            {
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeAttackWindup || weapon.CurrentStateName == eMeleeWeaponState.ChargeAttackKeep || InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == true)
                {
                    NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(0, SNet.LocalPlayer.Session.playerSlotIndex, inbackabs), SNet_ChannelType.GameNonCritical);
                    weapon.ChangeState(eMeleeWeaponState.CarryUnheld);
                    nextanim = "Idle";
                    animneedsbreak = true;
                    animrunning = false;
                    yield break;
                }
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeRelease || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_AttackWindup || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Swing || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_SwingLand || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Hit || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_ReturnToCarry || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Anticipation || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_AttackKeep)
                {
                    CoroutineManager.StartCoroutine(AnimShove().WrapToIl2Cpp());
                    yield break;
                }
                if (animneedsbreak == true)
                {
                    animrunning = false;
                    yield break;
                }
                yield return null;
            }
        }
        /// <summary>
        /// Arrow draw, started when a melee charge begins during aim. It sends code 4, sets
        /// arrowshouldfire, and holds the aim pose while pulling the string arrow back. Reaching
        /// the charged-attack windup/keep states, or a shove, cancels to CarryUnheld; a release or
        /// primary-fire state ends the draw; both return to aim.
        /// </summary>
        private IEnumerator AnimChargeArrow()
        {
            void sendinfo(int e)
            {
                NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(e, SNet.LocalPlayer.Session.playerSlotIndex, inbackabs), SNet_ChannelType.GameNonCritical);
            }
            sendinfo(4);
            Debug.Log("RecurveBow - chargearrow coroutine");
            animname = "ChargeArrow";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;
            float origtim = Time.time;
            arrowshouldfire = true;
            while (true)
            {
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeAttackWindup || weapon.CurrentStateName == eMeleeWeaponState.ChargeAttackKeep || InputMapper.GetButtonKeyMouse(InputAction.Shove, eFocusState.FPS) == true)
                {
                    // Marking the attack as already seen stops FixedUpdate's shove case from
                    // reacting to this cancel.
                    prevstate = eMeleeWeaponState.PrimaryFire_Attack;
                    weapon.ChangeState(eMeleeWeaponState.CarryUnheld);
                    nextanim = "Aim";
                    animneedsbreak = true;
                    animrunning = false;
                    yield break;
                }
                if (weapon.CurrentStateName == eMeleeWeaponState.ChargeRelease || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_AttackWindup || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Swing || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_SwingLand || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Hit || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_ReturnToCarry || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_Anticipation || weapon.CurrentStateName == eMeleeWeaponState.PrimaryFire_AttackKeep)
                {
                    nextanim = "Aim";
                    animneedsbreak = true;
                    animrunning = false;
                    yield break;
                }
                if (animneedsbreak == true)
                {
                    animrunning = false;
                    yield break;
                }
                meleealign.transform.localPosition = new Vector3(0.26f, 0.14f, -0.285f);
                meleealign.transform.localEulerAngles = new Vector3(333, 334, 258);
                weapon.LeftHandGripTrans.localPosition = new Vector3(0.22f, 0.145f, -0.37f);
                weapon.LeftHandGripTrans.localEulerAngles = new Vector3(24f, 92f, 333f);
                // Draw fraction, clamped to 1, moves the arrow back by up to 1.7 units. Example:
                // with MaxDamageChargeTime of 1 s, after 0.5 s z = 0.6 - 0.85 = -0.25; when fully
                // drawn it sits at -1.1.
                float progress = (Time.time - origtim) / weapon.MeleeAnimationData.MaxDamageChargeTime;
                if (progress > 1)
                {
                    progress = 1;
                }
                float newprog = progress * 1.7f;
                arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.6f - newprog);
                yield return null;
            }
        }
        /// <summary>
        /// Two-stage reload of one arrow, each stage 0.5 s (elapsed time x 2). The right hand
        /// reaches out, the hand arrow appears, and the hand returns to the rest pose. Then the
        /// string arrow is shown, one arrow moves from the reserve to the clip and the HUD is
        /// updated. Code 1 is sent at the start and code 2 at the end.
        /// </summary>
        private IEnumerator AnimReload()
        {
            if (reloadrunning == true)
            {
                yield break;
            }
            reloadrunning = true;
            Debug.Log("RecurveBow - reload coroutine");
            void sendinfo(int e)
            {
                NetworkAPI.InvokeEvent(nameof(Plugin.BowNetInfo), new Plugin.BowNetInfo(e, SNet.LocalPlayer.Session.playerSlotIndex, inbackabs), SNet_ChannelType.GameNonCritical);
            }
            sendinfo(1);
            float progress = 0f;
            Vector3 origpos = weapon.RightHandGripTrans.localPosition;
            Vector3 origeul = weapon.RightHandGripTrans.localEulerAngles;
            Vector3 newpos;
            Vector3 neweul;
            float starttime = Time.time;
            bool animdone = false;
            // Same clamp-at-0.99999 scheme as the idle pose. Here the loop exits right after the
            // near-target frame instead of idling.
            while (animdone == false)
            {
                if (progress < 1f)
                {
                    progress = (Time.time - starttime) * 2;
                }
                if (animdone == false && progress >= 1f)
                {
                    animdone = true;
                    progress = 0.99999f;
                }
                if (progress < 1f)
                {
                    newpos = new Vector3(1.04f, -0.1f, 1.47f);
                    neweul = new Vector3(36f, 90f, 327f);
                    weapon.RightHandGripTrans.transform.localPosition = Vector3.Lerp(origpos, newpos, progress);
                    weapon.RightHandGripTrans.transform.localEulerAngles = Vector3.Lerp(origeul, neweul, progress);
                }
                yield return null;
            }
            handarrow.SetActive(true);
            animdone = false;
            progress = 0f;
            starttime = Time.time;
            // Second stage starts from wherever the first stage left the hand.
            Vector3 newpos2 = weapon.RightHandGripTrans.localPosition;
            Vector3 neweul2 = weapon.RightHandGripTrans.localEulerAngles;
            Vector3 newpos3;
            Vector3 neweul3;
            while (animdone == false)
            {
                if (progress < 1f)
                {
                    progress = (Time.time - starttime) * 2;
                }
                if (animdone == false && progress >= 1f)
                {
                    animdone = true;
                    progress = 0.99999f;
                }
                if (progress < 1f)
                {
                    newpos3 = new Vector3(-0.26f, 0.00f, -0.53f);
                    neweul3 = new Vector3(36f, 64f, 327f);
                    weapon.RightHandGripTrans.localPosition = Vector3.Lerp(newpos2, newpos3, progress);
                    weapon.RightHandGripTrans.localEulerAngles = Vector3.Lerp(neweul2, neweul3, progress);
                }
                yield return null;
            }
            handarrow.SetActive(false);
            arrow.SetActive(true);
            // The reserve never goes below zero, but the clip is filled either way.
            if (inbackabs > 0)
            {
                inbackabs -= 1;
            }
            clipabs = 1;
            inbackrel = (float)inbackabs / inbackmax;
            // The HUD gets a clip value of 1 to match clipabs, plus the new reserve and fraction;
            // reloadrunning is cleared only after this, so FixedUpdate, which now sees clipabs 1,
            // starts no further reload.
            GuiManager.PlayerLayer.Inventory.SetSlotAmmo(InventorySlot.GearMelee, 1, inbackabs, inbackrel);
            reloadrunning = false;
            sendinfo(2);
            yield return null;
        }
    }
}
