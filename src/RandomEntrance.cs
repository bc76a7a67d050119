/*
 * Picks which entrance connectors are used and moves the entrance transforms onto them. Non-server
 * clients report in through ConnectClientRpc when they spawn. The server selects when its count of
 * reports equals the connected player count, or right away if no players are connected when it
 * spawns. It draws distinct random connector indices and broadcasts them. Every client then copies
 * each chosen connector's pose onto the next entrance, applies the pointer material and activates
 * the blocker of every unchosen connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyvaTix;

[Serializable]
public class SelectableConnector
{
    public Transform? connectorTransform;
    public GameObject? connectorBlocker;
    public MeshRenderer? connectorPointer;
}

public class RandomEntrance : NetworkBehaviour
{
    public static RandomEntrance Instance;

    void Awake()
    {
        Instance = this;
    }
    [Header("Refrences")]
    public List<SelectableConnector> entranceConnectors = new List<SelectableConnector>();
    public Material pointerMat = null!;
    
    [Header("Settings")]
    [Space(5f)]
    public List<Transform> selectableEntrances = new List<Transform>();

    private int readyClients = 0;
    void SelectEntrances()
    {
        if (!IsServer) return;
        List<int> selected = new List<int>();
        // Redraws on duplicates until it has as many distinct indices as the smaller list; with 3
        // entrances and 5 connectors it stops at 3.
        while (selected.Count < Math.Min(selectableEntrances.Count, entranceConnectors.Count))
        {
            var index = UnityEngine.Random.Range(0, entranceConnectors.Count);
            if (!selected.Contains(index))
            {
                selected.Add(index);
            }
        }

        SyncEntrancesRpc(selected.ToArray());
    }

    [Rpc(SendTo.Everyone)]
    public void SyncEntrancesRpc(int[]? connectors)
    {
        var i = 0;
        // i advances only for connectors that have a transform, so a connector with a null
        // transform does not use up an entrance slot.
        foreach (var connector in connectors)
        {
            Debug.Log($"Selected: {connector}");
            var selectedConnector = entranceConnectors[connector].connectorTransform;
            if(pointerMat != null)
            {
                entranceConnectors[connector].connectorPointer?.SetMaterials(new List<Material>(){pointerMat});
            }
            if (selectedConnector != null)
            {
                selectedConnector.GetPositionAndRotation(out var position, out var rotation);
                selectableEntrances[i].SetPositionAndRotation(position, rotation);
                i++;
            }
        }

        for (var j = 0; j < entranceConnectors.Count; j++)
        {
            if (!connectors.Any(c => c == j))
            {
                entranceConnectors[j].connectorBlocker?.SetActive(true);
                Debug.Log($"Blocked: {j}");
            }
            else
            {
                entranceConnectors[j].connectorBlocker?.SetActive(false);
            }
        }
        Debug.Log("Synced entrances");
    }

    [Rpc(SendTo.Server, RequireOwnership = false)]
    public void ConnectClientRpc()
    {
        readyClients++;
        
        // Runs only on the server; the equality check fires selection when the count reaches
        // connectedPlayersAmount, not on later calls past it.
        if (readyClients == StartOfRound.Instance.connectedPlayersAmount)
        {
            SelectEntrances();
            Debug.Log("Selecting entrances...");
        }
    }
    
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if(!IsServer)
            ConnectClientRpc();
        else if(IsServer && StartOfRound.Instance.connectedPlayersAmount == 0)
            SelectEntrances();
    }
}
