/*
 * Drives a cat-like enemy through three behaviour states on each AI interval: roaming while
 * meowing, slowly approaching a spotted player, and hunting, where it stands still, plays a
 * transform animation and after three seconds becomes raged and sprints. The server makes most
 * animation and sound changes and sends them to every peer through RPCs. Sound coroutines clear an
 * isAbleTo flag for a random cooldown so each kind of sound cannot be restarted while its flag is
 * down. The networked isRaged flag gates collision kills, and the rage ends twenty seconds after
 * the transform began, followed by a return to searching three seconds later.
 */
using BepInEx.Logging;
using GameNetcodeStuff;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations;

namespace CyvaTix
{
    public class GalnenixCatAI : EnemyAI
    {
        /// <summary>
        /// Animator parameter ids are hashed once per instance, so SetAnimRpc can send an int
        /// instead of a parameter name.
        /// </summary>
        private int isWalkingBool = Animator.StringToHash("Walk");
        private int isSprintingBool = Animator.StringToHash("Sprint");
        private int transformTrigger = Animator.StringToHash("Transform");
        private int unTransformTrigger = Animator.StringToHash("Untransform");
        public AudioClip[] meowAudio;
        public AudioClip[] growling;
        public AudioClip[] purring;
        /// <summary>
        /// Last Walk and Sprint values sent. SetWalk and SetSprint compare against these and skip
        /// the RPC when nothing changes.
        /// </summary>
        private bool walkActive;
        private bool sprintActive;
        /// <summary>
        /// Networked rage flag. It defaults to false, is set three seconds after a transform starts
        /// by SetRageAfterDelay, and OnCollideWithPlayer kills only while it is true.
        /// </summary>
        NetworkVariable<bool> isRaged = new NetworkVariable<bool>();
        /// <summary>
        /// Cooldown gates for the three sound coroutines. Each coroutine clears its flag while it
        /// waits, so DoAIInterval does not start another copy every interval.
        /// </summary>
        private bool isAbleToMeow = true;
        private bool isAbleToGrowl = true;
        private bool isAbleToPurr = true;
        /// <summary>
        /// Time.realtimeSinceStartup when the latest transform began. HuntingPlayer compares
        /// against it to end the rage.
        /// </summary>
        private float lastRageTime;
        /// <summary>
        /// Both flags are set together when a transform starts. transformed is cleared on every
        /// search interval; transforming is cleared only when the untransform trigger is sent.
        /// </summary>
        private bool transforming;
        private bool transformed;
        void SetWalk(bool value)
        {
            // The early return keeps one RPC per actual change rather than one per AI interval.
            if (walkActive == value) return;
            walkActive = value;
            SetAnimRpc(true, isWalkingBool, value);
        }

        void SetSprint(bool value)
        {
            if (sprintActive == value) return;
            sprintActive = value;
            SetAnimRpc(true, isSprintingBool, value);

        }
        /// <summary>
        /// The member order gives the values 0, 1 and 2 that currentBehaviourStateIndex holds.
        /// </summary>
        private enum State
        {
            SearchingForPlayer,
            ApproachingPlayer,
            HuntingPlayer
        }

