// Stand-in for the game's agents, players, enemies and SNetwork, not the game's own: a player or
// enemy is a behaviour on an object, found again by its replicator key.
using System.Collections.Generic;
using System.Linq;
using Agents;
using Gear;
using SNetwork;
using UnityEngine;

namespace SNetwork
{
    public enum SNet_ChannelType { GameNonCritical, SteamP2PNormal }

    public class SNet_PlayerSession
    {
        public int playerSlotIndex;
    }

    public class SNet_Player
    {
        public ulong Lookup;
        public SNet_PlayerSession Session = new();
    }

    public static class SNet
    {
        public static SNet_Player LocalPlayer;
    }

    public class SNet_Replicator
    {
        public SNet_Player OwningPlayer;
        public ushort Key;
    }

    public static class SNetStructs
    {
        public struct pReplicator
        {
            public ushort keyPlusOne;
        }
    }
}

namespace Agents
{
    public class Agent : MonoBehaviour
    {
        public SNet_Replicator m_replicator = new();
        public Vector3 Position => transform.position;
    }

    public struct pAgent
    {
        public SNetStructs.pReplicator pRep;

        public bool TryGet(out Agent agent)
        {
            int key = pRep.keyPlusOne - 1;
            agent = Object.FindObjectsOfType<Agent>().FirstOrDefault(a => a.m_replicator.Key == key);
            return agent != null;
        }
    }
}

namespace Enemies
{
    public class EnemyAgent : Agent
    {
        public Transform AimTarget;
        // Melee hits taken.
        public int Hits;
    }
}

namespace Player
{
    public enum InventorySlot { GearMelee }

    public class FirstPersonItemHolder : MonoBehaviour { }

    public class PlayerFPSBody : MonoBehaviour
    {
        public Animator m_anim;
    }

    public class PlayerInventory
    {
        public ItemEquippable WieldedItem;
    }

    public class IKSolver
    {
        public bool enabled;
    }

    public class PlayerIK
    {
        public Transform rightArmTarget, leftArmTarget;
        public float rightArmWeight, leftArmWeight;
        public IKSolver m_rightArmIK = new();
        public void SetRightArmTarget(Transform target) => rightArmTarget = target;
        public void SetRightArmWeight(float weight) => rightArmWeight = weight;
        public void SetLeftArmTarget(Transform target) => leftArmTarget = target;
        public void SetLeftArmWeight(float weight) => leftArmWeight = weight;
    }

    public class CullBucket
    {
        public readonly List<Renderer> renderers = new();
        public void AddRenderer(Renderer renderer) => renderers.Add(renderer);
    }

    public class MovingCuller
    {
        public CullBucket CullBucket = new();
    }

    public class PlayerSync
    {
        public SNet_Replicator Replicator;
    }

    public class PlayerAgent : Agent
    {
        public string PlayerName;
        public int PlayerSlotIndex;
        public Animator AnimatorArms, AnimatorBody;
        public FirstPersonItemHolder FPItemHolder;
        public FPSCamera FPSCamera = new();
        public PlayerInventory Inventory = new();
        public PlayerIK SyncIK = new();
        public MovingCuller m_movingCuller = new();
        public PlayerSync Sync => new() { Replicator = m_replicator };
    }

    public static class PlayerManager
    {
        public static List<PlayerAgent> PlayerAgentsInLevel = new();

        public static PlayerAgent GetLocalPlayerAgent() => PlayerAgentsInLevel.Find(p => p.m_replicator.OwningPlayer == SNet.LocalPlayer);
    }
}
