using System.IO;
using ES3Internal;
using GameNetcodeStuff;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;

namespace CyvaTix.Tests;

/// <summary>The game's own steps that the tests repeat: spawning a prefab, a player picking an item up.</summary>
public static class Scene
{
    public static T Spawn<T>(GameObject prefab, Vector3 position = default)
    {
        var go = Object.Instantiate(prefab, position, Quaternion.identity);
        go.GetComponent<NetworkObject>().Spawn();
        return go.GetComponent<T>();
    }

    public static void Hold(PlayerControllerB player, GrabbableObject item)
    {
        player.currentlyHeldObjectServer = item;
        player.ItemSlots[0] = item;
        item.playerHeldBy = player;
        item.EquipItem();
    }

    /// <summary>The player lets go of the item and it falls to the ground.</summary>
    public static void Drop(PlayerControllerB player, GrabbableObject item)
    {
        item.DiscardItem();
        item.playerHeldBy = null;
        player.currentlyHeldObjectServer = null;
        player.ItemSlots[0] = null;
        item.OnHitGround();
    }

    /// <summary>Points the game at a save file of its own, empty.</summary>
    public static void FreshSave(HostGame host, string name)
    {
        host.gameNetworkManager.currentSaveFileName = name;
        Directory.CreateDirectory(ES3File.Folder);
        File.Delete(Path.Combine(ES3File.Folder, name));
    }

    public static GameObject Child(GameObject parent, string path)
    {
        var current = parent;
        foreach (var name in path.Split('/'))
        {
            var child = current.transform.Find(name)?.gameObject ?? new GameObject(name);
            child.transform.SetParent(current.transform, false);
            current = child;
        }
        return current;
    }

    /// <summary>A prefab whose audio goes to the named group of a bundle-side mixer of that name.</summary>
    public static GameObject PrefabWithAudio(string mixerName, string groupName)
    {
        var mixer = new AudioMixer { name = mixerName };
        var prefab = new GameObject(mixerName + "Prefab");
        Child(prefab, "Speaker").AddComponent<AudioSource>().outputAudioMixerGroup = new AudioMixerGroup { name = groupName, audioMixer = mixer };
        Object.DontDestroyOnLoad(prefab);
        return prefab;
    }
}
