/*
 * Checks the plug-in's hooks into the game's own classes. Each test triggers a game method, by
 * sending Start or Awake to a host object or by calling it directly, then inspects the host's
 * result. The areas covered are network prefabs, menu, mixers, levels, terminal, save, sell
 * counter, scrap values, enemies and television. Several tests run a hook twice to show it adds
 * nothing a second time. Objects the hooks change are often built inactive and switched on last,
 * so their start-up work runs only once all parts exist.
 */
using System;
using System.IO;
using System.Linq;
using ES3Internal;
using StandIn;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

namespace CyvaTix.Tests;

public class GameHookTests
{
    readonly HostGame host = LoadedPlugin.NewHost();

    [Fact]
    public void NetworkPrefabsAreRegisteredOnceEvenWhenStartRunsAgain()
    {
        // Start is sent twice on purpose, and the 23 registered prefabs must still be distinct.
        host.gameNetworkManager.gameObject.SendMessage("Start");
        host.gameNetworkManager.gameObject.SendMessage("Start");

        var prefabs = host.networkManager.NetworkConfig.Prefabs.Prefabs.Select(p => p.Prefab).ToList();
        Assert.Equal(23, prefabs.Count);
        Assert.Equal(prefabs.Count, prefabs.Distinct().Count());
        Assert.Contains(Plugin.elrodorNetworkObject, prefabs);
        Assert.Contains(Plugin.companyDeposit, prefabs);
        Assert.Contains(Plugin.galnenixCat.enemyPrefab, prefabs);
    }

    [Fact]
    public void MainMenuGetsTheTrackLogoVersionAndLiveNonDiageticGroups()
    {
        // Two prefabs whose audio uses NonDiagetic groups SFX and Master are queued through
        // FixMixerGroups before the menu starts.
        var prefabs = new[] { Scene.PrefabWithAudio("NonDiagetic", "SFX"), Scene.PrefabWithAudio("NonDiagetic", "Master") };
        foreach (var prefab in prefabs) Plugin.FixMixerGroups(prefab);

        host.menu.gameObject.SendMessage("Start");

        Assert.Same(Plugin.menuMusic, host.menu.GetComponent<AudioSource>().clip);
        Assert.True(host.menu.GetComponent<AudioSource>().isPlaying);
        Assert.Same(Plugin.headerLogo, host.menu.menuButtons.transform.Find("HeaderImage").GetComponent<Image>().sprite);
        Assert.Same(Plugin.headerLogo, host.menu.loadingScreen.transform.Find("Image").GetComponent<Image>().sprite);
        // The version text gains the Elrodor version in colour markup after the existing one.
        Assert.Equal("v1.0<color=#BF40BF> (Elrodor 1.3.0)</color>", host.menu.versionNumberText.text);
        // Remapping keeps each group's name but moves it onto the host's non-diagetic mixer.
        Assert.Equal(new[] { "SFX", "Master" }, prefabs.Select(p => p.GetComponentInChildren<AudioSource>().outputAudioMixerGroup.name));
        Assert.All(prefabs, p => Assert.Same(host.nonDiageticMixer, p.GetComponentInChildren<AudioSource>().outputAudioMixerGroup.audioMixer));
        // The phone prefab's audio ends up on that mixer's second group.
        Assert.Same(host.nonDiageticMixer.groups[1], Plugin.jayPhone.spawnPrefab.GetComponent<AudioSource>().outputAudioMixerGroup);
    }

