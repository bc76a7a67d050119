/*
 * Builds the moon's scene components by hand in a fresh host scene and checks what they do. Each
 * component starts on an inactive GameObject whose fields are filled before SetActive(true). The
 * windows event is driven one hour tick at a time, with Engine.Advance moving time between steps.
 * It is judged by the clips played, the window material, the HUD alert triggers and the spawned
 * enemies. RandomEntrance is spawned as a network object and checked with AssertSelected, both
 * when the server is alone and after client calls. Shorter tests cover MeshVariantSync picking a
 * variant on spawn and the boombox toggle.
 */
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace CyvaTix.Tests;

public class MoonPartTests
{
    readonly HostGame host = LoadedPlugin.NewHost();

    /// <summary>
    /// Unity does not run Awake or OnEnable on a component of an inactive object, so callers can
    /// set its fields first and then activate it.
    /// </summary>
    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    WindowsManager Windows(bool withWindows = true)
    {
        // Destroys Masked enemy types left from earlier tests, so only the one built below exists
        // when the component activates.
        foreach (var old in Resources.FindObjectsOfTypeAll<EnemyType>().Where(e => e.enemyName == "Masked")) Object.Destroy(old);
        var prefab = new GameObject("Masked");
        prefab.AddComponent<NetworkObject>();
        prefab.AddComponent<EnemyAI>();
        var maskedType = new EnemyType { enemyName = "Masked", enemyPrefab = prefab };
        var windows = Inactive<WindowsManager>("Windows");
        // With withWindows false, windowContainer stays unset; the second test uses this case.
        if (withWindows)
        {
            windows.windowContainer = new GameObject("WindowContainer").transform;
            foreach (var name in new[] { "Window1", "Window2" }) Scene.Child(windows.windowContainer.gameObject, name).AddComponent<MeshRenderer>();
        }
        windows.lightTexture = new Material { name = "Lit" };
        windows.disabledTexture = new Material { name = "Dark" };
        (windows.lightSequenceClip, windows.lightEnableClip, windows.warningSound, windows.preWarningSound) =
            (Clip("Sequence"), Clip("Enable"), Clip("Warning"), Clip("PreWarning"));
        windows.mainSource = windows.gameObject.AddComponent<AudioSource>();
        windows.WarningUI = new GameObject("WarningUI");
        windows.WarningUI.AddComponent<Animator>();
        // Spawn points at x 10, yaw 90 and x 20, yaw 180; the first test expects one Masked at
        // each, with that pose, in this order.
        foreach (var (x, yaw) in new[] { (10f, 90f), (20f, 180f) })
        {
            var spawn = new GameObject("MaskSpawn").transform;
            spawn.SetPositionAndRotation(new Vector3(x, 0, 0), Quaternion.Euler(0, yaw, 0));
            windows.maskSpawns.Add(spawn);
        }
        windows.gameObject.SetActive(true);
        return windows;
    }

    void HourChanges(float dayTime)
    {
        host.timeOfDay.currentDayTime = dayTime;
        host.timeOfDay.onHourChanged.Invoke();
    }

