// Stand-in for the host game's round, level, HUD, menu and network-manager classes (global
// namespace): the fields the plug-in reads and the calls it hooks or makes, in plain form.
// The calls that the plug-in's patches hook are declared here, on the patched class itself.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Video;

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;

    public SpawnableItemWithRarity(Item spawnableItem, int rarity)
    {
        this.spawnableItem = spawnableItem;
        this.rarity = rarity;
    }
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;

    public SpawnableEnemyWithRarity(EnemyType enemyType, int rarity)
    {
        this.enemyType = enemyType;
        this.rarity = rarity;
    }
}

public class SpecialEnemyRarity
{
    public EnemyType overrideEnemy;
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public List<SpawnableItemWithRarity> spawnableScrap = new List<SpawnableItemWithRarity>();
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public SpecialEnemyRarity specialEnemyRarity = new SpecialEnemyRarity();
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public SelectableLevel[] levels = new SelectableLevel[0];
    public SelectableLevel currentLevel;
    public AllItemsList allItemsList;
    public UnlockablesList unlockablesList;
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public int connectedPlayersAmount;
    public bool allPlayersDead;
    public bool inShipPhase = true;
    public bool hangarDoorsClosed;
    public Transform elevatorTransform;
    public AudioListener audioListener;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public SelectableLevel currentLevel;
    public System.Random AnomalyRandom = new System.Random(0);
    /// <summary>Whether today's scrap is all one item; the host decides it.</summary>
    public bool singleItemDay;
    public Collider[] tempColliderResults = new Collider[20];
    public AudioClip breakTreeAudio1;
    public AudioClip breakTreeAudio2;
    public GameObject mapPropsContainer;
    public readonly List<GrabbableObject> spawnedScrap = new List<GrabbableObject>();
    public readonly List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public readonly List<Vector3> audibleNoises = new List<Vector3>();
    public int lightsFlickered;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// On a single-item day, picks one scrap entry with AnomalyRandom and spawns that item. The pick
    /// is the method's local 2, stored straight from the call (the plug-in's transpiler relies on it).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
        List<SpawnableItemWithRarity> scrap = currentLevel.spawnableScrap;
        Transform container = mapPropsContainer.transform;
        if (!singleItemDay) return;
        // Nothing spawns here unless singleItemDay, and then only one item, while the game's
        // version spawns scrap across the level every day.
        int singleItemIndex = AnomalyRandom.Next(0, scrap.Count);
        GameObject spawned = Instantiate(scrap[singleItemIndex].spawnableItem.spawnPrefab, container.position, Quaternion.identity, container);
        spawned.GetComponent<NetworkObject>().Spawn();
        spawnedScrap.Add(spawned.GetComponent<GrabbableObject>());
    }

    public void SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        // enemyNumber is ignored and enemyType must be set, while the game's version takes the
        // level's enemy by that number when enemyType is null.
        var enemy = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.Euler(0f, yRot, 0f));
        enemy.GetComponent<NetworkObject>().Spawn(true);
        SpawnedEnemies.Add(enemy.GetComponent<EnemyAI>());
    }

    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f, int timesPlayedInOneSpot = 0,
        bool noiseIsInsideClosedShip = false, int noiseID = 0)
    {
        // Only records the position, while the game's version alerts listeners within noiseRange.
        audibleNoises.Add(noisePosition);
    }

    public void FlickerLights(bool flickerFlashlights = false, bool disableFlashlights = false)
    {
        // Counts calls, and no lights change.
        lightsFlickered++;
    }
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;

    public float currentDayTime;
    public UnityEvent onHourChanged = new UnityEvent();

    void Awake()
    {
        Instance = this;
    }
}

public enum ScreenShakeType
{
    Big,
    Small,
    Long
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    public GameObject HUDContainer;
    /// <summary>Every tip shown, as "header: body".</summary>
    public readonly List<string> tips = new List<string>();
    public readonly List<ScreenShakeType> cameraShakes = new List<ScreenShakeType>();

    void Awake()
    {
        Instance = this;
    }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        // Records the text instead of showing it on the HUD.
        tips.Add(headerText + ": " + bodyText);
    }

    public void ShakeCamera(ScreenShakeType shakeType)
    {
        cameraShakes.Add(shakeType);
    }
}

public class SoundManager : NetworkBehaviour
{
    public static SoundManager Instance;

    public AudioMixer diageticMixer;

    void Awake()
    {
        Instance = this;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public string currentSaveFileName = "StandInSave";
    public PlayerControllerB localPlayerController;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameValues()
    {
    }
}

public class MenuManager : MonoBehaviour
{
    public AudioClip menuMusic;
    public GameObject menuButtons;
    public TMP_Text versionNumberText;
    public GameObject loadingScreen;

    /// <summary>Plays the menu's track on the menu's own audio source.</summary>
    void Start()
    {
        var source = GetComponent<AudioSource>();
        if (source == null) return;
        source.clip = menuMusic;
        source.Play();
    }
}

public class TVScript : NetworkBehaviour
{
    public VideoClip[] tvClips = new VideoClip[0];
    public AudioClip[] tvAudioClips = new AudioClip[0];

    void OnEnable()
    {
    }
}

public enum CarObstacleType
{
    TreeBranch
}

public class VehicleController : NetworkBehaviour
{
    public Vector3 averageVelocity;
    public Rigidbody mainRigidbody;
    public readonly List<CarObstacleType> obstaclesHit = new List<CarObstacleType>();

    public void CarReactToObstacle(Vector3 vel, Vector3 position, Vector3 impulse, CarObstacleType type, float obstacleSize = 1f,
        EnemyAI enemyScript = null, bool dealDamage = true)
    {
        // Records the type only, and no force or damage is applied.
        obstaclesHit.Add(type);
    }
}