    [Fact]
    public void RoundStartMovesDiageticGroupsAndTakesTheRemappedPrefabsOffTheQueue()
    {
        // Diagetic groups move at round start, not at the menu. The Ambience prefab matches
        // neither and must stay queued.
        var diagetic = new[] { Scene.PrefabWithAudio("Diagetic", "SFX"), Scene.PrefabWithAudio("Diagetic", "Master") };
        var other = Scene.PrefabWithAudio("Ambience", "SFX");
        foreach (var prefab in diagetic.Append(other)) Plugin.FixMixerGroups(prefab);

        host.startOfRound.gameObject.SendMessage("Start");

        Assert.All(diagetic, p => Assert.Same(host.soundManager.diageticMixer, p.GetComponentInChildren<AudioSource>().outputAudioMixerGroup.audioMixer));
        Assert.Equal("Master", diagetic[1].GetComponentInChildren<AudioSource>().outputAudioMixerGroup.name);
        Assert.DoesNotContain(diagetic[0], Plugin.prefabsToFix);
        Assert.DoesNotContain(diagetic[1], Plugin.prefabsToFix);
        Assert.Contains(other, Plugin.prefabsToFix);
        // The bundle's deposit machine leaves the queue at the first round start, on that round's live mixer.
        var machineGroup = Plugin.companyDeposit.GetComponent<AudioSource>().outputAudioMixerGroup;
        Assert.Equal(("SFX", "Diagetic"), (machineGroup.name, machineGroup.audioMixer.name));
        // The group must belong to that mixer's own group list, not merely share names with one of
        // its groups.
        Assert.Contains(machineGroup, machineGroup.audioMixer.groups);
        Assert.DoesNotContain(Plugin.companyDeposit, Plugin.prefabsToFix);
    }

    [Fact]
    public void RoundSetupSpawnsTheNetworkObjectAndFillsElrodorOnce()
    {
        host.startOfRound.gameObject.SendMessage("Start");

        // FindObjectsOfTypeAll also returns the component on the prefab itself, which the
        // predicate leaves out. Exactly one spawned ElrodorNetwork must therefore exist.
        Assert.Single(Resources.FindObjectsOfTypeAll<ElrodorNetwork>(), e => e != Plugin.elrodorNetworkObject.GetComponent<ElrodorNetwork>());
        Assert.True(ElrodorNetwork.Instance.GetComponent<NetworkObject>().IsSpawned);

        // A second Start must not add scrap or enemies again, so the lists below hold exactly one
        // set.
        host.startOfRound.gameObject.SendMessage("Start");

        var expected = new (Item, int)[]
        {
            (Plugin.maxplaierCup, 30), (Plugin.maxplaierCap, 25), (Plugin.maxplaierPillow, 55), (Plugin.chuckenPillow, 25),
            (Plugin.rockus, 50), (Plugin.admirozdroj, 45), (Plugin.oiikaBroom, 20), (Plugin.starbucksCup, 25),
            (Plugin.leszekBanana, 10), (Plugin.jayPhone, 45), (Plugin.jayJam, 50), (Plugin.familyPainting, 50),
            (Plugin.rurka, 75), (Plugin.dupoiika, 50), (Plugin.maxbullBottle, 30), (Plugin.maxbullCan, 40),
            (Plugin.cabbage, 30), (Plugin.dupaSign, 30)
        };
        // Compares item and rarity pairs in order, so both the order and the values must match.
        Assert.Equal(expected, host.elrodor.spawnableScrap.Select(s => (s.spawnableItem, s.rarity)));
        var enemy = Assert.Single(host.elrodor.Enemies);
        Assert.Equal((Plugin.galnenixCat, 200), (enemy.enemyType, enemy.rarity));
        Assert.Same(Plugin.galnenixCat, host.elrodor.specialEnemyRarity.overrideEnemy);
        // Levels other than Elrodor get no added scrap.
        Assert.Empty(host.otherLevel.spawnableScrap);
    }

