// Stand-in for the host game's enemies (EnemyAI and the enemies the plug-in patches or finds):
// targeting by distance, line of sight by distance, searches and state switches in plain form.
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public AudioClip[] audioClips = new AudioClip[0];
}

public class AISearchRoutine
{
    public bool inProgress;
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public AudioSource creatureVoice;
    public AudioSource creatureSFX;
    public PlayerControllerB targetPlayer;
    public AISearchRoutine currentSearch;
    public Vector3 destination;
    public int currentBehaviourStateIndex;
    public bool isEnemyDead;
    public float mostOptimalDistance;
    public float tempDist;

    public virtual void DoAIInterval()
    {
    }

    public virtual void OnCollideWithPlayer(Collider other)
    {
    }

    public void SwitchToBehaviourState(int stateIndex)
    {
        // Only stores the index, while the game's version also sends the switch to the other
        // clients over the network.
        currentBehaviourStateIndex = stateIndex;
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        // startOfSearch is ignored and nothing moves, while the game's version runs a search
        // coroutine.
        currentSearch = newSearch ?? new AISearchRoutine();
        currentSearch.inProgress = true;
    }

    public void StopSearch(AISearchRoutine search, bool clear = true)
    {
        // clear is ignored, while the game's version also stops that search's coroutine.
        if (search != null) search.inProgress = false;
    }

    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        // Always returns true here, while the game's version, with checkForPath, returns false
        // when no path to the position exists.
        destination = position;
        if (agent != null) agent.destination = position;
        return true;
    }

    /// <summary>Sight is a matter of distance alone: the position is seen when it is within range.</summary>
    public bool CheckLineOfSightForPosition(Vector3 position, float width = 45f, int range = 60, float proximityAwareness = -1f, Transform overrideEye = null)
    {
        // width and proximityAwareness are ignored, so the view angle plays no part.
        return Vector3.Distance((overrideEye ?? transform).position, position) < range;
    }

    public bool PathIsIntersectedByLineOfSight(Vector3 targetPos, bool calculatePathDistance = false, bool avoidLineOfSight = true)
    {
        // Always false here, while the game's version works out a path to targetPos before
        // checking it.
        return false;
    }

    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool checkForMineshaftStartTile = false)
    {
        // overrideInsideFactoryCheck and checkForMineshaftStartTile are ignored, so only death
        // and, with cannotBeInShip, the ship room decide.
        return !playerScript.isPlayerDead && !(cannotBeInShip && playerScript.isInHangarShipRoom);
    }

    /// <summary>The closest targetable player; the previous target stays while within bufferDistance of the best.</summary>
    public bool TargetClosestPlayer(float bufferDistance = 1.5f, bool requireLineOfSight = false, float viewWidth = 70f)
    {
        mostOptimalDistance = 2000f;
        var previousTarget = targetPlayer;
        targetPlayer = null;
        for (var i = 0; i < StartOfRound.Instance.connectedPlayersAmount + 1; i++)
        {
            var player = StartOfRound.Instance.allPlayerScripts[i];
            if (!PlayerIsTargetable(player)) continue;
            if (requireLineOfSight && !CheckLineOfSightForPosition(player.gameplayCamera.transform.position, viewWidth, 40)) continue;
            tempDist = Vector3.Distance(transform.position, player.transform.position);
            if (tempDist < mostOptimalDistance)
            {
                mostOptimalDistance = tempDist;
                targetPlayer = player;
            }
        }
        if (targetPlayer != null && bufferDistance > 0f && previousTarget != null
            && Mathf.Abs(mostOptimalDistance - Vector3.Distance(transform.position, previousTarget.transform.position)) < bufferDistance)
        {
            targetPlayer = previousTarget;
        }
        return targetPlayer != null;
    }

    /// <summary>The living player whose collider touched this enemy, or null.</summary>
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        if (isEnemyDead || inKillAnimation) return null;
        // Any living player passes here, while the game's version also requires the local player.
        var player = other.GetComponent<PlayerControllerB>();
        return player == null || player.isPlayerDead ? null : player;
    }
}

public class ButlerEnemyAI : EnemyAI
{
    public GameObject knifePrefab;

    void Start()
    {
    }
}

public class MaskedPlayerEnemy : EnemyAI
{
    public SkinnedMeshRenderer rendererLOD0;
    public SkinnedMeshRenderer rendererLOD1;
    public SkinnedMeshRenderer rendererLOD2;
    public GameObject[] maskTypes = new GameObject[0];

    // The compiler names killAnimation's iterator class after its index among this class's
    // members, and the plug-in looks that class up as <killAnimation>d__119. These fields hold
    // the places of the game's members that the plug-in never touches.
    int unusedMember000, unusedMember001, unusedMember002, unusedMember003, unusedMember004, unusedMember005, unusedMember006, unusedMember007,
        unusedMember008, unusedMember009, unusedMember010, unusedMember011, unusedMember012, unusedMember013, unusedMember014, unusedMember015,
        unusedMember016, unusedMember017, unusedMember018, unusedMember019, unusedMember020, unusedMember021, unusedMember022, unusedMember023,
        unusedMember024, unusedMember025, unusedMember026, unusedMember027, unusedMember028, unusedMember029, unusedMember030, unusedMember031,
        unusedMember032, unusedMember033, unusedMember034, unusedMember035, unusedMember036, unusedMember037, unusedMember038, unusedMember039,
        unusedMember040, unusedMember041, unusedMember042, unusedMember043, unusedMember044, unusedMember045, unusedMember046, unusedMember047,
        unusedMember048, unusedMember049, unusedMember050, unusedMember051, unusedMember052, unusedMember053, unusedMember054, unusedMember055,
        unusedMember056, unusedMember057, unusedMember058, unusedMember059, unusedMember060, unusedMember061, unusedMember062, unusedMember063,
        unusedMember064, unusedMember065, unusedMember066, unusedMember067, unusedMember068, unusedMember069, unusedMember070, unusedMember071,
        unusedMember072, unusedMember073, unusedMember074, unusedMember075, unusedMember076, unusedMember077, unusedMember078, unusedMember079,
        unusedMember080, unusedMember081, unusedMember082, unusedMember083, unusedMember084, unusedMember085, unusedMember086, unusedMember087,
        unusedMember088, unusedMember089, unusedMember090, unusedMember091, unusedMember092, unusedMember093, unusedMember094, unusedMember095,
        unusedMember096, unusedMember097, unusedMember098, unusedMember099, unusedMember100, unusedMember101, unusedMember102, unusedMember103,
        unusedMember104, unusedMember105, unusedMember106, unusedMember107, unusedMember108, unusedMember109, unusedMember110, unusedMember111,
        unusedMember112, unusedMember113;

    void Start()
    {
    }

    /// <summary>The two kill sounds that the plug-in swaps on its moon.</summary>
    public IEnumerator killAnimation()
    {
        creatureSFX.PlayOneShot(enemyType.audioClips[0]);
        yield return new WaitForSeconds(0.5f);
        creatureSFX.PlayOneShot(enemyType.audioClips[2]);
    }
}

public class PumaAI : EnemyAI
{
    public List<GameObject> knownTrees = new List<GameObject>();

    public void RemoveTree(GameObject tree)
    {
        knownTrees.Remove(tree);
    }
}

public class RandomPeriodicAudioPlayer : MonoBehaviour
{
    public AudioClip[] randomClips = new AudioClip[0];
    public float audioMaxInterval;
    public float audioChancePercent;
}
