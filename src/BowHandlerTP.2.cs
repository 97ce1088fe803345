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
internal class BowHandlerTP : MonoBehaviour
{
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
    public bool started = false;
    private GameObject sight;
    private float origfov = 0f;
    private float shoveTime = 0f;
    private Transform meleealign = new Transform();
    public int clipabs;
    private Texture2D bowpic2 = new Texture2D(512, 512);
    public float inbackrel = 0f;
    public bool aimrunning = false;
    public bool reloadrunning = false;
    public bool chargearrowrunning;
    public bool shoverunning = false;

    public GameObject arrow;

    public GameObject knife;

    public GameObject handarrow;

    public Transform lefthand;

    public Transform righthand;

    public Transform head;

    public int inbackabs = 10;

    public int inbackmax = 10;

    public GameObject quiver;

    public GameObject[] backpackammo = new GameObject[10];

    public Transform backpackalign;

    private void Awake()
    {
        string text = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
        if (File.Exists(text))
        {
            Debug.Log("RecurveBow - loading bow texture from file recurvebowcamo.png");
            byte[] data = File.ReadAllBytes(text);
            ImageConversion.LoadImage(bowpic2, data);
            bowpic2.Apply();
            DontDestroyOnLoad(bowpic2);
        }
        bowpic2.hideFlags = HideFlags.HideAndDontSave;
    }
    public void BeginGame()
    {
        Debug.Log("recurvebow - bowhandlertp trying to start..");
        this.weapon = ((Component)this).gameObject.GetComponent<MeleeWeaponThirdPerson>();
        if ((Object)this.weapon == (Object)null)
        {
            Debug.Log("recurvebow - tp weapon null");
            return;
        }
        this.plr = ((Item)this.weapon).Owner;
        Debug.Log("RecurveBow - tp we are here..");
        Transform[] componentsInChildren = ((Component)((Item)this.weapon).Owner.AnimatorBody).GetComponentsInChildren<Transform>();
        foreach (Transform val in componentsInChildren)
        {
            if (((Object)val).name.Contains("MeleeWeaponSlot_bp"))
            {
                this.backpackalign = ((Component)val).transform;
            }
        }
        this.quiver = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        ((Object)this.quiver).name = "RecurveBow_Quiver";
        Object.Destroy((Object)(object)this.quiver.GetComponentInChildren<Collider>());
        ((Renderer)this.quiver.GetComponent<MeshRenderer>()).material.SetTexture("_MainTex", (Texture)(object)bowpic2);
        this.quiver.transform.SetParent(this.backpackalign);
        this.quiver.transform.localEulerAngles = Vector3.zero;
        this.quiver.transform.localPosition = new Vector3(0.1f, 0.1f, 0.1f);
        this.quiver.transform.localScale = new Vector3(0.1f, 0.3f, 0.1f);
        ((Item)this.weapon).Owner.m_movingCuller.CullBucket.AddRenderer((Renderer)this.quiver.GetComponentInChildren<MeshRenderer>());
        int num = 0;
        for (float num2 = -0.14f; num2 < 0.15f; num2 += 0.14f)
        {
            for (float num3 = -0.14f; num3 < 0.15f; num3 += 0.14f)
            {
                GameObject val2 = Object.Instantiate<GameObject>(ArrowHandler.Build(true));
                val2.GetComponentInChildren<Collider>().enabled = false;
                ((Renderer)val2.GetComponentInChildren<MeshRenderer>()).sharedMaterial.SetTexture("_MainTex", (Texture)(object)Texture2D.grayTexture);
                ((Object)val2.transform).name = "BackPackArrow";
                val2.transform.SetParent(this.quiver.transform);
                val2.transform.localScale = new Vector3(0.05f, 1.2f, 0.05f);
                val2.transform.localPosition = new Vector3(num2, 0.5f, num3);
                val2.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                this.backpackammo[num] = val2;
                num++;
            }
        }
        Transform[] componentsInChildren2 = ((Component)this).GetComponentsInChildren<Transform>();
        foreach (Transform val3 in componentsInChildren2)
        {
            if (((Object)val3).name == "Bow_GripAlign")
            {
                this.meleealign = val3;
            }
        }
        Debug.Log("recurvebow - bowhandlertp trying to find head to attach to..");
        Transform[] componentsInChildren3 = ((Component)((Item)this.weapon).Owner.AnimatorBody).GetComponentsInChildren<Transform>();
        foreach (Transform val4 in componentsInChildren3)
        {
            if (((Object)val4).name == "Head")
            {
                this.head = val4;
            }
        }
        Transform[] componentsInChildren4 = ((Component)this.weapon).GetComponentsInChildren<Transform>();
        foreach (Transform val5 in componentsInChildren4)
        {
            if (((Object)val5).name == "RightHand")
            {
                this.righthand = val5;
            }
        }
        Transform[] componentsInChildren5 = ((Component)this.weapon).GetComponentsInChildren<Transform>();
        foreach (Transform val6 in componentsInChildren5)
        {
            if (((Object)val6).name == "LeftHand")
            {
                this.lefthand = val6;
            }
        }
        if ((Object)this.righthand != (Object)null)
        {
            this.righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
            this.righthand.localEulerAngles = new Vector3(281f, 11f, 97f);
        }
        if ((Object)this.lefthand != (Object)null)
        {
            this.lefthand.localPosition = new Vector3(0f, -0.08f, -0.1f);
            this.lefthand.localEulerAngles = new Vector3(285f, 264f, 176f);
        }
        if ((Object)this.head != (Object)null)
        {
            ((Component)this.weapon).transform.SetParent(this.head);
        }
        ((Component)this.weapon).transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        ((Component)this.weapon).transform.localEulerAngles = new Vector3(13f, 347f, 300f);
        ((ItemEquippable)this.weapon).GearPartHolder.SightPart.transform.localScale = new Vector3(1f, 1f, 1f);
        ((ItemEquippable)this.weapon).GearPartHolder.SightPart.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        ((ItemEquippable)this.weapon).GearPartHolder.SightPart.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        ((Behaviour)((Component)this.weapon).GetComponentInChildren<Animator>()).enabled = false;
        ((ItemEquippable)this.weapon).StopAnimationSequenceCoroutine();
        string text = Path.Combine(Paths.ConfigPath, "../Assets/RecurveBow/recurvebowcamo.png");
        if (File.Exists(text))
        {
            ((Renderer)((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>()).sharedMaterial.SetTexture("_MainTex", (Texture)(object)bowpic2);
        }
        if (!File.Exists(text))
        {
            Debug.Log("RecurveBow - cant find bow texture");
        }
        GameObject loadedAsset = GTFO.API.AssetAPI.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/Items/Gear/Parts/Melee/Heads/Head_Knife_1.prefab");
        this.knife = Object.Instantiate<GameObject>(loadedAsset);
        ((Object)this.knife).name = "Bow_Knife_Attachment";
        this.knife.transform.parent = ((Component)((ItemEquippable)weapon).GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>()).gameObject.transform;
        this.knife.transform.localPosition = new Vector3(0f, 0f, 0f);
        this.knife.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        this.knife.transform.localScale = new Vector3(1f, 1.5f, 1.5f);
        GameObject gameObject = ((Component)this.knife.GetComponentInChildren<MeshRenderer>()).gameObject;
        gameObject.transform.localScale = new Vector3(0.5f, 0.2f, 1.2f);
        gameObject.transform.localPosition = new Vector3(0f, 0.035f, 0f);
        gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
        gameObject.layer = LayerManager.LAYER_THIRD_PERSON_ITEM;
        this.arrow = Object.Instantiate(ArrowHandler.Build(true));
        this.arrow.transform.parent = ((Component)((ItemEquippable)weapon).GearPartHolder.MeleeHandlePart.GetComponentInChildren<MeshRenderer>()).gameObject.transform;
        this.arrow.transform.localScale = new Vector3(0.008f, 1.2f, 0.005f);
        this.arrow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        ((Renderer)this.arrow.GetComponentInChildren<MeshRenderer>()).sharedMaterial.SetTexture("_MainTex", (Texture)(object)Texture2D.grayTexture);
        this.arrow.gameObject.SetActive(false);
        Transform val7 = new Transform();
        Transform[] componentsInChildren6 = ((Component)((Item)this.weapon).Owner.AnimatorBody).GetComponentsInChildren<Transform>();
        foreach (Transform val8 in componentsInChildren6)
        {
            if (((Object)val8).name == "RightIndex1")
            {
                val7 = val8;
            }
        }
        this.handarrow = Object.Instantiate<GameObject>(ArrowHandler.Build(true));
        this.handarrow.transform.parent = val7;
        this.handarrow.transform.localEulerAngles = new Vector3(325f, 62f, 130f);
        this.handarrow.transform.localPosition = new Vector3(0f, 0f, 0f);
        this.handarrow.gameObject.SetActive(false);
        ((Item)this.weapon).Owner.SyncIK.SetRightArmTarget(this.righthand);
        ((Item)this.weapon).Owner.SyncIK.SetRightArmWeight(1f);
        ((Item)this.weapon).Owner.SyncIK.SetLeftArmTarget(this.lefthand);
        ((Item)this.weapon).Owner.SyncIK.SetLeftArmWeight(1f);
        this.inbackrel = (float)this.inbackabs / (float)this.inbackmax;
        this.started = true;
    }

    public void OnWield()
    {
        this.knife.SetActive(true);
        if (this.arrowloaded)
        {
            this.arrow.SetActive(true);
        }
        if ((Object)this.righthand != (Object)null)
        {
            this.righthand.localPosition = new Vector3(0.04f, 0.1f, -0.23f);
            this.righthand.localEulerAngles = new Vector3(281f, 11f, 97f);
        }
        if ((Object)this.lefthand != (Object)null)
        {
            this.lefthand.localPosition = new Vector3(0f, -0.03f, -0.1f);
            this.lefthand.localEulerAngles = new Vector3(285f, 264f, 176f);
        }
        if ((Object)this.head != (Object)null)
        {
            ((Component)this.weapon).transform.SetParent(this.head);
        }
        ((Component)this.weapon).transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        ((Component)this.weapon).transform.localEulerAngles = new Vector3(13f, 347f, 300f);
        ((Behaviour)((Component)this.weapon).GetComponentInChildren<Animator>()).enabled = false;
        ((ItemEquippable)this.weapon).StopAnimationSequenceCoroutine();
        ((Item)this.weapon).Owner.SyncIK.SetRightArmTarget(this.righthand);
        ((Item)this.weapon).Owner.SyncIK.SetRightArmWeight(1f);
        ((Item)this.weapon).Owner.SyncIK.SetLeftArmTarget(this.lefthand);
        ((Item)this.weapon).Owner.SyncIK.SetLeftArmWeight(1f);
        ((Behaviour)((Item)this.weapon).Owner.SyncIK.m_rightArmIK).enabled = true;
    }

    private void Update()
    {
        if (!this.started)
        {
            return;
        }
        Vector3 vector = ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.position + ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
        vector += -(((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.forward * 0.11f);
        Vector3 dest = ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.position - ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.forward * 0.11f;
        Vector3 vector2 = ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.position - ((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.up * 0.7f;
        vector2 += -(((ItemEquippable)this.weapon).GearPartHolder.MeleeHandlePart.transform.forward * 0.11f);
        if ((Object)((Item)this.weapon).Owner.Inventory.WieldedItem != (Object)this.weapon)
        {
            this.knife.SetActive(false);
            this.arrow.SetActive(false);
            DebugDraw3D.DrawCone(vector, dest, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(vector2, dest, 0.005f, Color.blue, 0f, "");
            return;
        }
        if (this.reloadrunning)
        {
            DebugDraw3D.DrawCone(vector, ((Component)this.righthand).transform.position, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(vector2, ((Component)this.righthand).transform.position, 0.005f, Color.blue, 0f, "");
        }
        if (!this.reloadrunning)
        {
            DebugDraw3D.DrawCone(vector, dest, 0.005f, Color.blue, 0f, "");
            DebugDraw3D.DrawCone(vector2, dest, 0.005f, Color.blue, 0f, "");
        }
    }

    private void FixedUpdate()
    {
        if (!this.started)
        {
            return;
        }
        if (this.inbackabs == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                if ((Object)this.backpackammo[i] != (Object)null)
                {
                    this.backpackammo[i].SetActive(false);
                }
            }
        }
        if (this.inbackabs > 0)
        {
            for (int j = 1; j <= 10; j++)
            {
                if ((Object)this.backpackammo[j - 1] == (Object)null)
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
        if (!((Object)((Item)this.weapon).Owner.Inventory.WieldedItem != (Object)this.weapon))
        {
            if (this.clipabs <= 0)
            {
                this.arrowshouldfire = false;
                this.arrow.gameObject.SetActive(false);
                if (this.inbackabs > 0)
                {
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
        ((Component)this.weapon).transform.localPosition = new Vector3(0.06f, -0.2f, 0.63f);
        ((Component)this.weapon).transform.localEulerAngles = new Vector3(13f, 347f, 300f);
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
        Vector3 origposlh = ((Item)weapon).LeftHandGripTrans.localPosition;
        Vector3 originrotlh = ((Item)weapon).LeftHandGripTrans.localEulerAngles;
        Vector3 origpos = ((Component)weapon).transform.localPosition;
        Vector3 origrot = ((Component)weapon).transform.localEulerAngles;
        Vector3 origposrh = ((Item)weapon).RightHandGripTrans.localPosition;
        Vector3 origrotrh = ((Item)weapon).RightHandGripTrans.localEulerAngles;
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
                ((Component)weapon).transform.localPosition = Vector3.Lerp(origpos, new Vector3(0.06f, 0.0f, 0.63f), progress);
                ((Component)weapon).transform.localEulerAngles = Vector3.Lerp(origrot, new Vector3(353f, 355f, 335f), progress);
                ((Item)weapon).LeftHandGripTrans.localPosition = Vector3.Lerp(origposlh, new Vector3(0.22f, 0.145f, -0.37f), progress);
                ((Item)weapon).LeftHandGripTrans.localEulerAngles = Vector3.Lerp(originrotlh, new Vector3(24f, 92f, 333f), progress);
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
        this.meleealign.transform.localPosition = new Vector3(0.14f, 0.3f, -0.1f);
        this.meleealign.transform.localEulerAngles = new Vector3(335f, 340f, 216f);
        ((Item)weapon).LeftHandGripTrans.localPosition = new Vector3(0.11f, 0.3f, -0.19f);
        ((Item)weapon).LeftHandGripTrans.localEulerAngles = new Vector3(42f, 92f, 333f);
        ((Item)weapon).RightHandGripTrans.localPosition = new Vector3(0.17f, 0.13f, -0.15f);
        ((Item)weapon).RightHandGripTrans.localEulerAngles = new Vector3(36f, 64f, 327f);

        yield return new WaitForSeconds(0.25f);
        this.nextanim = "Idle";
        this.animneedsbreak = false;
        this.animrunning = false;
        yield return null;
    }
    private IEnumerator AnimChargeMelee()
    {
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
        this.arrow.transform.localPosition = new Vector3(-0.03f, 0.03f, 0.81f);
        this.animname = "Aim";
        this.nextanim = "";
        this.animrunning = true;
        this.animneedsbreak = false;
        float progress = 0f;
        Vector3 origposrh = ((Item)weapon).RightHandGripTrans.localPosition;
        Vector3 origrotrh = ((Item)weapon).RightHandGripTrans.localEulerAngles;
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
                ((Item)weapon).RightHandGripTrans.localPosition = Vector3.Lerp(origposrh, new Vector3(0.04f, 0.1f, -0.63f), progress);
                arrow.transform.localPosition = Vector3.Lerp(arrowpos, new Vector3(-0.03f, 0.03f, -0.39f), progress);
            }
            yield return null;
        }
    }
    public IEnumerator AnimReload()
    {
        if(reloadrunning)
        {
            yield break;
        }
        this.reloadrunning = true;
        Debug.Log("RecurveBow - tp reload coroutine");
        float progress = 0f;
        Vector3 origpos = ((Item)weapon).RightHandGripTrans.localPosition;
        Vector3 origeul = ((Item)weapon).RightHandGripTrans.localEulerAngles;
        float starttime = Time.time;
        bool animdone = false;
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
                ((Transform)((Item)weapon).RightHandGripTrans).transform.localPosition = Vector3.Lerp(origpos, new Vector3(1.04f, -0.1f, 1.47f), progress);
                ((Transform)((Item)weapon).RightHandGripTrans).transform.localEulerAngles = Vector3.Lerp(origeul, new Vector3(36f, 90f, 327f), progress);
            }
            yield return null;
        }
        this.handarrow.SetActive(true);

        animdone = false;
        progress = 0f;
        starttime = Time.time;
        Vector3 newpos = ((Item)weapon).RightHandGripTrans.localPosition;
        Vector3 neweul = ((Item)weapon).RightHandGripTrans.localEulerAngles;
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
                ((Item)weapon).RightHandGripTrans.localPosition = Vector3.Lerp(newpos, new Vector3(-0.26f, 0f, -0.53f), progress);
                ((Item)weapon).RightHandGripTrans.localEulerAngles = Vector3.Lerp(neweul, new Vector3(36f, 64f, 327f), progress);
            }
            yield return null;
        }
        this.handarrow.SetActive(false);

        this.arrow.SetActive(true);
        if(this.inbackabs >0)
        {
            this.inbackabs += -1;
        }
        this.clipabs = 1;
        this.inbackrel = (float)inbackabs / (float)inbackmax;
        this.reloadrunning = false;
        yield return null;
    }
}