    [Fact]
    public void TerminalGetsItemsBestiaryAndBothUnlockables()
    {
        host.terminal.gameObject.SetActive(true);
        // Terminal Awake is expected to register the items, the bestiary entry and the
        // unlockables. Trash is among the 19 items.
        host.terminal.gameObject.SendMessage("Awake");

        var items = host.startOfRound.allItemsList.itemsList;
        Assert.Equal(19, items.Count);
        Assert.Contains(Plugin.trash, items);
        var file = Assert.Single(host.terminal.enemyFiles, f => f.creatureName == "Galnenix Cat");
        // The bestiary file id and the cat prefab's scan node id must agree, both 1.
        Assert.Equal(1, file.creatureFileID);
        Assert.Equal(1, Plugin.galnenixCat.enemyPrefab.GetComponentInChildren<ScanNodeProperties>().creatureScanID);
        var keywords = host.terminal.terminalNodes.allKeywords;
        var info = keywords.First(k => k.word == "info");
        Assert.Same(file, info.compatibleNouns.Single(n => n.noun.word == "galnenix-cat").result);

        var buy = keywords.First(k => k.word == "buy");
        // The deny node is option 1 of the first buy noun's order, and each new order must reuse
        // that same node.
        var deny = buy.compatibleNouns[0].result.terminalOptions[1].result;
        var unlockables = host.startOfRound.unlockablesList.unlockables;
        // For each unlockable the test checks the price, the confirmation node, the confirm result
        // pointing at it through shipUnlockableID, and an info page naming it.
        foreach (var (word, name, cost) in new[] { ("deposit-machine", "Deposit machine", 300), ("haaland-plushie", "Haaland plushie", 120) })
        {
            var order = buy.compatibleNouns.Single(n => n.noun.word == word).result;
            Assert.Equal(cost, order.itemCost);
            Assert.True(order.isConfirmationNode);
            var confirmed = order.terminalOptions.Single(o => o.noun.word == "confirm").result;
            Assert.True(confirmed.buyUnlockable);
            Assert.Equal(name, unlockables[confirmed.shipUnlockableID].unlockableName);
            Assert.Same(deny, order.terminalOptions.Single(o => o.noun.word == "deny").result);
            Assert.Contains(name, info.compatibleNouns.Single(n => n.noun.word == word).result.displayText);
        }
        // Three unlockables in all, counting the two added here.
        Assert.Equal(3, unlockables.Count);
    }

    [Fact]
    public void StorePageListsTheDepositMachineOnlyOnTheBuyPage()
    {
        host.terminal.gameObject.SetActive(true);
        var store = host.terminal.TextPostProcess(host.storePage.displayText, host.storePage);
        var help = host.terminal.TextPostProcess(host.helpPage.displayText, host.helpPage);

        // Only the buy page changes, and by exactly the inserted line's 1 + 17 + 10 + 11 = 39
        // characters. The line therefore goes before an existing newline and nothing else is
        // altered.
        Assert.Contains("\n* Deposit machine    //    Price: $300\n", store);
        Assert.Equal(host.storePage.displayText.Length + "\n* Deposit machine    //    Price: $300".Length, store.Length);
        Assert.Equal(host.helpPage.displayText, help);
    }

    [Fact]
    public void DepositCapacitySavedWithTheGameIsLoadedWhenTheMachineSpawns()
    {
        Scene.FreshSave(host, "HookSaveTest");
        var machine = Scene.Spawn<DepositMachine>(Plugin.companyDeposit);
        // The value 4 is set on the live machine, saved with the game under HookSaveTest, and read
        // back by a machine spawned afterwards.
        machine.capacity.Value = 4;

        host.gameNetworkManager.SaveGameValues();
        var next = Scene.Spawn<DepositMachine>(Plugin.companyDeposit);

        Assert.Equal(4, next.capacity.Value);
    }

    [Fact]
    public void SingleItemDayNeverPicksAReturnableItem()
    {
        // Scrap list order is cup, bottle, cap, each at rarity 10. The bottle is the returnable
        // item.
        host.elrodor.spawnableScrap.AddRange(new[]
        {
            new SpawnableItemWithRarity(Plugin.maxplaierCup, 10), new SpawnableItemWithRarity(Plugin.maxbullBottle, 10),
            new SpawnableItemWithRarity(Plugin.maxplaierCap, 10)
        });
        host.roundManager.singleItemDay = true;

        foreach (var (repick, expected) in new[] { (1, Plugin.maxplaierCup), (2, Plugin.maxplaierCap) })
        {
            // The day's pick is drawn again by the plug-in: the second draw decides.
            var seed = Enumerable.Range(0, 100).First(s => { var r = new System.Random(s); r.Next(0, 3); return r.Next(0, 3) == repick; });
            host.roundManager.AnomalyRandom = new System.Random(seed);

            host.roundManager.SpawnScrapInLevel();

            // The last spawned scrap is checked by clone name: a second draw of 1 must give the
            // cup, and 2 the cap.
            Assert.Equal(expected.spawnPrefab.name + "(Clone)", host.roundManager.spawnedScrap.Last().name);
        }
    }

