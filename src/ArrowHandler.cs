/*
 * One arrow of the bow. Build makes the template arrow that every caller copies and scales. Shoot
 * starts a flight from position along direction. On the shooter's side (weapon set) each step is
 * tested with a ray from the arrow tip; a hit stops the arrow there, turns it into the grey prop,
 * sticks it to the enemy it hit and destroys it after lifetime seconds, telling teammates each step
 * through ArrowNetInfo: 0 shot, 2 stopped, 3 prop, 4 stuck, 5 destroyed. On a teammate's side
 * (weapontp set) it only flies; Plugin.RecurveBow.ReceiveArrowNetInfo plays the shooter's steps on it.
 */
using Enemies;
using Gear;
using GTFO.API;
using SNetwork;
using UnityEngine;

namespace RecurveBow
{
    public class ArrowHandler : MonoBehaviour
    {
        /// <summary>
        /// Metres a second of an undrawn and of a fully drawn shot; speed, the charge from 0 to 1,
        /// picks between them.
        /// </summary>
        private const float minspeed = 10f;
        private const float maxspeed = 60f;
        /// <summary>
        /// Seconds a landed arrow stays before it is destroyed.
        /// </summary>
        private const float lifetime = 10f;

        public Vector3 position;
        public Vector3 direction;
        public Vector3 velocity;
        public Vector3 target;
        public float speed;
        public int arrowindex;
        /// <summary>
        /// 1 while flying, then the ArrowNetInfo status of the last step taken.
        /// </summary>
        public int status;
        public MeleeWeaponFirstPerson weapon;
        public MeleeWeaponThirdPerson weapontp;
        public CellSoundPlayer audio;
        public GameObject arrow;
        public GameObject arrowtip;
        public EnemyAgent hitagent;
        public bool enemyhit;
        public bool proparrowbuilt;
        private float landtime;

        /// <summary>
        /// A new template arrow, a unit cylinder along its up axis with the gear shader, hidden and
        /// parked as BowCreator's object is; with collider false it has no Collider.
        /// </summary>
        public static GameObject Build(bool collider)
        {
            GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            gameObject.name = "Arrow";
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            gameObject.transform.position = new Vector3(0f, 1000f, 0f);
            if (!collider)
            {
                Destroy(gameObject.GetComponent<Collider>());
            }
            MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
            mr.sharedMaterial = new Material(Shader.Find("GTFO/Standard"));
            mr.sharedMaterial.shader = Shader.Find("Cell/Player/CustomGearShader");
            mr.sharedMaterial.SetTexture("_MainTex", Texture2D.blackTexture);
            return gameObject;
        }

        /// <summary>
        /// Builds the flying arrow, its tip and its sound under this object and sets it flying; the
        /// shooter's side takes the next arrow index and tells teammates.
        /// </summary>
        public void Shoot()
        {
            transform.position = position;
            transform.forward = direction;
            velocity = direction.normalized * (minspeed + (maxspeed - minspeed) * speed);
            arrow = Instantiate(Build(true));
            arrow.name = "Arrow_Flying";
            arrow.transform.SetParent(transform);
            arrow.transform.localPosition = Vector3.zero;
            arrow.transform.localEulerAngles = new Vector3(90, 0, 0);
            arrow.transform.localScale = new Vector3(0.01f, 0.4f, 0.01f);
            arrowtip = new GameObject("Arrow_Tip");
            arrowtip.transform.SetParent(transform);
            arrowtip.transform.localPosition = new Vector3(0, 0, 0.4f);
            audio = new CellSoundPlayer(position);
            status = 1;
            if (weapon != null)
            {
                Plugin.arrowindex++;
                arrowindex = Plugin.arrowindex;
                SendInfo(0, 0);
            }
        }

        private void Update()
        {
            if (status == 1)
            {
                Vector3 step = velocity * Time.deltaTime;
                if (weapon != null && Physics.Raycast(arrowtip.transform.position, step, out RaycastHit hit, step.magnitude))
                {
                    Land(hit);
                    return;
                }
                transform.position += step;
            }
            if (weapon != null && status >= 3 && Time.time - landtime > lifetime)
            {
                SendInfo(5, 0);
                Destroy(arrowtip);
                Destroy(arrow);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Stops the arrow at the hit, turns it into the grey prop with a small light, and when the
        /// collider belongs to an enemy deals the hit as the push does and sticks the prop to it.
        /// </summary>
        private void Land(RaycastHit hit)
        {
            transform.position = hit.point;
            speed = 0;
            velocity = Vector3.zero;
            status = 2;
            audio.Post(3762526143U, true);
            SendInfo(2, 0);

            Destroy(arrow);
            arrow = Instantiate(Build(true));
            Light light = arrow.AddComponent<Light>();
            light.range = 1;
            light.intensity = 0.6f;
            arrow.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex", Texture2D.grayTexture);
            arrow.name = "Arrow_Prop";
            arrow.transform.parent = transform;
            arrow.transform.localPosition = Vector3.zero;
            arrow.transform.localScale = new Vector3(0.05f, 2, 0.05f);
            proparrowbuilt = true;
            status = 3;
            landtime = Time.time;
            hitagent = hit.collider.GetComponentInParent<EnemyAgent>();
            // The receiver finds the enemy by its replicator key plus one; 0 means no enemy.
            uint enemykey = hitagent != null ? hitagent.m_replicator.Key + 1u : 0u;
            SendInfo(3, enemykey);
            if (hitagent == null)
            {
                return;
            }
            weapon.DoAttackDamage(new MeleeWeaponDamageData()
            {
                damageGO = hitagent.AimTarget.gameObject,
                sourcePos = weapon.Owner.Position
            }, true);
            enemyhit = true;
            arrow.transform.parent = hitagent.AimTarget;
            arrow.transform.localPosition = Vector3.zero;
            status = 4;
            SendInfo(4, enemykey);
        }

        private void SendInfo(int e, uint enemyagent)
        {
            NetworkAPI.InvokeEvent(nameof(Plugin.ArrowNetInfo), new Plugin.ArrowNetInfo(arrowindex, SNet.LocalPlayer.Session.playerSlotIndex, transform.position, direction, speed, e, enemyagent), SNet_ChannelType.GameNonCritical);
        }
    }
}
