// Stand-in for Unity's Netcode for GameObjects (Unity.Netcode). One process is host, server and
// local client: [Rpc] methods simply run where they are called, Spawn calls OnNetworkSpawn, and
// a NetworkVariable raises OnValueChanged when its value changes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo
    {
        Everyone,
        Server
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }

        public bool RequireOwnership { get; set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsServer;
        public bool IsListening;
        public ulong LocalClientId;

        void Awake()
        {
            Singleton = this;
        }

        /// <summary>Starts this process as host: server and local client at once.</summary>
        public bool StartHost()
        {
            IsServer = true;
            IsListening = true;
            return true;
        }

        public void AddNetworkPrefab(GameObject prefab) => NetworkConfig.Prefabs.Add(prefab);
    }

    public class NetworkConfig
    {
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
    }

    public class NetworkPrefabs
    {
        readonly List<NetworkPrefab> prefabs = new List<NetworkPrefab>();

        public IReadOnlyList<NetworkPrefab> Prefabs => prefabs;

        internal void Add(GameObject prefab) => prefabs.Add(new NetworkPrefab { Prefab = prefab });
    }

    public class NetworkPrefab
    {
        public GameObject Prefab;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId;

        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            // There is no server or listening check here. The library throws when a non-server
            // spawns.
            IsSpawned = true;
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => (NetworkObject == null ? 0 : NetworkObject.OwnerClientId) == (NetworkManager == null ? 0 : NetworkManager.LocalClientId);

        /// <summary>The NetworkObject on this object or the nearest parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var networkObject = t.gameObject.GetComponent<NetworkObject>();
                    if (networkObject != null) return networkObject;
                }
                return null;
            }
        }

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    [Serializable]
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;

        [SerializeField]
        T value;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                // The read and write permissions are ignored, so any caller may set Value. The
                // library rejects writes its permission forbids.
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                var previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
    }
}
