/*
 * Checks tree breaking by vehicles in a fresh host scene per test. The constructor spawns the
 * ElrodorNetwork prefab and places trees around the trigger, which sits at the origin. It
 * registers them all with a PumaAI and sets up a car at (0,0,-3) moving at 10 along +z. Hits are
 * delivered as OnTriggerEnter messages. Breaks are judged by destroyed objects, cloned particle
 * audio, camera shakes, the puma's known trees and the car's obstacle list.
 */
using System.Linq;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace CyvaTix.Tests;

public class TreeTests
{
    readonly HostGame host = LoadedPlugin.NewHost();
    readonly TreeCollider trigger = new GameObject("TreeCollider").AddComponent<TreeCollider>();
    readonly VehicleController car;
    readonly GameObject[] nearTrees;
    readonly GameObject[] farAndOther;
    readonly PumaAI puma = new GameObject("Puma").AddComponent<PumaAI>();

    public TreeTests()
    {
        Scene.Spawn<ElrodorNetwork>(Plugin.elrodorNetworkObject);
        // Layer-25 objects at distances 2 and 4 should break. The one at 9 and the layer-0 object
        // at 1 should survive.
        nearTrees = new[] { Thing(new Vector3(2, 0, 0), 25), Thing(new Vector3(0, 0, 4), 25) };
        farAndOther = new[] { Thing(new Vector3(0, 0, 9), 25), Thing(new Vector3(1, 0, 0), 0) };
        puma.knownTrees.AddRange(nearTrees.Concat(farAndOther));
        var carObject = new GameObject("Car");
        carObject.AddComponent<NetworkObject>();
        carObject.AddComponent<Collider>();
        car = carObject.AddComponent<VehicleController>();
        car.mainRigidbody = carObject.AddComponent<Rigidbody>();
        car.mainRigidbody.position = new Vector3(0, 0, -3);
        car.averageVelocity = new Vector3(0, 0, 10);
    }

    static GameObject Thing(Vector3 position, int layer)
    {
        var go = new GameObject("Tree") { layer = layer };
        go.transform.position = position;
        go.AddComponent<Collider>();
        return go;
    }

    void CarHitsTrigger() => trigger.gameObject.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());

    AudioSource[] Breaks(GameObject particle) =>
        Resources.FindObjectsOfTypeAll<AudioSource>().Where(s => s.name == particle.name + "(Clone)").ToArray();

    [Fact]
    public void AFastOwnedVehicleBreaksTheTreesAroundTheCollider()
    {
        CarHitsTrigger();

        // Destroyed objects compare equal to null only through Unity's overloaded ==, so
        // Assert.Null would not see them.
        Assert.All(nearTrees, t => Assert.True(t == null));
        Assert.All(farAndOther, t => Assert.True(t != null));
        var breaks = Breaks(Plugin.treeParticle1);
        Assert.Equal(2, breaks.Length);
        Assert.All(breaks, b => Assert.True(b.isPlaying && (b.clip == host.roundManager.breakTreeAudio1 || b.clip == host.roundManager.breakTreeAudio2)));
        // One effect per broken tree, each placed 1 unit above it, in the order the trees are
        // listed.
        Assert.Equal(new[] { new Vector3(2, 1, 0), new Vector3(0, 1, 4) }, breaks.Select(b => b.transform.position));
        Assert.Equal(new[] { ScreenShakeType.Big }, host.hud.cameraShakes);
        Assert.Equal(farAndOther, puma.knownTrees);
        Assert.Equal(new[] { CarObstacleType.TreeBranch }, car.obstaclesHit);
    }

    [Fact]
    public void ABreakSentByAnotherPlayerBreaksTheSameTreesHereButNotOneOfOurOwn()
    {
        host.startOfRound.audioListener.transform.position = new Vector3(0, 0, 20);
        // A break naming player 0 as its sender leaves the trees standing, while one naming player
        // 2 breaks them, with treeParticle2 effects and a small shake.
        ElrodorNetwork.Instance.BreakSpecialTreeRpc(1, Vector3.zero, (int)host.players[0].playerClientId);
        Assert.All(nearTrees, t => Assert.True(t != null));

        ElrodorNetwork.Instance.BreakSpecialTreeRpc(1, Vector3.zero, (int)host.players[2].playerClientId);

        Assert.All(nearTrees, t => Assert.True(t == null));
        Assert.Equal(2, Breaks(Plugin.treeParticle2).Length);
        Assert.Equal(new[] { ScreenShakeType.Small }, host.hud.cameraShakes);
    }

    [Fact]
    public void SlowTurnedAwayOrForeignVehiclesBreakNothing()
    {
        // A speed of 5 along +z, a velocity of -10 away from the trigger, and an owner id of 2
        // each break nothing, record no obstacle and cause no shake.
        car.averageVelocity = new Vector3(0, 0, 5);
        CarHitsTrigger();
        car.averageVelocity = new Vector3(0, 0, -10);
        CarHitsTrigger();
        car.averageVelocity = new Vector3(0, 0, 10);
        car.GetComponent<NetworkObject>().OwnerClientId = 2;
        CarHitsTrigger();

        Assert.All(nearTrees, t => Assert.True(t != null));
        Assert.Empty(car.obstaclesHit);
        Assert.Empty(host.hud.cameraShakes);
    }
}
