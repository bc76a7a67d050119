/*
 * Tests the deposit machine and the returnable items it accepts, calling the plug-in's components
 * directly on a host from LoadedPlugin.NewHost. xUnit creates a new instance of each test class
 * for every test, so the field initialisers and the constructor give each test its own host, save
 * and spawned objects. No state carries over from one test to the next.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace CyvaTix.Tests;

public class DepositTests
{
    readonly HostGame host = LoadedPlugin.NewHost();
    readonly DepositMachine machine;

    public DepositTests()
    {
        // The assertions later read the capacity back through ES3.Load under this same save name,
        // so the two names must match.
        Scene.FreshSave(host, "DepositTest");
        host.terminal.gameObject.SetActive(true);
        machine = Scene.Spawn<DepositMachine>(Plugin.companyDeposit);
    }

    /// <summary>
    /// Spawns a bottle from the maxbull bottle item's prefab and puts it in player 1's hands.
    /// Player 1 is the depositor in most calls here.
    /// </summary>
    DepositableItem HeldBottle()
    {
        var bottle = Scene.Spawn<DepositableItem>(Plugin.maxbullBottle.spawnPrefab);
        Scene.Hold(host.players[1], bottle);
        return bottle;
    }

    [Fact]
    public void DepositingAReturnableItemPaysForItAndTakesIt()
    {
        var bottle = HeldBottle();

        machine.DepositCurrentItem(host.players[1]);

        // One bottle pays 50 credits, the same amount that replaces [AMOUNT] in the monitor
        // sentence checked below.
        Assert.Equal(50, host.terminal.groupCredits);
        Assert.Equal(1, machine.capacity.Value);
        Assert.Contains(machine.monitorText.text, machine.possibleSentences.Select(s => s.Replace("[AMOUNT]", "50")));
        Assert.Equal(new[] { machine.clips[0] }, machine.audioSource.playedOneShots);
        // The overloaded == on UnityEngine.Object makes the destroyed bottle compare equal to
        // null, which shows the deposit consumed it.
        Assert.True(bottle == null);
        Assert.Null(host.players[1].currentlyHeldObjectServer);
        // The new capacity is also written into the save under this key.
        Assert.Equal(1, ES3.Load<int>("DepositMachineCapacity", "DepositTest"));
    }

    [Fact]
    public void OtherItemsAnEmptyHandAndAFullMachineAreTurnedAway()
    {
        Scene.Hold(host.players[1], Scene.Spawn<GrabbableObject>(Plugin.maxplaierCup.spawnPrefab));
        // Player 1 holds a cup, which is not depositable, and player 2 holds nothing. Both calls
        // must show the same tip and leave the count at 0.
        machine.DepositCurrentItem(host.players[1]);
        machine.DepositCurrentItem(host.players[2]);

        Assert.Equal(2, host.hud.tips.Count(t => t == "Company Deposit: Please insert depositable item"));
        Assert.Equal(0, machine.capacity.Value);

        // Fills the machine one bottle at a time, and the empty trigger must stay off until the
        // last deposit. The final check of 10 * 50 = 500 credits holds only if maxCapacity is 10
        // and the refused bottle pays nothing.
        for (var i = 0; i < machine.maxCapacity; i++)
        {
            Assert.False(machine.emptyTrigger.interactable);
            HeldBottle();
            machine.DepositCurrentItem(host.players[1]);
        }
        Assert.True(machine.emptyTrigger.interactable);
        var bottle = HeldBottle();

        machine.DepositCurrentItem(host.players[1]);

        // A full machine refuses with a red message, plays clip 1 and leaves the bottle in the
        // player's hand.
        Assert.StartsWith("<color=#880808>Depositor is full.</color>", machine.monitorText.text);
        Assert.Same(machine.clips[1], machine.audioSource.playedOneShots.Last());
        Assert.Same(bottle, host.players[1].currentlyHeldObjectServer);
        Assert.Equal(10 * 50, host.terminal.groupCredits);
    }

    [Fact]
    public void EmptyingSpawnsATrashBagResetsTheCountAndOpensTheHatch()
    {
        machine.capacity.Value = machine.maxCapacity;
        // Captured before emptying so this same collider can be watched being switched off and
        // back on.
        var collider = machine.shipObj.placeObjectCollider;

        machine.EmptyDeposit(host.players[2]);

        // The spawned trash bag is expected to be the first child of the ship's elevator
        // transform.
        var bag = host.startOfRound.elevatorTransform.GetChild(0);
        Assert.Equal(Plugin.trash.spawnPrefab.name + "(Clone)", bag.name);
        Assert.Equal(machine.bagSpawnPos.position, bag.position);
        Assert.Equal(0, machine.capacity.Value);
        Assert.Equal(0, ES3.Load<int>("DepositMachineCapacity", "DepositTest"));
        Assert.False(machine.emptyTrigger.interactable);
        Assert.Equal("Thank you <color=#0DA2FF>Player2</color> for emptying the Company Depositor", machine.monitorText.text);
        Assert.Same(machine.clips[1], machine.audioSource.playedOneShots.Single());
        Assert.True(machine.animator.GetBool("OpenHatch"));
        Assert.False(collider.enabled);

        // Timing: the collider is back within 0.5 seconds, and the hatch is closed again by 0.5 +
        // 3.5 = 4 seconds in all.
        Engine.Advance(0.5f);
        Assert.True(collider.enabled);
        Engine.Advance(3.5f);
        Assert.False(machine.animator.GetBool("OpenHatch"));
    }
}

public class ReturnableItemTests
{
    readonly HostGame host = LoadedPlugin.NewHost();
    /// <summary>
    /// Each test gets a fresh bottle that no player is holding.
    /// </summary>
    readonly DepositableItem bottle = Scene.Spawn<DepositableItem>(Plugin.maxbullBottle.spawnPrefab);

    /// <summary>
    /// Reads the mesh on the item's Model child, which shows its wear level.
    /// </summary>
    Mesh ShownMesh(DepositableItem item) => item.transform.Find("Model").GetComponent<MeshFilter>().mesh;

    [Fact]
    public void DropsOutsideTheShipWearItDownAndTheSaveKeepsTheWear()
    {
        Assert.Equal("Kaucja: $50", bottle.scanNode.subText);

        Scene.Hold(host.players[0], bottle);
        Scene.Drop(host.players[0], bottle);

        // One drop outside the ship takes hp from 3, the undamaged value asserted in the next
        // test, down to 2. The save data is that hp.
        Assert.Equal(2, bottle.GetItemDataToSave());
        Assert.Same(bottle.damageLevels[2].meshes[0], ShownMesh(bottle));

        var loaded = Scene.Spawn<DepositableItem>(Plugin.maxbullBottle.spawnPrefab);
        loaded.LoadItemSaveData(bottle.GetItemDataToSave());

        Assert.Equal(2, loaded.hp);
        Assert.Same(loaded.damageLevels[2].meshes[0], ShownMesh(loaded));
    }

    [Fact]
    public void DropsInsideTheShipOrWithoutAHolderDoNoHarm()
    {
        // A ground hit with no holder, then a drop by a player flagged as inside the ship, must
        // leave hp at 3 and show no wear mesh.
        bottle.OnHitGround();
        host.players[0].isInHangarShipRoom = true;
        Scene.Hold(host.players[0], bottle);
        Scene.Drop(host.players[0], bottle);

        Assert.Equal(3, bottle.hp);
        Assert.Null(ShownMesh(bottle));
    }

    [Fact]
    public void AWornOutItemBreaksWhenDroppedButNotWhileHeld()
    {
        var held = Scene.Spawn<DepositableItem>(Plugin.maxbullCan.spawnPrefab);
        Scene.Hold(host.players[1], held);
        held.DamageItemRpc(-1);
        // Save data 0 leaves the bottle worn out. The can, damaged while player 1 holds it, must
        // survive because it is never dropped.
        bottle.LoadItemSaveData(0);
        Scene.Hold(host.players[0], bottle);

        Scene.Drop(host.players[0], bottle);

        Assert.True(bottle == null);
        Assert.True(held != null);
        // The break effect is cloned into the round's map props container and named after the
        // item's prefab plus Destruction.
        var effect = host.roundManager.mapPropsContainer.transform.GetChild(0);
        Assert.Equal(Plugin.maxbullBottle.spawnPrefab.name + "Destruction(Clone)", effect.name);
    }
}
