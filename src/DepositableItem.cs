/*
 * Holds a deposit value and wears down when dropped. The server lowers hp when a holder lets it
 * fall outside the ship room, then DamageItemRpc applies damageLevels[hp] meshes on every client
 * and destroys the item at -1. The saved value is hp, which is replayed through the same RPC on
 * load.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace CyvaTix;

public class DepositableItem : GrabbableObject
{
    public ScanNodeProperties scanNode;

    [Space(10f)]
    [Header("DepositableItem")]
    public bool isDestructable = true;

    public int depositAmount = 50;
    public int hp = 3;

    public System.Collections.Generic.List<DamageLevel> damageLevels = new System.Collections.Generic.List<DamageLevel>();

    public GameObject destructionObject;

    PlayerControllerB lastHeldBy;

    public override int GetItemDataToSave()
    {
        return hp;
    }

    /// <inheritdoc />
    public override void LoadItemSaveData(int saveData)
    {
        base.LoadItemSaveData(saveData);
        if (isDestructable)
        {
            DamageItemRpc(saveData);
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (scanNode == null) return;
        // Shows the deposit amount, with a dollar sign, on the scan node.
        scanNode.subText = $"Kaucja: ${depositAmount}";
    }

    public override void EquipItem()
    {
        base.EquipItem();
        // Kept after release so OnHitGround can tell who dropped the item.
        lastHeldBy = playerHeldBy;
    }

    public override void OnHitGround()
    {
        base.OnHitGround();

        // Damage applies only on the server, only after someone has held the item, and only if
        // that holder was not in the ship room.
        if (lastHeldBy == null || (lastHeldBy != null && lastHeldBy.isInHangarShipRoom) ||
            !IsServer) return;
        if (!isDestructable) return;
        hp -= 1;
        DamageItemRpc(hp);
    }

    [Rpc(SendTo.Everyone)]
    public void DamageItemRpc(int health)
    {
        hp = health;
        
        // For example, hp 3 drops to 2, 1 and 0, swapping meshes each time, and a fourth drop
        // reaches -1.
        if (hp > -1 && damageLevels[hp] != null)
        {
            Debug.Log("Changing depositable item mesh");
            // If the list lengths differ, the current meshes stay unchanged.
            if (damageLevels[hp].meshes.Count != damageLevels[hp].meshFilters.Count) return;

            for(var i = 0; i < damageLevels[hp].meshes.Count; i++)
            {
                damageLevels[hp].meshFilters[i].mesh = damageLevels[hp].meshes[i];
            }
        }
        else if (hp == -1 && playerHeldBy == null)
        {
            Debug.Log("Depositable item destroyed");
            // item has no HP left; destroy it.
            if (destructionObject != null)
            {
                Instantiate(destructionObject, transform.position, Quaternion.identity, RoundManager.Instance.mapPropsContainer.transform);
            }
            // Every client spawns the debris locally, but only the server despawns the network
            // object.
            if (IsServer)
                NetworkObject.Despawn();
        }
    }
}
