/*
 * Runs an enemy through the states below on each DoAIInterval tick. It hunts until a player is
 * found within 50 units, then chases at a higher speed and casts a ray that can replace an ice
 * particle, which LateUpdate turns toward the target every frame. It returns to hunting when the
 * close-range check fails. FoundClosestPlayerInRange reassigns targetPlayer as a side effect, so
 * any check that reads targetPlayer after it sees the newly chosen player. Two RPCs push fear
 * levels and animator parameters to every client.
 */
using UnityEngine;
using UnityEngine.AI;
using GameNetcodeStuff;
using Unity.Netcode;

namespace CyvaTix;

public class BukaAI : EnemyAI
{
    /// <summary>
    /// Values are cast to int for currentBehaviourStateIndex, so member order fixes each index,
    /// from 0 for hunting to 3 for running.
    /// </summary>
    private enum State
    {
        HuntingForPlayer,
        Attacking,
        Catching,
        Running
    }

    /// <summary>
    /// Prefab cloned by TryFreezePlayer; when null, the raycast still runs and still reports a hit,
    /// but no particle appears.
    /// </summary>
    public GameObject iceParticle;

    /// <summary>
    /// The single live clone, which is destroyed before each replacement.
    /// </summary>
    private ParticleSystem activePar;
    
    private bool isFreezing = false;
    
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || StartOfRound.Instance.allPlayersDead)
        {
            return;
        }

        switch (currentBehaviourStateIndex)
        {
            case (int)State.HuntingForPlayer:
                Debug.Log("Changing state to hunting.");
                agent.speed = 2f;
                // The first call picks a target as a side effect, and the second clause then tests
                // that target for a distance under 50 and for sight with width 45 and range 50.
                if (FoundClosestPlayerInRange(50f, 1f) || (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < 50f && CheckLineOfSightForPosition(targetPlayer.transform.position, 45f, 50)))
                {
                    StopSearch(currentSearch);
                    SwitchToBehaviourState((int)State.Attacking);
                }
                
                break;
            case (int)State.Attacking:
                Debug.Log("Changing state to attacking.");
                agent.speed = 3f;
                if (targetPlayer != null)
                {
                    DisableAllAnimationsInsteadOne("Walking");
                }

                // Leaves the chase when no player passes the 10-unit check, or the 1-unit
                // fallback, or when the target is beyond 10 units and out of sight; the switch
                // does not end this tick, so the code below still chases.
                if (!FoundClosestPlayerInRange(10f, 1f) || (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) > 10f && !CheckLineOfSightForPosition(targetPlayer.transform.position, 45f, 10)))
                {
                    // The new search is centred on where the enemy stands now.
                    StartSearch(transform.position);
                    SwitchToBehaviourState((int)State.HuntingForPlayer);
                }
                
                if (targetPlayer != null)
                {
                    SetDestinationToPosition(targetPlayer.transform.position);
                    // Each hit of the raycast replaces the particle object with a new one, which
                    // LateUpdate steers.
                    isFreezing = TryFreezePlayer();
                }
                
                break;
            case (int)State.Catching:
                if (targetPlayer != null)
                {
                    DisableAllAnimationsInsteadOne("Walking");
                }
                else
                {
                    // Without a target, both catching and running fall back to hunting.
                    SwitchToBehaviourState((int)State.HuntingForPlayer);
                }
        
                Debug.Log("Changing state to hunting.");
                break;
            case (int)State.Running:
                if (targetPlayer != null)
                {
                    DisableAllAnimationsInsteadOne("Running");
                }
                else
                {
                    SwitchToBehaviourState((int)State.HuntingForPlayer);
                }
        
                Debug.Log("Changing state to running.");
                break;
        }
    }

    private void DisableAllAnimationsInsteadOne(string name)
    {
        // All three are cleared before the named one is set, so the named bool ends true even when
        // it is one of the three.
        creatureAnimator.SetBool("Walking", false);
        creatureAnimator.SetBool("Running", false);
        creatureAnimator.SetBool("Idle", false);
        creatureAnimator.SetBool(name, true);
    }

    public bool TryFreezePlayer()
    {
        RaycastHit hitInfo;
        // The direction need not be normalized, and with no length given the ray is unlimited, so
        // this returns true whenever any collider lies along the line toward the target.
        if (Physics.Raycast(transform.position, targetPlayer.transform.position - transform.position, out hitInfo))
        {
            if (iceParticle != null)
            {
                if (activePar != null) Destroy(activePar.gameObject);
                GameObject par = Instantiate(iceParticle);
                par.TryGetComponent<ParticleSystem>(out activePar);
            }
            
            return true;
        }

        return false;
    }

    public void LateUpdate()
    {
        if (activePar == null || targetPlayer == null) return;
        Transform iceTransform = activePar.transform;
        Transform playerTransform = targetPlayer.transform;
        
        var dir = playerTransform.position - activePar.transform.position;
        
        // Only the rotation is set; the particle stays wherever Instantiate placed it.
        iceTransform.rotation = Quaternion.LookRotation(dir.normalized);
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        base.OnCollideWithPlayer(other);
        // The call yields the player when the standard checks pass and null otherwise; a match
        // here only logs.
        PlayerControllerB player = base.MeetsStandardPlayerCollisionConditions(other);
        if (player != null)
        {
            Debug.Log("Player collided with Buka.");
        }
    }

    bool TargetClosestPlayerInAnyCase()
    {
        // The search is seeded with 2000, so only a player closer than that can win, and the
        // method returns false when none is.
        this.mostOptimalDistance = 2000f;
        this.targetPlayer = null;
        // Walks the first connectedPlayersAmount + 1 entries of allPlayerScripts.
        for (int i = 0; i < StartOfRound.Instance.connectedPlayersAmount + 1; i++)
        {
            this.tempDist = Vector3.Distance(base.transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
            if (this.tempDist < this.mostOptimalDistance)
            {
                this.mostOptimalDistance = this.tempDist;
                this.targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
            }
        }
        if (this.targetPlayer == null)
        {
            return false;
        }
        return true;
    }

    bool FoundClosestPlayerInRange(float range, float senseRange)
    {
        // If the first call leaves no target, the retry uses false and shrinks range to
        // senseRange; with range 50 and senseRange 1, a fallback target 5 units away returns
        // false.
        base.TargetClosestPlayer(1.5f, true, 70f);
        if (this.targetPlayer == null)
        {
            base.TargetClosestPlayer(1.5f, false, 70f);
            range = senseRange;
        }
        return this.targetPlayer != null && Vector3.Distance(base.transform.position, this.targetPlayer.transform.position) < range;
    }
    
    [Rpc(SendTo.Everyone)]
    private void JumpToFearLevelWithDistanceRpc(float distance, float fearLevel)
    {
        // Every client runs this against its own local player, so only players within the given
        // distance get the fear jump.
        if (Vector3.Distance(GameNetworkManager.Instance.localPlayerController.transform.position, this.transform.position) < distance)
        {
            GameNetworkManager.Instance.localPlayerController.JumpToFearLevel(fearLevel, true);
        }
    }
    
    [Rpc(SendTo.Everyone)]
    private void SetAnimRpc(bool isBool, int anim, bool boolValue)
    {
        // anim is an animator parameter id, and boolValue is ignored for triggers.
        if (isBool)
        {
            creatureAnimator.SetBool(anim, boolValue);
        }
        else
        {
            creatureAnimator.SetTrigger(anim);
        }
    }
}