    [Fact]
    public void SellCounterRefusesReturnableItemsWithATip()
    {
        // A returnable bottle is refused with one tip and stays in the hand. An ordinary cup is
        // then accepted onto the counter.
        var desk = new GameObject("Desk").AddComponent<DepositItemsDesk>();
        var player = host.players[0];
        var bottle = Scene.Spawn<DepositableItem>(Plugin.maxbullBottle.spawnPrefab);
        Scene.Hold(player, bottle);

        desk.PlaceItemOnCounter(player);

        Assert.Same(bottle, player.currentlyHeldObjectServer);
        Assert.Empty(desk.itemsOnCounter);
        Assert.Equal("Sell Counter: This item is returnable, please upgrade your company ship to include Company Deposit!", Assert.Single(host.hud.tips));

        var cup = Scene.Spawn<GrabbableObject>(Plugin.maxplaierCup.spawnPrefab);
        Scene.Hold(player, cup);
        desk.PlaceItemOnCounter(player);

        Assert.Same(cup, Assert.Single(desk.itemsOnCounter));
    }

    [Fact]
    public void ReturnableItemsGetNoScrapValue()
    {
        var bottle = Scene.Spawn<DepositableItem>(Plugin.maxbullBottle.spawnPrefab);
        var cup = Scene.Spawn<GrabbableObject>(Plugin.maxplaierCup.spawnPrefab);

        // The same value of 40 is set on both items, and only the returnable bottle must end up at
        // 0.
        bottle.SetScrapValue(40);
        cup.SetScrapValue(40);

        Assert.Equal(0, bottle.scrapValue);
        Assert.Equal(40, cup.scrapValue);
    }

    static MaskedPlayerEnemy MakeMasked()
    {
        var go = new GameObject("MaskedPlayerEnemy");
        go.SetActive(false);
        var masked = go.AddComponent<MaskedPlayerEnemy>();
        // Three clips, so the test can see that the kill animation elsewhere plays indices 0 and
        // 2.
        masked.enemyType = new EnemyType { audioClips = new[] { new AudioClip(), new AudioClip(), new AudioClip() } };
        masked.creatureSFX = go.AddComponent<AudioSource>();
        masked.rendererLOD0 = Scene.Child(go, "LOD0").AddComponent<SkinnedMeshRenderer>();
        masked.rendererLOD1 = Scene.Child(go, "LOD1").AddComponent<SkinnedMeshRenderer>();
        masked.rendererLOD2 = Scene.Child(go, "LOD2").AddComponent<SkinnedMeshRenderer>();
        var mask = Scene.Child(go, "MaskTypes/Comedy");
        mask.AddComponent<RandomPeriodicAudioPlayer>();
        // The comedy mask gets both parts: the day look replaces them and the night look hides
        // them.
        foreach (var part in new[] { "Mesh", "ComedyMaskLOD1" })
        {
            Scene.Child(mask, part).AddComponent<MeshFilter>();
            mask.transform.Find(part).gameObject.AddComponent<MeshRenderer>();
        }
        masked.maskTypes = new[] { mask, Scene.Child(go, "MaskTypes/Tragedy") };
        // Empty badge objects at the spine path, which both looks must hide.
        Scene.Child(go, "ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/LevelSticker");
        Scene.Child(go, "ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/BetaBadge");
        go.SetActive(true);
        return masked;
    }

    [Fact]
    public void MaskedKillSoundsAreReplacedOnElrodorOnly()
    {
        foreach (var (level, onElrodor) in new[] { (host.elrodor, true), (host.otherLevel, false) })
        {
            host.startOfRound.currentLevel = level;
            var masked = MakeMasked();

            // The kill coroutine runs for one second of engine time. On Elrodor both plays must be
            // the Elrodor clip.
            masked.StartCoroutine(masked.killAnimation());
            Engine.Advance(1f);

            var clips = masked.enemyType.audioClips;
            Assert.Equal(onElrodor ? new[] { Plugin.ElrodorMaskAudio, Plugin.ElrodorMaskAudio } : new[] { clips[0], clips[2] },
                masked.creatureSFX.playedOneShots);
        }
    }