    [Fact]
    public void EveningEventWarnsFlickersAndSendsTheMasked()
    {
        var windows = Windows();
        var played = windows.mainSource.playedOneShots;
        var window = windows.windowContainer.GetComponentInChildren<MeshRenderer>();
        var alert = host.hud.HUDContainer.transform.GetChild(0).GetComponent<Animator>();

        // Across the ticks at 700, 720 and 800, only one preWarningSound is played.
        HourChanges(700);
        HourChanges(720);
        HourChanges(800);
        Assert.Equal(new[] { windows.preWarningSound }, played);

        // At the 900 tick the lights flicker once and the window is lit. It is dark 0.1 s later
        // and lit again at 1.3 s, by which time the sequence and enable clips have followed the
        // pre-warning.
        HourChanges(900);
        Assert.Equal(1, host.roundManager.lightsFlickered);
        Assert.Same(windows.lightTexture, window.sharedMaterials.Single());
        Engine.Advance(0.1f);
        Assert.Same(windows.disabledTexture, window.sharedMaterials.Single());
        Engine.Advance(1.2f);
        Assert.Same(windows.lightTexture, window.sharedMaterials.Single());
        Assert.Equal(new[] { windows.preWarningSound, windows.lightSequenceClip, windows.lightEnableClip }, played);
        // At 2.0 s the warning sound plays, but the HUD alert triggers only at 3.0 s.
        Engine.Advance(0.7f);
        Assert.Same(windows.warningSound, played.Last());
        Assert.Empty(alert.triggers);
        Engine.Advance(1f);
        Assert.Equal(new[] { Animator.StringToHash("Alert") }, alert.triggers);
        // No Masked exist at 16.9 s. After 17.0 s, a 1000 tick and 20 s more, both have spawned,
        // and lightsFlickered still reads 1.
        Engine.Advance(13.9f);
        Assert.Empty(host.roundManager.SpawnedEnemies);
        Engine.Advance(0.1f);
        HourChanges(1000);
        Engine.Advance(20f);

        var masked = host.roundManager.SpawnedEnemies;
        Assert.Equal(new[] { new Vector3(10, 0, 0), new Vector3(20, 0, 0) }, masked.Select(m => m.transform.position));
        // Yaw is rounded because Euler angles come back as floats only near 90 and 180.
        Assert.Equal(new[] { 90f, 180f }, masked.Select(m => (float)System.Math.Round(m.transform.eulerAngles.y)));
        Assert.Equal(1, host.roundManager.lightsFlickered);
    }

    [Fact]
    public void EveningEventNeedsWindowsAndLeavesNoWarningUIBehind()
    {
        // Setting up Windows adds one child to the HUD container, and the test expects it gone
        // once the component is destroyed.
        var windows = Windows(withWindows: false);
        Assert.Equal(1, host.hud.HUDContainer.transform.childCount);

        // The 950 tick still plays the pre-warning, but with no window container nothing else
        // follows, not even after 20 s.
        HourChanges(950);
        Engine.Advance(20f);
        Object.Destroy(windows.gameObject);
        HourChanges(1000);

        Assert.Equal(new[] { windows.preWarningSound }, windows.mainSource.playedOneShots);
        Assert.Empty(host.roundManager.SpawnedEnemies);
        Assert.Equal(0, host.hud.HUDContainer.transform.childCount);
    }

    /// <summary>
    /// Connector i sits at x = 10·i with yaw 30·i, so yaw is always 3·x; for example, connector 2
    /// is at x 20, yaw 60. AssertSelected uses this to check that an entrance took its connector's
    /// rotation as well as its position. Entrances start at the origin.
    /// </summary>
    static RandomEntrance Entrances(int connectorCount, int entranceCount)
    {
        var entrances = Inactive<RandomEntrance>("Entrances");
        entrances.gameObject.AddComponent<NetworkObject>();
        entrances.pointerMat = new Material { name = "Pointer" };
        for (var i = 0; i < connectorCount; i++)
        {
            var connector = new GameObject("Connector" + i).transform;
            connector.SetPositionAndRotation(new Vector3(i * 10, 0, 0), Quaternion.Euler(0, i * 30, 0));
            entrances.entranceConnectors.Add(new SelectableConnector
            {
                connectorTransform = connector,
                connectorBlocker = new GameObject("Blocker" + i),
                connectorPointer = new GameObject("Pointer" + i).AddComponent<MeshRenderer>()
            });
        }
        for (var i = 0; i < entranceCount; i++) entrances.selectableEntrances.Add(new GameObject("Entrance" + i).transform);
        entrances.gameObject.SetActive(true);
        return entrances;
    }

