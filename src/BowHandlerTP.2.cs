/*
 * Drives the third-person look of a bow built on a melee weapon. BeginGame poses the model and
 * builds a back quiver of arrows, a knife head, a nocked arrow and a hand-held arrow, then hands
 * both arms to IK targets. Update draws two thin cones from the bow tips each frame. FixedUpdate
 * shows as many quiver arrows as remain and starts a reload whenever the bow is wielded with an
 * empty clip. The Anim* coroutines pose the weapon and hands by lerping local transforms over
 * fixed times, sharing public flags such as animrunning, nextanim and reloadrunning with callers,
 * and nothing per-frame runs until BeginGame sets started.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Gear;
using UnityEngine;
using GameData;
using Enemies;
using SNetwork;
using Player;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using BepInEx;

namespace RecurveBow;
/// <summary>
/// Must sit on the same GameObject as the MeleeWeaponThirdPerson component, because BeginGame finds
/// the weapon with GetComponent on this object.
/// </summary>
internal class BowHandlerTP : MonoBehaviour
{
    /// <summary>
    /// Read only in OnWield, where it decides whether the nocked arrow is shown again when the bow
    /// is drawn.
    /// </summary>
    public bool arrowloaded = false;
    public bool arrowshouldfire = false;
    private string animname = "Idle";
    public string nextanim = "";
    private eMeleeWeaponState prevstate;
    public bool animneedsbreak;
    public bool animrunning = false;
    private MeleeWeaponThirdPerson weapon;
    private MWS_Base mystate = new MWS_Base();
    private PlayerAgent plr;
    /// <summary>
    /// Set only as the last step of BeginGame. If BeginGame returns early because no weapon
    /// component exists, Update and FixedUpdate stay inert.
    /// </summary>
    public bool started = false;
    private GameObject sight;
    private float origfov = 0f;
    private float shoveTime = 0f;
    private Transform meleealign = new Transform();
    /// <summary>
    /// Arrows on the string. AnimReload sets it to 1, and FixedUpdate keeps asking for a reload
    /// while it is zero or less.
    /// </summary>
    public int clipabs;
    private Texture2D camotexture = new Texture2D(512, 512);
    /// <summary>
    /// Quiver fill ratio inbackabs / inbackmax, recomputed in BeginGame and after each reload.
    /// </summary>
    public float inbackrel = 0f;
    public bool aimrunning = false;
    /// <summary>
    /// Keeps AnimReload from running twice at once, and makes Update end the cones at the right
    /// hand while true.
    /// </summary>
    public bool reloadrunning = false;
    public bool chargearrowrunning;
    public bool shoverunning = false;

    public GameObject arrow;

    public GameObject knife;

    public GameObject handarrow;

    public Transform lefthand;

    public Transform righthand;

    public Transform head;

    /// <summary>
    /// Arrows left in the quiver. FixedUpdate shows exactly this many backpack arrows, counted from
    /// slot 0.
    /// </summary>
    public int inbackabs = 10;

    public int inbackmax = 10;

    public GameObject quiver;

    /// <summary>
    /// FixedUpdate walks indices 0 to 9 and skips null entries.
    /// </summary>
    public GameObject[] backpackammo = new GameObject[10];

    public Transform backpackalign;

    private void Awake()
    {
        // Paths.ConfigPath is BepInEx's config folder, so the PNG is looked up in an Assets folder
        // beside it.
        string bowTexturePath = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
        if (File.Exists(bowTexturePath))
        {
            Debug.Log("RecurveBow - loading bow texture from file recurvebowcamo.png");
            byte[] buffer = File.ReadAllBytes(bowTexturePath);
            // LoadImage replaces the placeholder 512x512 contents, and its size, with the decoded
            // PNG. Apply then uploads the result to the GPU.
            ImageConversion.LoadImage(camotexture, buffer);
            camotexture.Apply();
            DontDestroyOnLoad(camotexture);
        }
        // Set whether or not the file was found, so the texture is neither saved nor listed in the
        // hierarchy.
        camotexture.hideFlags = HideFlags.HideAndDontSave;
    }
    public void BeginGame()
    {
        Debug.Log("recurvebow - bowhandlertp trying to start..");
        this.weapon = this.gameObject.GetComponent<MeleeWeaponThirdPerson>();
        if (this.weapon == null)
        {
            Debug.Log("recurvebow - tp weapon null");
            return;
        }
        this.plr = this.weapon.Owner;
        Debug.Log("RecurveBow - tp we are here..");
        // Every transform under the owner's body is checked. If several names contain the text,
        // the last match wins.
        foreach (Transform item in this.weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
        {
            if (item.name.Contains("MeleeWeaponSlot_bp"))
            {
                this.backpackalign = item.transform;
            }
        }
        this.quiver = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        this.quiver.name = "RecurveBow_Quiver";
        // Removing the collider leaves the quiver as a purely visual cylinder.
        Object.Destroy(this.quiver.GetComponentInChildren<Collider>());
        this.quiver.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", camotexture);
        this.quiver.transform.SetParent(this.backpackalign);
        this.quiver.transform.localEulerAngles = Vector3.zero;
        this.quiver.transform.localPosition = new Vector3(0.1f, 0.1f, 0.1f);
        this.quiver.transform.localScale = new Vector3(0.1f, 0.3f, 0.1f);
        // Adds the quiver's renderer to the owner's culling bucket, so it is culled together with
        // the player model.
        this.weapon.Owner.m_movingCuller.CullBucket.AddRenderer(this.quiver.GetComponentInChildren<MeshRenderer>());
        int backpackammoindex = 0;
        // Each axis takes -0.14, 0 and 0.14 before stepping to 0.28, which fails the test. The
        // grid therefore builds nine arrows in a 3x3 layout, and backpackammo slot 9 stays null.
        for (float iX = -0.14f; iX < 0.15f; iX += 0.14f)
        {
            for (float iZ = -0.14f; iZ < 0.15f; iZ += 0.14f)
            {
                GameObject arrowNew = Object.Instantiate<GameObject>(ArrowHandler.Build(true));
                // Colliders are disabled so these decorative arrows take no part in physics.
                arrowNew.GetComponentInChildren<Collider>().enabled = false;
                arrowNew.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
                arrowNew.transform.name = "BackPackArrow";
                arrowNew.transform.SetParent(this.quiver.transform);
                arrowNew.transform.localScale = new Vector3(0.05f, 1.2f, 0.05f);
                arrowNew.transform.localPosition = new Vector3(iX, 0.5f, iZ);
                arrowNew.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                this.backpackammo[backpackammoindex] = arrowNew;
                backpackammoindex++;
            }
        }
        // Finds the grip align transform that AnimShove later repositions.
        foreach (Transform t in this.GetComponentsInChildren<Transform>())
        {
            if (t.name == "Bow_GripAlign")
            {
                this.meleealign = t;
            }
        }
        Debug.Log("recurvebow - bowhandlertp trying to find head to attach to..");
        foreach (Transform item in this.weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
        {
            if (item.name == "Head")
            {
                this.head = item;
            }
        }
        foreach (Transform item in this.weapon.GetComponentsInChildren<Transform>())
        {
            if (item.name == "RightHand")
            {
                this.righthand = item;
            }
        }
        foreach (Transform item in this.weapon.GetComponentsInChildren<Transform>())
        {
            if (item.name == "LeftHand")
            {
                this.lefthand = item;
            }
        }
        // Each hand target is posed only if it was found. A missing one is just left out here.
        if (this.righthand != null)
        {
            this.righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
            this.righthand.localEulerAngles = new Vector3(281f, 11f, 97f);
        }
        if (this.lefthand != null)
        {
            this.lefthand.localPosition = new Vector3(0f, -0.08f, -0.1f);
            this.lefthand.localEulerAngles = new Vector3(285f, 264f, 176f);
        }
        if (this.head != null)
        {
            // Parents the bow to the head so it follows the head's rotation. The local pose set
            // next is relative to the head, or to the old parent if no head was found.
            this.weapon.transform.SetParent(this.head);
        }
        this.weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        this.weapon.transform.localEulerAngles = new Vector3(13f, 347f, 300f);
        this.weapon.GearPartHolder.SightPart.transform.localScale = new Vector3(1f, 1f, 1f);
        this.weapon.GearPartHolder.SightPart.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        this.weapon.GearPartHolder.SightPart.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        // The melee Animator is disabled and its sequence stopped, so they do not override the
        // hand-set poses below and in the Anim* coroutines.
        this.weapon.GetComponentInChildren<Animator>().enabled = false;
        this.weapon.StopAnimationSequenceCoroutine();
        // Same path as in Awake. camotexture holds the image only if Awake found this file.
        string bowTexturePath = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
        if (File.Exists(bowTexturePath))
        {
            this.weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", camotexture);
        }
        if (!File.Exists(bowTexturePath))
        {
            Debug.Log("RecurveBow - cant find bow texture");
        }
        // Instantiates a copy of the already loaded knife-head prefab and parents it under the
        // handle's mesh object.
        GameObject knifePrefab = GTFO.API.AssetAPI.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/Items/Gear/Parts/Melee/Heads/Head_Knife_1.prefab");
        this.knife = Object.Instantiate<GameObject>(knifePrefab);
        this.knife.name = "Bow_Knife_Attachment";
        this.knife.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
        this.knife.transform.localPosition = new Vector3(0f, 0f, 0f);
        this.knife.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        this.knife.transform.localScale = new Vector3(1f, 1.5f, 1.5f);
        GameObject mesh = this.knife.GetComponentInChildren<MeshRenderer>().gameObject;
        mesh.transform.localScale = new Vector3(0.5f, 0.2f, 1.2f);
        mesh.transform.localPosition = new Vector3(0f, 0.035f, 0f);
        mesh.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
        mesh.layer = LayerManager.LAYER_THIRD_PERSON_ITEM;
        // The nocked arrow rests along the handle at local z 0.81. AnimChargeArrow pulls it back
        // from that spot.
        this.arrow = Object.Instantiate(ArrowHandler.Build(true));
        this.arrow.transform.parent = weapon.GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>().gameObject.transform;
        this.arrow.transform.localScale = new Vector3(0.008f, 1.2f, 0.005f);
        this.arrow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        this.arrow.GetComponentInChildren<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
        // Hidden until FixedUpdate sees clipabs above zero or a reload finishes.
        this.arrow.gameObject.SetActive(false);
        Transform handtrans = new Transform();
        // RightIndex1 on the owner's body becomes the parent of the hand-held arrow used during
        // reloads.
        foreach (Transform t in this.weapon.Owner.AnimatorBody.GetComponentsInChildren<Transform>())
        {
            if (t.name == "RightIndex1")
            {
                handtrans = t;
            }
        }
        this.handarrow = Object.Instantiate<GameObject>(ArrowHandler.Build(true));
        this.handarrow.transform.parent = handtrans;
        this.handarrow.transform.localEulerAngles = new Vector3(325f, 62f, 130f);
        this.handarrow.transform.localPosition = new Vector3(0f, 0f, 0f);
        this.handarrow.gameObject.SetActive(false);
        // Both arms follow the hand transforms at full IK weight, so moving those transforms moves
        // the arms.
        this.weapon.Owner.SyncIK.SetRightArmTarget(this.righthand);
        this.weapon.Owner.SyncIK.SetRightArmWeight(1f);
        this.weapon.Owner.SyncIK.SetLeftArmTarget(this.lefthand);
        this.weapon.Owner.SyncIK.SetLeftArmWeight(1f);
        // With the defaults of 10 and 10 this starts at 1.
        this.inbackrel = (float)this.inbackabs / this.inbackmax;
        this.started = true;
    }

    public void OnWield()
    {
        // Re-applies the pose, animator shutdown and IK targets set in BeginGame, restoring the
        // bow's pose when it is wielded again.
        this.knife.SetActive(true);
        if (this.arrowloaded)
        {
            this.arrow.SetActive(true);
        }
        if (this.righthand != null)
        {
            this.righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
            this.righthand.localEulerAngles = new Vector3(281f, 11f, 97f);
        }
        if (this.lefthand != null)
        {
            this.lefthand.localPosition = new Vector3(0f, -0.03f, -0.1f);
            // The left hand's y here is -0.03, while BeginGame uses -0.08.
            this.lefthand.localEulerAngles = new Vector3(285f, 264f, 176f);
        }
        if (this.head != null)
        {
            this.weapon.transform.SetParent(this.head);
        }
        this.weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        this.weapon.transform.localEulerAngles = new Vector3(13f, 347f, 300f);
        this.weapon.GetComponentInChildren<Animator>().enabled = false;
        this.weapon.StopAnimationSequenceCoroutine();
        this.weapon.Owner.SyncIK.SetRightArmTarget(this.righthand);
        this.weapon.Owner.SyncIK.SetRightArmWeight(1f);
        this.weapon.Owner.SyncIK.SetLeftArmTarget(this.lefthand);
        this.weapon.Owner.SyncIK.SetLeftArmWeight(1f);
        // Also enables the right-arm IK component directly, which BeginGame does not do.
        this.weapon.Owner.SyncIK.m_rightArmIK.enabled = true;
    }

    private void Update()
    {
        if (!this.started)
        {
            return;
        }
        // Both tip points sit 0.7 along the handle's up axis, one above and one below, each
        // shifted 0.11 back along forward. The forward point lies 0.11 behind the handle centre,
        // where the two cones meet.
        Vector3 left = this.weapon.GearPartHolder.MeleeHandlePart.transform.position + this.weapon.GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
        left += -(this.weapon.GearPartHolder.MeleeHandlePart.transform.forward * 0.11f);
        Vector3 forward = this.weapon.GearPartHolder.MeleeHandlePart.transform.position - this.weapon.GearPartHolder.MeleeHandlePart.transform.forward * 0.11f;
        Vector3 right = this.weapon.GearPartHolder.MeleeHandlePart.transform.position - this.weapon.GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
        right += -(this.weapon.GearPartHolder.MeleeHandlePart.transform.forward * 0.11f);
        // When another item is held, the knife and nocked arrow are hidden, but the cones are
        // still drawn before returning.
        if (this.weapon.Owner.Inventory.WieldedItem != this.weapon)
        {
            this.knife.SetActive(false);
            this.arrow.SetActive(false);
            DebugDraw3D.DrawCone(left, forward, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(right, forward, 0.005f, Color.blue, 0f, "");
            return;
        }
        // During a reload the cones converge on the right hand instead of the rest point.
        if (this.reloadrunning)
        {
            DebugDraw3D.DrawCone(left, this.righthand.transform.position, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(right, this.righthand.transform.position, 0.005f, Color.blue, 0f, "");
        }
        if (!this.reloadrunning)
        {
            DebugDraw3D.DrawCone(left, forward, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(right, forward, 0.005f, Color.blue, 0f, "");
        }
    }

    private void FixedUpdate()
    {
        if (!this.started)
        {
            return;
        }
        // An empty quiver hides every backpack arrow.
        if (this.inbackabs == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                if (this.backpackammo[i] != null)
                {
                    this.backpackammo[i].SetActive(false);
                }
            }
        }
        if (this.inbackabs > 0)
        {
            // j counts from 1, so slot j-1 is shown while inbackabs >= j. For example, inbackabs 4
            // shows slots 0 to 3 and hides slots 4 to 9.
            for (int j = 1; j <= 10; j++)
            {
                if (this.backpackammo[j - 1] == null)
                {
                    continue;
                }
                if (this.inbackabs >= j)
                {
                    this.backpackammo[j - 1].SetActive(true);
                }
                if (this.inbackabs < j)
                {
                    this.backpackammo[j - 1].SetActive(false);
                }
            }
        }
        if (!(this.weapon.Owner.Inventory.WieldedItem != this.weapon))
        {
            // An empty clip hides the nocked arrow and clears arrowshouldfire before any reload is
            // tried.
            if (this.clipabs <= 0)
            {
                this.arrowshouldfire = false;
                this.arrow.gameObject.SetActive(false);
                if (this.inbackabs > 0)
                {
                    // This runs on every fixed step while the clip is empty. Repeat starts exit at
                    // once through AnimReload's reloadrunning guard, until the reload sets clipabs
                    // to 1. WrapToIl2Cpp converts the managed enumerator so the Il2Cpp
                    // CoroutineManager can run it.
                    CoroutineManager.StartCoroutine(this.AnimReload().WrapToIl2Cpp(), null);
                }
            }
            if (this.clipabs > 0)
            {
                this.arrow.gameObject.SetActive(true);
            }
        }
    }
    public IEnumerator AnimIdle()
    {
        Debug.Log("RecurveBow - tpidle coroutine");
        // Snaps back to the rest pose used in BeginGame in a single frame, with no lerp.
        this.weapon.transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        this.weapon.transform.localEulerAngles = new Vector3(13f, 347f, 300f);
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        this.righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
        yield return null;
    }
    public IEnumerator AnimAim()
    {
        Debug.Log("RecurveBow - tpaim coroutine");
        aimrunning = true;
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        this.animname = "Aim";
        this.nextanim = "";
        this.animrunning = true;
        this.animneedsbreak = false;
        float progress = 0f;
        // The start values are captured so the blend begins from whatever pose is current.
        Vector3 origposlh = weapon.LeftHandGripTrans.localPosition;
        Vector3 origrotlh = weapon.LeftHandGripTrans.localEulerAngles;
        Vector3 origpos = weapon.transform.localPosition;
        Vector3 origrot = weapon.transform.localEulerAngles;
        float starttime = Time.time;
        bool animdone = false;
        this.prevstate = eMeleeWeaponState.Idle;
        // progress is elapsed time times 4, so the move takes 0.25 s; 0.1 s in gives 0.4. On the
        // first frame at or past 1, progress is clamped to 0.99999 and one last lerp runs. The
        // pose ends just short of the target, and the loop exits after that frame's yield.
        while (!animdone)
        {
            if (progress < 1f)
            {
                progress = (Time.time - starttime) * 4f;
            }
            if (!animdone && progress >= 1f)
            {
                animdone = true;
                progress = 0.99999f;
            }
            if (progress < 1f)
            {
                weapon.transform.localPosition = Vector3.Lerp(origpos, new Vector3(0.06f, 0.0f, 0.63f), progress);
                weapon.transform.localEulerAngles = Vector3.Lerp(origrot, new Vector3(353f, 355f, 335f), progress);
                weapon.LeftHandGripTrans.localPosition = Vector3.Lerp(origposlh, new Vector3(0.22f, 0.145f, -0.37f), progress);
                weapon.LeftHandGripTrans.localEulerAngles = Vector3.Lerp(origrotlh, new Vector3(24f, 92f, 333f), progress);
            }
            yield return null;
        }
    }
    public IEnumerator AnimShove()
    {

        animrunning = true;
        this.animname = "Shove";
        prevstate = eMeleeWeaponState.ShoveStart;
        Debug.Log("RecurveBow - tp shove coroutine");


        this.shoveTime = Time.time;
        // The shove pose is snapped at once rather than lerped.
        this.meleealign.transform.localPosition = new Vector3(0.14f, 0.3f, -0.1f);
        this.meleealign.transform.localEulerAngles = new Vector3(335f, 340f, 216f);
        weapon.LeftHandGripTrans.localPosition = new Vector3(0.11f, 0.3f, -0.19f);
        weapon.LeftHandGripTrans.localEulerAngles = new Vector3(42f, 92f, 333f);
        weapon.RightHandGripTrans.localPosition = new Vector3(0.17f, 0.13f, -0.15f);
        weapon.RightHandGripTrans.localEulerAngles = new Vector3(36f, 64f, 327f);

        // After 0.25 s the coroutine reports itself done by setting nextanim to Idle and clearing
        // animrunning, for callers watching those flags.
        yield return new WaitForSeconds(0.25f);
        this.nextanim = "Idle";
        this.animneedsbreak = false;
        this.animrunning = false;
        yield return null;
    }
    private IEnumerator AnimChargeMelee()
    {
        // Only updates the shared state fields and yields once; it moves no transforms.
        Debug.Log("RecurveBow - tp chargemelee coroutine");
        this.animname = "ChargeMelee";
        this.nextanim = "";
        this.animrunning = true;
        this.animneedsbreak = false;

        yield return null;
    }
    public IEnumerator AnimChargeArrow()
    {
        Debug.Log("RecurveBow - tpchargearrow coroutine");
        chargearrowrunning = true;
        // The arrow is reset to its nocked spot first, so arrowpos below always starts from z
        // 0.81.
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        this.animname = "Aim";
        this.nextanim = "";
        this.animrunning = true;
        this.animneedsbreak = false;
        float progress = 0f;
        Vector3 origposrh = weapon.RightHandGripTrans.localPosition;
        Vector3 arrowpos = this.arrow.transform.localPosition;
        float starttime = Time.time;
        bool animdone = false;
        this.prevstate = eMeleeWeaponState.Idle;
        while (!animdone)
        {
            if (progress < 1f)
            {
                progress = (Time.time - starttime) * 4f;
            }
            if (!animdone && progress >= 1f)
            {
                animdone = true;
                progress = 0.99999f;
            }
            if (progress < 1f)
            {
                // Over 0.25 s the right grip and the arrow both move back 1.2 along z. The arrow
                // goes from 0.81 to -0.39.
                weapon.RightHandGripTrans.localPosition = Vector3.Lerp(origposrh, new Vector3(0.04f, 0.1f, -0.63f), progress);
                arrow.transform.localPosition = Vector3.Lerp(arrowpos, new Vector3(-0.03f, 0.03f, -0.39f), progress);
            }
            yield return null;
        }
    }
    public IEnumerator AnimReload()
    {
        // Repeat starts from FixedUpdate end here while a reload is already in progress.
        if(reloadrunning)
        {
            yield break;
        }
        this.reloadrunning = true;
        Debug.Log("RecurveBow - tp reload coroutine");
        float progress = 0f;
        Vector3 origpos = weapon.RightHandGripTrans.localPosition;
        Vector3 origeul = weapon.RightHandGripTrans.localEulerAngles;
        float starttime = Time.time;
        bool animdone = false;
        while (!animdone)
        {
            if (progress < 1f)
            {
                // Twice elapsed time gives each of the two phases 0.5 s, so a full reload takes
                // about one second. It uses the same 0.99999 clamp as AnimAim.
                progress = (Time.time - starttime) * 2f;
            }
            if (!animdone && progress >= 1f)
            {
                animdone = true;
                progress = 0.99999f;
            }
            if (progress < 1f)
            {
                // Phase one moves the right grip out toward (1.04, -0.1, 1.47). Through IK, the
                // right arm follows it.
                weapon.RightHandGripTrans.transform.localPosition = Vector3.Lerp(origpos, new Vector3(1.04f, -0.1f, 1.47f), progress);
                weapon.RightHandGripTrans.transform.localEulerAngles = Vector3.Lerp(origeul, new Vector3(36f, 90f, 327f), progress);
            }
            yield return null;
        }
        // The hand-held arrow is visible only from the end of phase one to the end of phase two.
        this.handarrow.SetActive(true);

        animdone = false;
        progress = 0f;
        starttime = Time.time;
        // Phase two starts from where phase one actually stopped, just short of its target.
        Vector3 newpos = weapon.RightHandGripTrans.localPosition;
        Vector3 neweul = weapon.RightHandGripTrans.localEulerAngles;
        while (!animdone)
        {
            if (progress < 1f)
            {
                progress = (Time.time - starttime) * 2f;
            }
            if (!animdone && progress >= 1f)
            {
                animdone = true;
                progress = 0.99999f;
            }

            if (progress < 1f)
            {
                weapon.RightHandGripTrans.localPosition = Vector3.Lerp(newpos, new Vector3(-0.26f, 0f, -0.53f), progress);
                weapon.RightHandGripTrans.localEulerAngles = Vector3.Lerp(neweul, new Vector3(36f, 64f, 327f), progress);
            }
            yield return null;
        }
        this.handarrow.SetActive(false);

        // The hand arrow is swapped for the nocked arrow. The quiver count drops only while it is
        // positive, so it never goes below zero.
        this.arrow.SetActive(true);
        if(this.inbackabs >0)
        {
            this.inbackabs += -1;
        }
        // Setting clipabs to 1 stops FixedUpdate from asking for more reloads. Clearing
        // reloadrunning afterward lets the next one start.
        this.clipabs = 1;
        // For example, 9 arrows left of 10 gives 0.9.
        this.inbackrel = (float)inbackabs / inbackmax;
        this.reloadrunning = false;
        yield return null;
    }
}