    [Fact]
    public void MaskedOnElrodorWearTheDayOrTheNightLook()
    {
        // Day time 600 must give the day look and 900 the night look, so the switch lies somewhere
        // between them.
        host.timeOfDay.currentDayTime = 600;
        var day = MakeMasked();
        day.gameObject.SendMessage("Start");
        host.timeOfDay.currentDayTime = 900;
        var night = MakeMasked();
        night.gameObject.SendMessage("Start");

        Assert.Equal(new[] { Plugin.ElrodorMaskSuit }, day.rendererLOD2.sharedMaterials);
        var dayMask = day.maskTypes[0].transform;
        Assert.Same(Plugin.ElrodorMaskMesh, dayMask.Find("ComedyMaskLOD1").GetComponent<MeshFilter>().mesh);
        Assert.Equal(new[] { Plugin.ElrodorMaskMat }, dayMask.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterials);
        var dayAudio = day.maskTypes[0].GetComponent<RandomPeriodicAudioPlayer>();
        Assert.Equal(new[] { Plugin.ElrodorMaskRandAudio1, Plugin.ElrodorMaskRandAudio2, Plugin.ElrodorMaskRandAudio3, Plugin.ElrodorMaskRandAudio4, Plugin.ElrodorMaskRandAudio5 }, dayAudio.randomClips);
        // Day mask audio: five clips, at most 12 seconds apart, with an 80 percent chance.
        Assert.Equal((12f, 80f), (dayAudio.audioMaxInterval, dayAudio.audioChancePercent));

        Assert.Equal(new[] { Plugin.GzdaczeSuit }, night.rendererLOD0.sharedMaterials);
        var nightMask = night.maskTypes[0].transform;
        // The night look hides the comedy mask's meshes instead of replacing them.
        Assert.False(nightMask.Find("Mesh").gameObject.activeSelf);
        Assert.False(nightMask.Find("ComedyMaskLOD1").gameObject.activeSelf);
        Assert.Equal(new[] { Plugin.GzdaczMaskRandAudio1, Plugin.GzdaczMaskRandAudio2, Plugin.GzdaczMaskRandAudio3 }, night.maskTypes[0].GetComponent<RandomPeriodicAudioPlayer>().randomClips);

        foreach (var masked in new[] { day, night })
        {
            foreach (var badge in new[] { "LevelSticker", "BetaBadge" })
            {
                Assert.False(masked.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/" + badge).gameObject.activeSelf);
            }
        }
    }

    [Fact]
    public void ButlerDropsTheBananaOnElrodorAndItsKnifeElsewhere()
    {
        var knife = new GameObject("Knife");
        // The same knife object is used on both levels, and only on Elrodor must it be swapped for
        // the banana prefab.
        foreach (var (level, expected) in new[] { (host.elrodor, Plugin.leszekBanana.spawnPrefab), (host.otherLevel, knife) })
        {
            host.startOfRound.currentLevel = level;
            var butler = new GameObject("Butler").AddComponent<ButlerEnemyAI>();
            butler.knifePrefab = knife;

            butler.gameObject.SendMessage("Start");

            Assert.Same(expected, butler.knifePrefab);
        }
    }

    [Fact]
    public void TelevisionGetsTheAdvertOnce()
    {
        // Built inactive with one clip each, then activated, deactivated and activated again, so
        // any start-up hook can run twice. The advert must still be appended only once.
        var go = new GameObject("TV");
        go.SetActive(false);
        var tv = go.AddComponent<TVScript>();
        var (video, audio) = (new VideoClip(), new AudioClip());
        tv.tvClips = new[] { video };
        tv.tvAudioClips = new[] { audio };

        go.SetActive(true);
        go.SetActive(false);
        go.SetActive(true);

        Assert.Equal(new[] { video, Plugin.rockusAdVid }, tv.tvClips);
        Assert.Equal(new[] { audio, Plugin.rockusAdAudio }, tv.tvAudioClips);
    }
}
