// Stand-in for the host game's items, players and ship objects (global namespace and
// GameNetcodeStuff): the members the plug-in calls, in plain form.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
}

public class GrabbableObject : NetworkBehaviour
{
    public PlayerControllerB playerHeldBy;
    public bool isBeingUsed;
    public bool isInElevator;
    public int scrapValue;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetScrapValue(int setValueTo)
    {
        // Only the field changes, while the game's version also writes the value into the item's
        // scan node text.
        scrapValue = setValueTo;
    }

    public virtual void EquipItem()
    {
    }

    public virtual void PocketItem()
    {
    }

    public virtual void DiscardItem()
    {
    }

    public virtual void UseUpBatteries()
    {
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true)
    {
    }

    public virtual void ItemInteractLeftRight(bool right)
    {
    }

    public virtual void OnHitGround()
    {
    }

    public virtual int GetItemDataToSave()
    {
        return 0;
    }

    public virtual void LoadItemSaveData(int saveData)
    {
    }
}

public enum CauseOfDeath
{
    Unknown,
    Scratching
}

public class DepositItemsDesk : NetworkBehaviour
{
    public readonly List<GrabbableObject> itemsOnCounter = new List<GrabbableObject>();

    /// <summary>Takes the player's held item onto the counter.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceItemOnCounter(PlayerControllerB playerWhoTriggered)
    {
        var item = playerWhoTriggered.currentlyHeldObjectServer;
        if (item == null) return;
        // Only references move: the item keeps its ItemSlots entry and nothing is sent over the
        // network, unlike the game's version.
        itemsOnCounter.Add(item);
        item.playerHeldBy = null;
        playerWhoTriggered.currentlyHeldObjectServer = null;
    }
}

public class ScanNodeProperties : MonoBehaviour
{
    public int creatureScanID = -1;
    public string subText;
}

public class InteractTrigger : MonoBehaviour
{
    public bool interactable = true;
}

/// <summary>The root component of a placeable ship object, which carries its unlockable's id.</summary>
public class PlaceableObjectParent : MonoBehaviour
{
    public int unlockableID;
}

public class PlaceableShipObject : MonoBehaviour
{
    public int unlockableID;
    public PlaceableObjectParent parentObject;
    public Collider placeObjectCollider;
}

[Serializable]
public class UnlockableItem
{
    public string unlockableName;
    public GameObject prefabObject;
    public int unlockableType;
    public bool IsPlaceable;
    public bool alwaysInStock;
    public TerminalNode shopSelectionNode;
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public ulong playerSteamId;
        public string playerUsername = "Player";
        public GrabbableObject currentlyHeldObjectServer;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public bool isInHangarShipRoom;
        public bool equippedUsableItemQE;
        public Transform headCostumeContainer;
        public Camera gameplayCamera;
        public bool isPlayerDead;
        public CauseOfDeath causeOfDeath;
        public float fearLevel;

        /// <summary>Despawns the held item and empties the hand and its slot.</summary>
        public void DespawnHeldObject()
        {
            var item = currentlyHeldObjectServer;
            if (item == null) return;
            var slot = Array.IndexOf(ItemSlots, item);
            if (slot >= 0) ItemSlots[slot] = null;
            currentlyHeldObjectServer = null;
            item.NetworkObject.Despawn();
        }

        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
            int deathAnimation = 0, Vector3 positionOffset = default, bool forceDrop = false)
        {
            // Only the flag and cause are set, while the game's version also drops held items and,
            // with spawnBody, leaves a body.
            isPlayerDead = true;
            this.causeOfDeath = causeOfDeath;
        }

        public void JumpToFearLevel(float targetFearLevel, bool onlyGoUp = true)
        {
            if (!onlyGoUp || targetFearLevel > fearLevel) fearLevel = targetFearLevel;
        }
    }
}
