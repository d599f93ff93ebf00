// Stand-in for Unity.Netcode and Unity.Collections: every peer is this one process, so an RPC runs its body here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Collections
{
    public struct FixedString64Bytes { }
}

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        private readonly List<Guid> _prefabHashes = new();

        public static NetworkManager Singleton { get; private set; } = null!;
        public bool IsHost { get; private set; }
        public bool IsServer { get; private set; }

        private void Awake() => Singleton = this;

        public bool StartHost() => IsHost = IsServer = true;

        public void AddNetworkPrefab(GameObject prefab) => _prefabHashes.Add(prefab.GetComponent<NetworkObject>().PrefabHash);

        internal bool IsNetworkPrefab(NetworkObject networkObject) => _prefabHashes.Contains(networkObject.PrefabHash);
    }

    public class NetworkBehaviour : MonoBehaviour { }

    public class NetworkObject : MonoBehaviour
    {
        // Copied with the object, so that an instance knows its prefab
        internal readonly Guid PrefabHash = Guid.NewGuid();

        /// <summary>
        /// This stub checks only prefab registration, not that the caller is the server, while
        /// Netcode throws when a non-server spawns.
        /// </summary>
        public void Spawn()
        {
            if (!NetworkManager.Singleton.IsNetworkPrefab(this))
                throw new InvalidOperationException($"{gameObject.name} was not added as a network prefab");
            Console.WriteLine($"[Netcode] {gameObject.name} is spawned");
        }
    }

    public enum SendTo
    {
        Everyone
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }

        public bool RequireOwnership { get; set; }
    }
}
