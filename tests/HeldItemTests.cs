/*
 * Exercises two held items, each test in a fresh host, since xUnit builds a new class instance,
 * and so new field values, for every test method. The phone tests equip the phone in player 0's
 * first slot. They drive it with ItemActivate and ItemInteractLeftRight, then read its screen and
 * the one-shot clips its audio source recorded. The cap tests pocket caps into chosen slots and
 * inspect the head model under that player's HeadPoint.
 */
using System.Linq;
using StandIn;
using Xunit;

namespace CyvaTix.Tests;

public class JayPhoneTests
{
    readonly HostGame host = LoadedPlugin.NewHost();
    readonly JayPhoneItem phone = Scene.Spawn<JayPhoneItem>(Plugin.jayPhone.spawnPrefab);

    /// <summary>
    /// Read anew on each use, so assertions see whatever material sits in slot 0 at that moment.
    /// </summary>
    UnityEngine.Material Screen => phone.mesh.materials[0];

    [Fact]
    public void UseTogglesTheScreen()
    {
        Scene.Hold(host.players[0], phone);
        Assert.True(host.players[0].equippedUsableItemQE);

        phone.ItemActivate(true);
        Assert.Same(phone.pageMaterials[0], Screen);
        phone.ItemActivate(true);

        Assert.Same(phone.disabledMaterial, Screen);
        Assert.Equal(new[] { phone.enableClip, phone.disableClip }, phone.phoneAudioSource.playedOneShots);
    }

    [Fact]
    public void PagesWrapAroundBothEndsAndOnlyShowWhileOn()
    {
        Scene.Hold(host.players[0], phone);
        phone.ItemActivate(true);

        // Left from page 0 wraps to index 2, and right from 2 wraps back to 0, so these two swaps
        // account for the two swapArtClip plays.
        phone.ItemInteractLeftRight(false);
        Assert.Same(phone.pageMaterials[2], Screen);
        Assert.True(phone.isBeingUsed);
        phone.ItemInteractLeftRight(true);
        Assert.Same(phone.pageMaterials[0], Screen);
        Assert.Equal(2, phone.phoneAudioSource.playedOneShots.Count(c => c == phone.swapArtClip));

        // While off, a right swap changes no screen and plays no clip, yet the next activation
        // shows page 1, so the page index still moved.
        phone.ItemActivate(true);
        phone.ItemInteractLeftRight(true);
        Assert.Same(phone.disabledMaterial, Screen);
        Assert.False(phone.isBeingUsed);
        Assert.Equal(2, phone.phoneAudioSource.playedOneShots.Count(c => c == phone.swapArtClip));
        phone.ItemActivate(true);
        Assert.Same(phone.pageMaterials[1], Screen);
    }

    [Fact]
    public void AnEmptyBatteryOrADropTurnsItOff()
    {
        Scene.Hold(host.players[0], phone);
        phone.ItemActivate(true);
        phone.UseUpBatteries();
        Assert.Same(phone.disabledMaterial, Screen);
        Assert.Single(host.roundManager.audibleNoises);

        // Activated again before the drop, so the drop itself must leave the screen disabled and
        // clear both the Q/E flag and isBeingUsed.
        phone.ItemActivate(true);
        Scene.Drop(host.players[0], phone);

        Assert.Same(phone.disabledMaterial, Screen);
        Assert.False(host.players[0].equippedUsableItemQE);
        Assert.False(phone.isBeingUsed);
    }
}

public class MaxplaierCapTests
{
    readonly HostGame host = LoadedPlugin.NewHost();

    UnityEngine.Transform HeadPoint(int player) => host.players[player].headCostumeContainer.parent.Find("HeadPoint");

    /// <summary>
    /// Fills the slot and the holder before PocketItem, as the game's pocketing does.
    /// </summary>
    MaxplaierCapItem PocketedCap(int player, int slot)
    {
        var cap = Scene.Spawn<MaxplaierCapItem>(Plugin.maxplaierCap.spawnPrefab);
        host.players[player].ItemSlots[slot] = cap;
        cap.playerHeldBy = host.players[player];
        cap.PocketItem();
        return cap;
    }

    [Fact]
    public void APocketedCapSitsOnTheHoldersHead()
    {
        PocketedCap(1, 0);

        var model = HeadPoint(1).GetChild(0);
        // Unity names instantiated copies with a "(Clone)" suffix.
        Assert.Equal(Plugin.maxplaierCap.spawnPrefab.GetComponent<MaxplaierCapItem>().CapHeadModel.name + "(Clone)", model.name);
        Assert.True(model.gameObject.activeSelf);
    }

    [Fact]
    public void OneModelAtMostHiddenFromTheLocalPlayerAndGoneWhenEquippedOrDropped()
    {
        var cap = PocketedCap(0, 0);
        // Two pocketed caps still give a single model, and it is inactive for player 0, unlike
        // player 1's in the previous test.
        PocketedCap(0, 1);
        Assert.Equal(1, HeadPoint(0).childCount);
        Assert.False(HeadPoint(0).GetChild(0).gameObject.activeSelf);

        // Equipping this cap removes the model even though the other cap stays pocketed; pocketing
        // restores it and discarding removes it again.
        cap.EquipItem();
        Assert.Equal(0, HeadPoint(0).childCount);
        cap.PocketItem();
        Assert.Equal(1, HeadPoint(0).childCount);
        cap.DiscardItem();
        Assert.Equal(0, HeadPoint(0).childCount);
    }
}
