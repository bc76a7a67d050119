/*
 * Checks the single plug-in load done by LoadedPlugin, through its captured console output and the
 * patches and assets it leaves behind. It also checks that the named prefabs are queued in
 * fixedPrefabs.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CyvaTix.Tests;

public class PluginStartTests
{
    [Fact]
    public void AwakeAppliesEveryPatchLoadsEveryAssetAndLogsLoaded()
    {
        Assert.Contains("Loaded!", LoadedPlugin.LoadLog);

        // Harmony lists every patched method in the process, so the count covers the whole load.
        Assert.Equal(13, Harmony.GetAllPatchedMethods().Count());
        var assets = typeof(Plugin).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Item) || f.FieldType == typeof(EnemyType));
        // Unity's overloaded != also treats destroyed objects as null, hence the cast to Object.
        Assert.All(assets, f => Assert.True((Object)f.GetValue(null) != null, f.Name));
        Assert.NotNull(Plugin.elrodorNetworkObject.GetComponent<ElrodorNetwork>());
        Assert.Equal(new[] { Plugin.treeParticle1, Plugin.treeParticle2, Plugin.treeParticle3 }, Plugin.treeBreaks);
        var queued = new[]
        {
            Plugin.maxplaierCup, Plugin.maxplaierCap, Plugin.maxplaierPillow, Plugin.chuckenPillow, Plugin.oiikaBroom, Plugin.starbucksCup,
            Plugin.leszekBanana, Plugin.jayPhone, Plugin.jayJam, Plugin.familyPainting, Plugin.rurka, Plugin.dupoiika, Plugin.maxbullBottle,
            Plugin.maxbullCan, Plugin.cabbage, Plugin.dupaSign, Plugin.trash
        }.Select(i => i.spawnPrefab).Append(Plugin.companyDeposit).Append(Plugin.haalandPlushieObj);
        // Subset allows fixedPrefabs to hold more, but rockus's prefab must not be among them.
        Assert.Subset(Plugin.fixedPrefabs.ToHashSet(), queued.ToHashSet());
        Assert.DoesNotContain(Plugin.rockus.spawnPrefab, Plugin.fixedPrefabs);
    }
}
