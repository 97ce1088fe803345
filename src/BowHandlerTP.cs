/*
 * Builds and drives the third-person look of a bow melee weapon. BeginGame must run once on the
 * weapon's object before anything else: it finds the owner's body bones, creates a quiver with
 * spare arrows, a knife blade, a nocked arrow and an in-hand arrow, and points the owner's arm IK
 * at hand transforms it positions itself. Update then turns the counters clipabs and inbackabs
 * into which arrows are visible every frame, once two seconds have passed and started is true. The
 * Start methods launch pose coroutines that coordinate only through shared flags such as
 * aimrunning, reloadrunning and chargearrowrunning, so ending a pose means clearing its flag, as
 * AnimIdle does.
 */
using System.Collections;
using System.IO;
using Agents;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using GTFO.API;
using Gear;
using HarmonyLib;
using Player;
using UnityEngine;

namespace RecurveBow
{
    internal class BowHandlerTP : MonoBehaviour
    {
        /// <summary>
        /// Name of the most recently started pose, written by each Anim coroutine.
        /// </summary>
        string animname = "Idle";
        public string nextanim = "";
        MWS_Base mystate = new();
        /// <summary>
        /// Replaced in BeginGame by the child named Bow_GripAlign when one exists; AnimShove moves
        /// it into the push pose.
        /// </summary>
        private Transform meleealign = new();
        /// <summary>
        /// Time BeginGame ran; Update does nothing for the first two seconds after it.
        /// </summary>
        private float begintime;
        /// <summary>
        /// Time the patched Update last looked at this bow; it puts it back in its rest pose at most
        /// once a second.
        /// </summary>
        public float lastupdate;
        public bool arrowloaded;
        /// <summary>
        /// Follows clipabs in Update: true when one arrow is nocked, false when none; AnimReload
        /// also sets it false when the quiver is empty.
        /// </summary>
        public bool arrowshouldfire;

        /// <summary>
        /// Camouflage texture, filled in Awake only when the image file exists; otherwise it stays
        /// a blank 512 by 512 texture and is still applied to the quiver.
        /// </summary>
        Texture2D camotexture = new(512, 512);
        public GameObject arrow;
        public GameObject knife;
        public GameObject handarrow;
        private eMeleeWeaponState prevstate;
        public bool animneedsbreak;
        public bool animrunning;
        /// <summary>
        /// Spare arrows in the quiver; each reload takes one from here. Together with inbackmax it
        /// gives inbackrel, for example 10 of 10 gives 1.0.
        /// </summary>
        public int inbackabs = 10;
        public int inbackmax = 10;
        /// <summary>
        /// Visible quiver arrows. BeginGame fills indices 0 to 8 from a three by three grid, and
        /// Update turns on the first inbackabs of them.
        /// </summary>
        public GameObject[] backpackammo = new GameObject[10];
        public MeleeWeaponThirdPerson weapon;
        private PlayerAgent plr;
        public bool started;
        private GameObject sight;
        private float shoveTime;
        /// <summary>
        /// Arrows nocked on the string, 0 or 1; Update derives arrowloaded, arrowshouldfire and the
        /// nocked arrow's visibility from it every frame.
        /// </summary>
        public int clipabs;
        public float inbackrel;
        /// <summary>
        /// Flags shared between coroutines: AnimAim loops while aimrunning is true, AnimReload
        /// refuses to start while reloadrunning is true, and Update picks the debug ray target from
        /// chargearrowrunning.
        /// </summary>
        public bool aimrunning;
        public bool reloadrunning;
        public bool chargearrowrunning;
        public bool shoverunning;
        /// <summary>
        /// IK targets found under the weapon; BeginGame and OnWield place them and hand them to the
        /// owner's SyncIK so the arms follow the bow.
        /// </summary>
        public Transform lefthand;
        public Transform righthand;
        public Transform head;
        public GameObject quiver;
        public Transform backpackalign;

