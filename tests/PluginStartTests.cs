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

        Assert.Equal(13, Harmony.GetAllPatchedMethods().Count());
        var assets = typeof(Plugin).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Item) || f.FieldType == typeof(EnemyType));
        Assert.All(assets, f => Assert.True((Object)f.GetValue(null) != null, f.Name));
        Assert.NotNull(Plugin.elrodorNetworkObject.GetComponent<ElrodorNetwork>());
        Assert.Equal(new[] { Plugin.treeParticle1, Plugin.treeParticle2, Plugin.treeParticle3 }, Plugin.treeBreaks);
        Assert.Equal(19, Plugin.fixedPrefabs.Count);
    }
}
