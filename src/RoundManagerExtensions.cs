/*
 * Breaks trees near a point on the local client and relays the break to the others.
 * DestroySpecialTreeOnLocalClient breaks locally and sends the RPC with the local player id only
 * when something was hit, so the sender skips the relay. DestroySpecialTreeAtPosition looks up a
 * break prefab by index and gathers colliders within range into the round manager's shared buffer.
 * It shakes the camera by listener distance, then destroys each hit object and spawns a break
 * sound above it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CyvaTix;

public static class RoundManagerExtensions
{
    public static void DestroySpecialTreeOnLocalClient(this RoundManager roundManager, int breakTreePrefab, Vector3 pos)
    {
        var result = RoundManager.Instance.DestroySpecialTreeAtPosition(breakTreePrefab, pos);
        if(result)
            ElrodorNetwork.Instance.BreakSpecialTreeRpc(breakTreePrefab, pos, (int)GameNetworkManager.Instance.localPlayerController.playerClientId);
    }
    
    public static bool DestroySpecialTreeAtPosition(this RoundManager roundManager, int breakTreePrefab, Vector3 pos, float range =  5f)
    {
        // An index out of range gives null, which returns false before any physics query.
        var treeBreak = Plugin.treeBreaks.ElementAtOrDefault(breakTreePrefab);
        if (treeBreak == null)
        {
            return false;
        }
        var hitCount = Physics.OverlapSphereNonAlloc(pos, range, roundManager.tempColliderResults, 33554432, QueryTriggerInteraction.Ignore);
        if (hitCount == 0)
        {
            return false;
        }
        float listenerDistance = Vector3.Distance(StartOfRound.Instance.audioListener.transform.position, pos);
        // Under 15 units gives a big shake, 15 up to 25 a small one, and farther gives none; at
        // 20, for example, the shake is Small.
        if (listenerDistance < 15f)
        {
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
        }
        else if (listenerDistance < 25f)
        {
            HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
        }
        PumaAI puma = UnityEngine.Object.FindObjectOfType<PumaAI>();
        for (int i = 0; i < hitCount; i++)
        {
            if(puma != null)
            {
                puma.RemoveTree(roundManager.tempColliderResults[i].gameObject);
            }
            UnityEngine.Object.Destroy(roundManager.tempColliderResults[i].gameObject);
            AudioSource breakSound = UnityEngine.Object.Instantiate(treeBreak, roundManager.tempColliderResults[i].gameObject.transform.position + Vector3.up, Quaternion.identity).GetComponent<AudioSource>();
            if (UnityEngine.Random.Range(0, 20) < 10)
            {
                breakSound.clip = roundManager.breakTreeAudio1;
            }
            else
            {
                breakSound.clip = roundManager.breakTreeAudio2;
            }
            breakSound.Play();
        }
        return true;
    }
}