        /// <summary>
        /// Runs on each AI interval. Agent speed and state switches happen here directly, while
        /// most animation and sound calls are gated by IsServer.
        /// </summary>
        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }
            switch (currentBehaviourStateIndex)
            {
                case (int)State.SearchingForPlayer:
                {
                    // Clearing transformed here lets the next hunt run the transform sequence
                    // again.
                    agent.speed = 2f;
                    transformed = false;
                    if(IsServer)SetSprint(false);
                       if (IsServer)SetWalk(true);
                        if (IsServer && isAbleToMeow)
                        {                       
                            StartCoroutine(MeowRandomlyAfterDelay());
                        }
                        // Enters approach when FoundClosestPlayerInRange finds a seen player
                        // within 50 units (or an unseen one within 1). It also enters approach
                        // when the current target is within 50 units and passes a 45-width,
                        // 50-range sight check.
                        if (FoundClosestPlayerInRange(50f, 1f) || (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < 50f && base.CheckLineOfSightForPosition(targetPlayer.transform.position, 45f, 50, -1f, null)))
                        {
                            base.StopSearch(base.currentSearch, true);
                            SwitchToBehaviourState((int)State.ApproachingPlayer);
                        }
                  
                    break;
                }
                case ((int)State.ApproachingPlayer):
                {
                        // Speed 1, against 2 while searching, makes the cat creep toward its
                        // target.
                        agent.speed = 1f;
                        if (IsServer) SetSprint(false);
                        if (IsServer) SetWalk(true);


                        if (IsServer && isAbleToMeow)
                        {

                            StartCoroutine(MeowRandomlyAfterDelay());
                        }

                        // FoundClosestPlayerInRange reassigns targetPlayer, so the second clause
                        // tests the freshly chosen target. Either a 10-unit miss, or a target
                        // beyond 10 units and out of sight, sends the cat back to searching.
                        if (!FoundClosestPlayerInRange(10f, 1f) || (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) > 10f && !base.CheckLineOfSightForPosition(targetPlayer.transform.position, 45f, 10, -1f, null)))
                        {
                            base.StartSearch(transform.position, null);
                            SwitchToBehaviourState((int)State.SearchingForPlayer);

                            if (IsServer && isAbleToPurr)
                            {
                                StartCoroutine(PurrRandomlyAfterDelay());
                            }
                        }

                        // A target within 3 units of line of sight triggers the hunt, even after
                        // the fallback above has run in the same interval; its search is stopped.
                        if (targetPlayer != null && (base.CheckLineOfSightForPosition(targetPlayer.transform.position, 45f, 3, -1f, null)))
                        {
                            base.StopSearch(base.currentSearch, true);
                            SwitchToBehaviourState((int)State.HuntingPlayer);
                        }

                        // Follows whatever target is left after the checks above, even when the
                        // state changed this interval.
                        if (targetPlayer != null)
                            base.SetDestinationToPosition(targetPlayer.transform.position);
                        break;
                }
                case ((int)State.HuntingPlayer):
                {
                        // Calms down when no player is found at all, or when it is raged and 20
                        // seconds have passed. Example: a transform at t=100 stores lastRageTime
                        // 100, rage turns on at 103, and at t=120.1 the difference of 20.1 exceeds
                        // 20.
                        if ((Time.realtimeSinceStartup - lastRageTime > 20 && isRaged.Value) || !TargetClosestPlayerInAnyCase())
                        {
                            if (IsServer) SetSprint(false);
                            agent.speed = 0f;
                            isRaged.Value = false;
                            // The untransform trigger is sent only after a transform has run.
                            // Clearing transforming keeps it from being sent again while the
                            // three-second delay is pending.
                            if (IsServer && transforming && transformed)
                            {
                                transforming = false;
                                SetAnimRpc(false, unTransformTrigger, false);
                                if(isAbleToGrowl)StartCoroutine(GrowlRandomlyAfterDelay());
                            }
                            // Hunting intervals keep running during these 3 seconds until the
                            // state switches back to searching.
                            StartCoroutine(SetBehaviourAfterDelay(3f, (int)State.SearchingForPlayer));

                        }
                        // Raged phase: the walk bool is swapped for sprint, and speed 6 is the
                        // fastest of all states.
                        if (isRaged.Value && transformed && IsServer)
                        {
                            SetWalk(false);
                            SetSprint(true);
                            agent.speed = 6f;
                            if(isAbleToGrowl)StartCoroutine(GrowlRandomlyAfterDelay());


                        }

                        // Before a transform the cat is held still. Local players within 10 units
                        // jump to fear level 1, the Transform trigger fires, and rage turns on 3
                        // seconds later.
                        if (!isRaged.Value && !transformed && IsServer)
                        {
                            lastRageTime = Time.realtimeSinceStartup;
                            agent.speed = 0f;
                            if (!transforming)
                            {
                                JumpToFearLevelWithDistanceRpc(10f, 1f);
                                transforming = true;
                                transformed = true;
                                SetWalk(false);
                                SetAnimRpc(false, transformTrigger, false);
                                StartCoroutine(SetRageAfterDelay(3f, true));
                                if (isAbleToPurr) StartCoroutine(PurrRandomlyAfterDelay());

                            }
                        }

                        if (targetPlayer != null)
                        base.SetDestinationToPosition(targetPlayer.transform.position);
                    break;
                    
                }
            }
        }
        /// <summary>
        /// Contact is ignored until isRaged is true. After that, a player returned by
        /// MeetsStandardPlayerCollisionConditions is killed with an upward force of 100 and the
        /// Scratching cause.
        /// </summary>
        public override void OnCollideWithPlayer(Collider other)
        {
            base.OnCollideWithPlayer(other);
            if (!isRaged.Value) return;
            PlayerControllerB playerControllerB = MeetsStandardPlayerCollisionConditions(other, false, false);
            if (playerControllerB != null)
            {
                playerControllerB.KillPlayer(new Vector3(0f, 100f, 0f), true, CauseOfDeath.Scratching, 10, default(Vector3), false);
            }
        }
        IEnumerator SetBehaviourAfterDelay(float delay, int state)
        {
            yield return new WaitForSeconds(delay);
            SwitchToBehaviourState(state);

        }
        IEnumerator SetRageAfterDelay(float delay, bool value)
        {
            yield return new WaitForSeconds(delay);
            isRaged.Value = value;

        }
        /// <summary>
        /// A null or empty array exits before touching the flag, so isAbleToMeow stays true. The
        /// int Random.Range excludes its upper bound, so the cooldown is 2 to 5 seconds; growl uses
        /// 3 to 5 and purr 4 to 9.
        /// </summary>
        IEnumerator MeowRandomlyAfterDelay()
        {
            if (meowAudio == null || meowAudio.Length < 1)yield break;
          
                isAbleToMeow = false;
                PlayRandomMeowRpc(UnityEngine.Random.Range(0, meowAudio.Length));
                yield return new WaitForSeconds(UnityEngine.Random.Range(2, 6));
                isAbleToMeow = true;

        }
        IEnumerator GrowlRandomlyAfterDelay()
        {
            if (growling == null || growling.Length < 1) yield break;
            
                isAbleToGrowl = false;
                PlayRandomGrowlRpc(UnityEngine.Random.Range(0, growling.Length));
                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
                isAbleToGrowl = true;

        }
        IEnumerator PurrRandomlyAfterDelay()
        {
            if (purring == null || purring.Length < 1) yield break;
            
                isAbleToPurr = false;
                PlayRandomPurrRpc(UnityEngine.Random.Range(0, purring.Length));
                yield return new WaitForSeconds(UnityEngine.Random.Range(4, 10));
                isAbleToPurr = true;

        }
        private bool TargetClosestPlayerInAnyCase()
        {
            // The shared mostOptimalDistance is reset, so players 2000 units or more away are
            // never chosen. The scan covers the first connectedPlayersAmount + 1 entries of
            // allPlayerScripts.
            mostOptimalDistance = 2000f;
            targetPlayer = null;
            for (int i = 0; i < StartOfRound.Instance.connectedPlayersAmount + 1; i++)
            {
                tempDist = Vector3.Distance(transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
                // Unlike TargetClosestNotGalnenixPlayer, this skips no dead or untargetable players.
                // It ignores only the one hard-coded playerSteamId, so a target is found whenever
                // any other slot exists.
                if (tempDist < mostOptimalDistance && StartOfRound.Instance.allPlayerScripts[i].playerSteamId != 76561198052046876)
                {
                    mostOptimalDistance = tempDist;
                    targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
                }
            }
            if (targetPlayer == null) return false;
            return true;
        }
        /// <summary>
        /// Tries a line-of-sight target first. If none is found, it takes any targetable player
        /// without sight and shrinks the range to senseRange. Example: with (50, 1), an unseen
        /// player 5 units away returns false and a seen one 30 units away returns true.
        /// targetPlayer stays set even when the result is false.
        /// </summary>
        private bool FoundClosestPlayerInRange(float range, float senseRange)
        {
            TargetClosestNotGalnenixPlayer(1.5f, true);
            if (targetPlayer == null)
            {
                TargetClosestNotGalnenixPlayer(1.5f, false, 70f, false, true);
                range = senseRange;
            }
            return targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < range;
        }

        /// <summary>
        /// Picks the nearest targetable player other than the hard-coded playerSteamId. When asked,
        /// it skips players whose path check fails or who are out of a 40-range sight check from
        /// their gameplay camera.
        /// </summary>
        public bool TargetClosestNotGalnenixPlayer(float bufferDistance = 1.5f, bool requireLineOfSight = false, float viewWidth = 70f, bool requirePath = false, bool checkForMineshaftStartTile = true)
        {
            mostOptimalDistance = 2000f;
            PlayerControllerB previousTarget = targetPlayer;
            targetPlayer = null;
            for (int i = 0; i < StartOfRound.Instance.connectedPlayersAmount + 1; i++)
            {
                if (!PlayerIsTargetable(StartOfRound.Instance.allPlayerScripts[i], false, false, checkForMineshaftStartTile) || StartOfRound.Instance.allPlayerScripts[i].playerSteamId == 76561198052046876)
                {
                    continue;
                }
                if (requirePath && PathIsIntersectedByLineOfSight(StartOfRound.Instance.allPlayerScripts[i].transform.position, false, false))
                {
                    continue;
                }
                if (requireLineOfSight && !base.CheckLineOfSightForPosition(StartOfRound.Instance.allPlayerScripts[i].gameplayCamera.transform.position, viewWidth, 40, -1f, null))
                {
                    continue;
                }
                tempDist = Vector3.Distance(transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
                if (tempDist < mostOptimalDistance)
                {
                    mostOptimalDistance = tempDist;
                    targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
                }
            }
            // Keeps the previous target when the new best distance is within bufferDistance of it.
            // Example: previous target at 10.0 and new closest at 9.0 give a difference of 1.0,
            // which is below 1.5, so the previous target stays.
            if (targetPlayer != null && bufferDistance > 0f && previousTarget != null && Mathf.Abs(mostOptimalDistance - Vector3.Distance(transform.position, previousTarget.transform.position)) < bufferDistance)
            {
                targetPlayer = previousTarget;
            }
            return targetPlayer != null;
        }

        /// <summary>
        /// Runs on every peer. Each compares its own local player to the enemy, so only players
        /// within distance get the fear jump.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        void JumpToFearLevelWithDistanceRpc(float distance, float fearLevel)
        {
            if (Vector3.Distance(GameNetworkManager.Instance.localPlayerController.transform.position, base.transform.position) < distance)
                GameNetworkManager.Instance.localPlayerController.JumpToFearLevel(fearLevel);
        }
        [Rpc(SendTo.Everyone)]
        void PlayRandomGrowlRpc(int index)
        {
            // Every peer plays the same index chosen on the server. Peers whose camera is within
            // 10 units also get a long screen shake.
            creatureVoice.PlayOneShot(growling?[index]);
            if (Vector3.Distance(GameNetworkManager.Instance.localPlayerController.gameplayCamera.transform.position, base.transform.position) < 10)
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Long);

        }
        [Rpc(SendTo.Everyone)]
        void PlayRandomMeowRpc(int index)
        {
            creatureVoice.PlayOneShot(meowAudio?[index]);
        }
        [Rpc(SendTo.Everyone)]
        void PlayRandomPurrRpc(int index)
        {
            creatureVoice.PlayOneShot(purring?[index]);
        }
        /// <summary>
        /// isBool selects SetBool with boolValue. Otherwise the trigger is set and boolValue is
        /// ignored.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        void SetAnimRpc(bool isBool, int anim, bool boolValue)
        {
            if (isBool) creatureAnimator.SetBool(anim, boolValue);
            else
                creatureAnimator.SetTrigger(anim);
        }

   
    }
}