        /// <summary>
        /// Loads the camouflage image from the Assets folder beside the config folder;
        /// DontDestroyOnLoad and HideAndDontSave keep the texture from being unloaded along with a
        /// scene.
        /// </summary>
        private void Awake()
        {
            var bowTexturePath = Path.Combine(BepInEx.Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
            if (File.Exists(bowTexturePath)) {
                Debug.Log("RecurveBow - loading bow texture from file recurvebowcamo.png");
                byte[] buffer = File.ReadAllBytes(bowTexturePath);
                ImageConversion.LoadImage(camotexture, buffer);
                camotexture.Apply();
                DontDestroyOnLoad(camotexture);
            }
            camotexture.hideFlags = HideFlags.HideAndDontSave;
        }
        /// <summary>
        /// Sets up every third-person part and must run before Update or any Start method, since
        /// they use weapon, arrow, knife, the hands and backpackammo. If the object has no
        /// MeleeWeaponThirdPerson it returns early, leaving started false so Update keeps skipping.
        /// </summary>
        public void BeginGame()
        {
            begintime = Time.time;

            Debug.Log("recurvebow - bowhandlertp trying to start..");
            weapon = gameObject.GetComponent<MeleeWeaponThirdPerson>();
            if (weapon == null)
            {
                Debug.Log("recurvebow - tp weapon null");
                return;
            }
            plr = weapon.Owner;

            Debug.Log("RecurveBow - tp we are here..");
            // Looks for the owner's back slot for a melee weapon; the last match wins, and if none
            // matches, backpackalign stays unset and the quiver is parented to the scene root.
            foreach (var item in weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
            {
                if (item.name.Contains("MeleeWeaponSlot_bp"))
                {
                    backpackalign = item.transform;
                }

            }

            quiver = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            quiver.name = "RecurveBow_Quiver";
            // The collider that CreatePrimitive adds is removed so the quiver takes no part in
            // physics.
            Destroy(quiver.GetComponentInChildren<Collider>());
            quiver.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", camotexture);
            quiver.transform.SetParent(backpackalign);
            quiver.transform.localEulerAngles = Vector3.zero;
            quiver.transform.localPosition = new Vector3(0.1f, 0.1f, 0.1f);
            quiver.transform.localScale = new Vector3(0.1f, 0.3f, 0.1f);
            // Registering with the owner's cull bucket lets the quiver be shown and hidden
            // together with the player's own renderers.
            weapon.Owner.m_movingCuller.CullBucket.AddRenderer(quiver.GetComponentInChildren<MeshRenderer>());

            
            int backpackammoindex = 0;
            // Each loop visits -0.14, 0 and 0.14 (the next step, 0.28, fails the < 0.15 test), so
            // the grid makes 3 by 3 = 9 arrows at indices 0 to 8; slot 9 of backpackammo is never
            // filled.
            for (float iX = -0.14f; iX < 0.15f; iX += 0.14f)
            {
                for (float iZ = -0.14f; iZ < 0.15f; iZ += 0.14f)
                {
                    GameObject arrowNew = Instantiate(ArrowHandler.Build(true));
                    arrowNew.GetComponentInChildren<Collider>().enabled = false;
                    // Setting the texture on sharedMaterial changes the material itself, so every
                    // renderer using that same material gets the grey texture too.
                    arrowNew.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
                    arrowNew.name = "BackPackArrow";
                    arrowNew.transform.SetParent(quiver.transform);
                    arrowNew.transform.localScale = new Vector3(0.05f, 1.2f, 0.05f);
                    arrowNew.transform.localPosition = new Vector3(iX, 0.5f, iZ);
                    arrowNew.transform.localEulerAngles = new Vector3(0, 0, 180);
                    backpackammo[backpackammoindex] = arrowNew;
                    backpackammoindex++;
                }
            }

            // The child named Bow_GripAlign becomes meleealign; with several matches the last one
            // wins.
            foreach (var t in GetComponentsInChildren<Transform>())
            {
                if (t.name == "Bow_GripAlign")
                {
                    meleealign = t;
                }
            }

            Debug.Log("recurvebow - bowhandlertp trying to find head to attach to..");
            foreach (var item in weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
            {
                if (item.name == "Head")
                {
                    head = item;
                }
            }
            foreach (var item in weapon.GetComponentsInChildren<Transform>())
            {
                if (item.name == "RightHand")
                {
                    righthand = item;
                }
            }
            foreach (var item in weapon.GetComponentsInChildren<Transform>())
            {
                if (item.name == "LeftHand")
                {
                    lefthand = item;
                }
            }
            // The hand targets are placed only when found; these are the same rest values that
            // OnWield and AnimIdle restore for the right hand.
            if (righthand != null) {
                righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
                righthand.localEulerAngles = new Vector3(281, 11, 97);}
            if (lefthand != null) {lefthand.localPosition = new Vector3(0, -0.08f, -0.1f);
                lefthand.localEulerAngles = new Vector3(285, 264, 176);}
            // Parenting the bow to the head makes it follow where the player looks; the local
            // position and angles below are then relative to the head, or to the earlier parent if
            // no Head bone was found.
            if (head != null) {weapon.transform.SetParent(head);}
            weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
            weapon.transform.localEulerAngles = new Vector3(13, 347, 300);
            weapon.GearPartHolder.SightPart.transform.localScale = new Vector3(1, 1, 1);
            weapon.GearPartHolder.SightPart.transform.localPosition = new Vector3(0, 0.1f, 0);
            weapon.GearPartHolder.SightPart.transform.localEulerAngles = new Vector3(0, 0, 90);
            // Turning off the weapon's Animator and its animation sequence keeps the game's melee
            // animations from overwriting the poses set by this class.
            weapon.GetComponentInChildren<Animator>().enabled = false;
            weapon.StopAnimationSequenceCoroutine();
            // The handle gets the texture that Awake loaded when the image is in the Assets folder.
            string bowTexturePath = Path.Combine(BepInEx.Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
            if (File.Exists(bowTexturePath))
            {
                weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", camotexture);
            }
            if (!File.Exists(bowTexturePath))
            {
                Debug.Log("RecurveBow - cant find bow texture");
            }

            // Borrows a knife head from the game's loaded assets and attaches it, rescaled, to the
            // bow handle as a blade.
            var knifePrefab = AssetAPI.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/Items/Gear/Parts/Melee/Heads/Head_Knife_1.prefab");
            knife = Instantiate(knifePrefab);

            knife.name = "Bow_Knife_Attachment";
            knife.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
            knife.transform.localPosition = new Vector3(0, 0, 0);
            knife.transform.localEulerAngles = new Vector3(0, 0, 0);
            knife.transform.localScale = new Vector3(1, 1.5f, 1.5f);
            var mesh = knife.GetComponentInChildren<MeshRenderer>().gameObject;
            mesh.transform.localScale = new Vector3(0.5f, 0.2f, 1.2f);
            mesh.transform.localPosition = new Vector3(0, 0.035f, 0);
            mesh.transform.localEulerAngles = new Vector3(0, 0, 180);
            // Puts the blade mesh on the layer the game uses for third-person items.
            mesh.layer = LayerManager.LAYER_THIRD_PERSON_ITEM;
            // Nocked arrow on the handle; it starts hidden, and Update shows it once clipabs is 1.
            arrow = Instantiate(ArrowHandler.Build(true));
            arrow.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
            arrow.transform.localScale = new Vector3(0.008f, 1.2f, 0.005f);
            arrow.transform.localEulerAngles = new Vector3(90, 0, 0);
            arrow.transform.localPosition = new Vector3(-0.03f, 0.01f, 0.81f);
            arrow.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
            arrow.gameObject.SetActive(false);
            var handtrans = new Transform();

            // The last bone named RightIndex1 in the owner's body holds the in-hand arrow shown
            // during reload.
            foreach (var t in weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
            {
                if (t.name == "RightIndex1")
                {
                    handtrans = t;
                }
            }
            handarrow = Instantiate(ArrowHandler.Build(true));
            handarrow.transform.parent = handtrans;
            handarrow.transform.localEulerAngles = new Vector3(64, 31, 70);
            handarrow.transform.localPosition = new Vector3(0, 0, 0);
            handarrow.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
            handarrow.gameObject.SetActive(false);
            //fixing player ik to hands

            weapon.Owner.SyncIK.SetRightArmTarget(righthand);
            // Full weight makes the arms follow the hand targets completely instead of blending
            // with the body animation.
            weapon.Owner.SyncIK.SetRightArmWeight(1f);
            weapon.Owner.SyncIK.SetLeftArmTarget(lefthand);
            weapon.Owner.SyncIK.SetLeftArmWeight(1f);


            // Fill ratio of the quiver, for example 10 / 10 = 1.0; the float cast keeps this from
            // being integer division, which would give 0 for 9 / 10.
            inbackrel = (float)inbackabs / inbackmax;
            // The bow starts with one arrow nocked; setting started last means Update only runs on
            // a fully built object.
            clipabs = 1;
            started = true;
        }
        /// <summary>
        /// Reapplies the rest pose and IK each time the bow is wielded, since Update hid the knife
        /// and arrow while another item was held. It assumes BeginGame has run; the left hand sits
        /// at y -0.01 here against -0.08 in BeginGame.
        /// </summary>
        public void OnWield()
        {
            {
                knife.SetActive(true);
                if (arrowloaded) { arrow.SetActive(true); }
                if (righthand != null) {
                    righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
                    righthand.localEulerAngles = new Vector3(281, 11, 97);
                }
                if (lefthand != null) {
                    lefthand.localPosition = new Vector3(0, -0.01f, -0.1f);
                    lefthand.localEulerAngles = new Vector3(285, 264, 176);
                }
                if (head != null) {weapon.transform.SetParent(head);}
                weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
                weapon.transform.localEulerAngles = new Vector3(13, 347, 300);
                weapon.GetComponentInChildren<Animator>().enabled = false;
                weapon.StopAnimationSequenceCoroutine();
                weapon.Owner.SyncIK.SetRightArmTarget(righthand);
                weapon.Owner.SyncIK.SetRightArmWeight(1f);
                weapon.Owner.SyncIK.SetLeftArmTarget(lefthand);
                weapon.Owner.SyncIK.SetLeftArmWeight(1f);
                // Enables the right arm IK component directly as well as giving it full weight.
                weapon.Owner.SyncIK.m_rightArmIK.enabled = true;
            }
        }
        /// <summary>
        /// Runs every frame and rebuilds visibility from the counters alone, so other code only
        /// needs to change clipabs and inbackabs.
        /// </summary>
        private void Update()
        {
            // Wait until the any wield/unwield animation has finished before activating the fireing coroutine
            if (Time.time - begintime < 2) { return; }
            
            if (!started) { return; }

            // This check comes before the wield check, so clipabs sets arrowloaded and
            // arrowshouldfire even while the bow is holstered.
            if (clipabs == 0)
            {
               arrowloaded = false;
                arrowshouldfire = false;
                arrow.SetActive(false);
            }
            if (clipabs == 1)
            {
                arrowloaded = true;
                arrowshouldfire = true;
                arrow.SetActive(true);
            }

            //////////////////
            ///This code is just for debug, using the debugdraw to show firing ray
            var left = weapon.GearPartHolder.MeleeHandlePart.transform.position + weapon.GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
            // left and right sit 0.7 along the handle's up axis on either side, both shifted 0.11
            // back along its forward axis like the two string ends; forward is the handle's centre
            // shifted back the same way.
            left += -(weapon.GearPartHolder.MeleeHandlePart.transform.forward* 0.11f);
            var forward = weapon.GearPartHolder.MeleeHandlePart.transform.position - weapon.GearPartHolder.MeleeHandlePart.transform.forward * 0.11f;
            var right = weapon.GearPartHolder.MeleeHandlePart.transform.position - weapon.GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
            right += -(weapon.GearPartHolder.MeleeHandlePart.transform.forward * 0.11f);

            // With no spare arrows, every filled quiver slot is hidden.
            if (inbackabs == 0)
            {
                for (int i = 0; i < 9; i++)
                {
                        backpackammo[i].SetActive(false);
                }
            }
            if (inbackabs > 0)
            {
                // i runs 1 to 9 and maps to slot i - 1, so with inbackabs = 4 slots 0 to 3 show
                // and 4 to 8 hide; any count of 9 or more shows all nine.
                for (int i = 1; i < 10; i++)
                {
                    if (inbackabs >= i)
                    {
                        backpackammo[i - 1].SetActive(true);
                    }
                    if (inbackabs < i)
                    {
                        backpackammo[i-1].SetActive(false);
                    }
                }
            }
            // When another item is wielded, the knife and nocked arrow are hidden, the string is
            // drawn at rest, and the load handling below is skipped.
            if (weapon.Owner.Inventory.WieldedItem != weapon)
            {
                knife.SetActive(false);
                arrow.SetActive(false);
                DebugDraw3D.DrawCone(left, forward, 0.005f, Color.blue, 0, "");
                DebugDraw3D.DrawCone(right, forward, 0.005f, Color.blue, 0, "");
                return;                
            }
            // Second pass over clipabs after the wield check; a negative count is treated like
            // zero here.
            if (clipabs <= 0)
            {
                arrowshouldfire = false;
                arrow.gameObject.SetActive(false);
            }
            if (clipabs > 0)
            {
                arrow.gameObject.SetActive(true);
            }


            // While drawing, both string ends meet at a point 0.5 behind the bow and 0.03 up, like
            // a pulled string; otherwise they meet at the rest point.
            if (chargearrowrunning)
            {
                DebugDraw3D.DrawCone(left, weapon.transform.position - weapon.transform.forward * 0.5f + weapon.transform.up * 0.03f, 0.005f, Color.blue, 0, "");
                DebugDraw3D.DrawCone(right, weapon.transform.position - weapon.transform.forward * 0.5f + weapon.transform.up * 0.03f, 0.005f, Color.blue, 0, "");
            }
            if (!chargearrowrunning)
            {
                DebugDraw3D.DrawCone(left, forward, 0.005f, Color.blue, 0, "");
                DebugDraw3D.DrawCone(right, forward, 0.005f, Color.blue, 0, "");
            }
            ////////////////////////////

        }
        /// <summary>
        /// These are the starting functions for the coroutines, you can call this from anywhere without calling others
        /// </summary>
        public void StartReload()
        {
            // Each call starts a new coroutine on the game's CoroutineManager, with WrapToIl2Cpp
            // turning the managed iterator into one the Il2Cpp runtime can run; nothing here stops
            // a coroutine that is already running.
            CoroutineManager.StartCoroutine(AnimReload().WrapToIl2Cpp());
        }
        public void StartAim()
        {
            CoroutineManager.StartCoroutine(AnimAim().WrapToIl2Cpp());
        }
        public void StartChargeArrow()
        {
            CoroutineManager.StartCoroutine(AnimChargeArrow().WrapToIl2Cpp());
        }
        public void StartIdle()
        {
            CoroutineManager.StartCoroutine(AnimIdle().WrapToIl2Cpp());
        }


        /// <summary>
        /// anim idle coroutine
        /// </summary>
        /// <returns></returns>
        public IEnumerator AnimIdle()
        {
            // Clearing aimrunning ends a running AnimAim loop on its next frame, and clearing
            // reloadrunning lets a new reload start.
            aimrunning = false;
            reloadrunning = false;
            chargearrowrunning = false;
            
            Debug.Log("RecurveBow - tpidle coroutine");

            // Move the bow back to its original position
            weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
            weapon.transform.localEulerAngles = new Vector3(13, 347, 300);
            // Returns the nocked arrow to its rest spot after AnimChargeArrow pulled it back; the
            // right hand IK target is reset too, but the weapon's hand grips are not.
            arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
            righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
            
            yield return null;
        }
        /// <summary>
        /// Swings the bow toward the aim pose over 0.25 s, since progress = elapsed × 4 reaches 1
        /// after a quarter second, then keeps yielding each frame until aimrunning is cleared.
        /// </summary>
        public IEnumerator AnimAim()
        {
            Debug.Log("RecurveBow - tpaim coroutine");
            aimrunning = true;
            arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
            animname = "Aim";
            nextanim = "";
            animneedsbreak = false;
            float progress = 0f;



            var origpos = weapon.transform.localPosition;
            var origeul = weapon.transform.localEulerAngles;

            var timerun = Time.time;
            var animcomplete = false;
            prevstate = eMeleeWeaponState.Position1;

            // On the frame progress reaches 1, animcomplete is set and progress is held just under
            // 1 for one last move, so the bow ends on the aim pose.
            while (aimrunning)
            {
                // Process animation progress
                if (progress < 1.0f) { progress = (Time.time - timerun) * 4f; }
                // Check for early break
                if (animcomplete == false && progress >= 1.0f) { animcomplete = true; progress = 0.99999f; }
                // Animate this step, interpolating all transforms between their extents
                if (progress < 1.0f)
                {
                    // Animate the bow back towards the aiming reticle
                    weapon.transform.localPosition = Vector3.Lerp(origpos, new Vector3(0.06f, 0f, 0.63f), progress);
                    weapon.transform.localEulerAngles = Vector3.Lerp(origeul, new Vector3(-7, 355, 335), progress);


                }
                yield return null;

            }
            yield return null;
        }
        /// <summary>
        /// Snaps the grip align and both hand grips into a push pose at once, holds it for 0.25 s,
        /// then starts AnimIdle; it does not restore the grips itself.
        /// </summary>
        public IEnumerator AnimShove()
        {
            animrunning = true;
            animname = "Shove";
            prevstate = eMeleeWeaponState.Push;
            Debug.Log("RecurveBow - tp shove coroutine");
            shoveTime = Time.time;
            meleealign.transform.localPosition = new Vector3(0.14f, 0.3f, -0.1f);
            meleealign.transform.localEulerAngles = new Vector3(335, 340, 216); weapon.LeftHandGripTrans.localPosition = new Vector3(0.11f, 0.3f, -0.19f);
            weapon.LeftHandGripTrans.localEulerAngles = new Vector3(42, 92, 333); weapon.RightHandGripTrans.localPosition = new Vector3(0.17f, 0.13f, -0.15f);
            weapon.RightHandGripTrans.localEulerAngles = new Vector3(36, 64, 327);

            yield return new WaitForSeconds(0.25f);
            StartIdle();
            nextanim = "Idle";
            animneedsbreak = false;
            animrunning = false;
            yield return null;
        }
        
        /// <summary>
        /// Only records the state fields; it moves nothing.
        /// </summary>
        private IEnumerator AnimChargeMelee()
        {
            Debug.Log("RecurveBow - tp chargemelee coroutine");
            animname = "ChargeMelee";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;


            yield return null;
        }


        /// <summary>
        /// Pulls the right hand grip back to z -0.63 and slides the nocked arrow to z -0.39 over
        /// 0.25 s, then ends, leaving chargearrowrunning true so Update keeps drawing the pulled
        /// string until reload or idle clears it.
        /// </summary>
        public IEnumerator AnimChargeArrow()
        {

            Debug.Log("RecurveBow - tpchargearrow coroutine");
            chargearrowrunning = true;
            animname = "ChargeArrow";
            nextanim = "";
            animrunning = true;
            animneedsbreak = false;

            float progress = 0;
            var origpos = weapon.RightHandGripTrans.localPosition;
            var arroworigpos = arrow.transform.localPosition;
            float timerun = UnityEngine.Time.time;
            var animcomplete = false;
            while (animcomplete == false)
            {
                prevstate = eMeleeWeaponState.Position1;
                // Process animation progress towards target positions
                if (progress < 1.0f) { progress = (UnityEngine.Time.time - timerun) * 4f; }
                // Check for early break
                if (animcomplete == false && progress >= 1.0f) { animcomplete = true; progress = 0.99999f; }
                // Animate this step, interpolating all transforms between their extents
                if (progress < 1.0f)
                {
                    // After animcomplete sets progress to 0.99999, this branch still runs once
                    // more, so the final frame places the grip and arrow almost exactly on their
                    // targets.
                    weapon.RightHandGripTrans.localPosition = Vector3.Lerp(origpos, new Vector3(0.04f, 0.1f, -0.63f), progress);
                    arrow.transform.localPosition = Vector3.Lerp(arroworigpos, new Vector3(-0.03f, 0.03f, -0.39f), progress);

                }
                yield return null;

            }
            yield return null;
        }
        /// <summary>
        /// Takes a spare arrow from the quiver in two half-second moves: the hand reaches back to
        /// the quiver, then returns holding handarrow, after which the arrow is nocked and the
        /// counters are updated.
        /// </summary>
        public IEnumerator AnimReload()
        {
            // Returning while reloadrunning is set keeps overlapping calls from each taking an
            // arrow.
            if (reloadrunning)
            {
                yield break;
            }
            // Ends any drawn state so Update goes back to the rest string; with an empty quiver
            // the bow just returns to idle without nocking.
            chargearrowrunning = false;
            if (inbackabs < 1)
            {
                arrowshouldfire = false;
                StartIdle();
                yield break;
            }
            reloadrunning = true;
            Debug.Log("RecurveBow - tp reload coroutine");

            float progress = 0;
            var origpos = weapon.RightHandGripTrans.localPosition;
            var origeul = weapon.RightHandGripTrans.localEulerAngles;
            float timerun = UnityEngine.Time.time;
            var animcomplete = false;
        
            // The grip is flipped at once for the reach; origeul keeps the old angles so they can
            // be restored before the return move.
            weapon.RightHandGripTrans.transform.localEulerAngles = new Vector3(180, 0, 0);
            
            while (animcomplete == false)
            {
                // Process animation progress towards target positions
                if (progress < 1.0f) { progress = (UnityEngine.Time.time - timerun) * 2f; }
                // Check for early break
                if (animcomplete == false && progress >= 1.0f) { animcomplete = true; progress = 0.99999f; }
                // Animate this step, interpolating all transforms between their extents
                if (progress < 1.0f)
                {
                    // progress = elapsed × 2, so each move takes 0.5 s and the whole reload about
                    // 1 s.
                    weapon.RightHandGripTrans.transform.localPosition = Vector3.Lerp(origpos, new Vector3(-0.16f, 0.2f, -0.73f), progress);

                }
                yield return null;

            }
            // handarrow shows the arrow being carried from the quiver to the string during the
            // return move.
            handarrow.SetActive(true);
            animcomplete = false;
            progress = 0;
            timerun = UnityEngine.Time.time;
            // The return move starts from wherever the reach ended.
            var newpos = weapon.RightHandGripTrans.localPosition;
            weapon.RightHandGripTrans.localEulerAngles = origeul;
            while (animcomplete == false)
            {
                // Process animation progress towards target positions
                if (progress < 1.0f) { progress = (UnityEngine.Time.time - timerun) * 2f; }
                // Check for early break
                if (animcomplete == false && progress >= 1.0f) { animcomplete = true; progress = 0.99999f; }
                // Animate this step, interpolating all transforms between their extents
                if (progress < 1.0f)
                {
                    // Move the hand back to its original position
                    weapon.RightHandGripTrans.localPosition = Vector3.Lerp(newpos, origpos, progress);

                }
                yield return null;

            }
            // Counters change only at the end: with inbackabs = 4 it becomes 3, clipabs becomes 1
            // and inbackrel 3 / 10 = 0.3, and on the next frame Update shows quiver slots 0 to 2.
            handarrow.SetActive(false); arrow.SetActive(true); arrowloaded = true;
            if (inbackabs > 0)
            {
                inbackabs -= 1;
            }
            clipabs = 1; inbackrel = (float)inbackabs / inbackmax;
            // Cleared last, so a new reload can begin only once the counters are updated.
            reloadrunning = false;
            yield return null;
        }
    }
}
