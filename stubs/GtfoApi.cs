// Stand-in for GTFO.API (NetworkAPI and AssetAPI), not the real library. The network is a
// loopback: each packet is turned into bytes, queued, and delivered on the next frame to this
// machine's handler, sent by the local player, as a teammate's copy of the game would get it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SNetwork;
using UnityEngine;

namespace GTFO.API
{
    public static class NetworkAPI
    {
        private static readonly Dictionary<string, Action<ulong, byte[]>> handlers = new();
        private static readonly Queue<(string name, byte[] data)> queue = new();
        // Every packet delivered so far, in order, for the host to show.
        public static readonly List<object> delivered = new();

        public static void RegisterEvent<T>(string name, Action<ulong, T> handler) where T : struct =>
            handlers[name] = (sender, data) =>
            {
                var packet = MemoryMarshal.Read<T>(data);
                delivered.Add(packet);
                handler(sender, packet);
            };

        public static void InvokeEvent<T>(string name, T packet, SNet_ChannelType channel) where T : struct =>
            queue.Enqueue((name, MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref packet, 1)).ToArray()));

        internal static void Deliver()
        {
            for (int n = queue.Count; n > 0; n--)
            {
                var (name, data) = queue.Dequeue();
                if (handlers.TryGetValue(name, out var handler))
                    handler(SNet.LocalPlayer.Lookup, data);
            }
        }
    }

    public static class AssetAPI
    {
        private static readonly Dictionary<string, UnityEngine.Object> assets = new();

        // The object becomes an asset: out of the scene, a source for Instantiate.
        public static void RegisterAsset(string path, UnityEngine.Object asset)
        {
            if (asset is GameObject go)
                foreach (var g in go.Tree()) g.isAsset = true;
            assets[path] = asset;
        }

        public static T GetLoadedAsset<T>(string path) where T : UnityEngine.Object =>
            assets.TryGetValue(path, out var asset) ? (T)asset : null;
    }
}