    static void AssertSelected(RandomEntrance entrances)
    {
        // A connector counts as chosen when its blocker is inactive. Chosen connectors show the
        // pointer material and the others have no materials; positions are compared sorted by x,
        // so assignment order does not matter.
        var chosen = entrances.entranceConnectors.Where(c => !c.connectorBlocker.activeSelf).ToList();
        Assert.Equal(entrances.selectableEntrances.Count, chosen.Count);
        Assert.All(chosen, c => Assert.Equal("Pointer", c.connectorPointer.sharedMaterials.Single().name));
        Assert.All(entrances.entranceConnectors.Except(chosen), c => Assert.Empty(c.connectorPointer.sharedMaterials));
        Assert.Equal(chosen.Select(c => c.connectorTransform.position).OrderBy(p => p.x),
            entrances.selectableEntrances.Select(e => e.position).OrderBy(p => p.x));
        Assert.All(entrances.selectableEntrances, e => Assert.Equal(e.position.x * 3, e.eulerAngles.y, 0.01));
    }

    [Fact]
    public void ServerAloneMovesEachEntranceToItsOwnConnector()
    {
        host.startOfRound.connectedPlayersAmount = 0;
        var entrances = Entrances(5, 3);

        entrances.GetComponent<NetworkObject>().Spawn();

        AssertSelected(entrances);

        // More entrances than connectors: each connector takes one, the last entrance stays put.
        var few = Entrances(2, 3);
        // Spawns on another task with a 5-second limit, so a selection that never ends fails the
        // test instead of hanging it.
        Assert.True(Task.Run(() => few.GetComponent<NetworkObject>().Spawn()).Wait(5000));
        Assert.All(few.entranceConnectors, c => Assert.False(c.connectorBlocker.activeSelf));
        Assert.Equal(new[] { 0f, 10f }, few.selectableEntrances.Take(2).Select(e => e.position.x).OrderBy(x => x));
        Assert.Equal(Vector3.zero, few.selectableEntrances[2].position);
    }

    [Fact]
    public void ServerWithClientsWaitsUntilEveryClientIsReady()
    {
        // Four-player host: after two ConnectClientRpc calls nothing is selected and entrances
        // stay at the origin, and the third call completes the selection.
        var entrances = Entrances(4, 2);
        entrances.GetComponent<NetworkObject>().Spawn();
        entrances.ConnectClientRpc();
        entrances.ConnectClientRpc();
        Assert.All(entrances.entranceConnectors, c => Assert.Empty(c.connectorPointer.sharedMaterials));
        Assert.All(entrances.selectableEntrances, e => Assert.Equal(Vector3.zero, e.position));

        entrances.ConnectClientRpc();

        AssertSelected(entrances);
    }

    [Fact]
    public void MeshVariantIsPickedOnSpawn()
    {
        var sync = Inactive<MeshVariantSync>("Variant");
        sync.gameObject.AddComponent<NetworkObject>();
        sync.renderer = sync.gameObject.AddComponent<MeshRenderer>();
        sync.filter = sync.gameObject.AddComponent<MeshFilter>();
        // Each variant has its own mesh, so the chosen one can be found by comparing meshes.
        sync.variants = Enumerable.Range(0, 3).Select(i => new MatMesh { mats = new() { new Material() }, mesh = new Mesh() }).ToList();
        sync.gameObject.SetActive(true);

        sync.GetComponent<NetworkObject>().Spawn();

        var variant = Assert.Single(sync.variants, v => v.mesh == sync.filter.mesh);
        Assert.Equal(variant.mats, sync.renderer.sharedMaterials);
    }

    [Fact]
    public void BoomboxTogglesItsMusicWithANoise()
    {
        var boombox = new GameObject("Boombox").AddComponent<ElrodorBoomBox>();
        boombox.Boombox = boombox.gameObject.AddComponent<AudioSource>();

        // The first call starts playback and the second stops it, with one audible noise in total.
        boombox.SetBoombox();
        Assert.True(boombox.Boombox.isPlaying);
        boombox.SetBoombox();

        Assert.False(boombox.Boombox.isPlaying);
        Assert.Single(host.roundManager.audibleNoises);
    }
}
