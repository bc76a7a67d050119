/*
 * Drives the Galnenix cat and Buka AIs one AI interval at a time, moving players into range and
 * advancing engine time. Each step then checks behaviour state, speed, sounds, animator parameters
 * and kills. The constructor parks every player far off along x, 100 units apart from x = 500.
 * Only a player moved onto the z axis by Place comes near the origin, where the enemies stand.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace CyvaTix.Tests;

public class EnemyTests
{
    /// <summary>
    /// A player given this id is never chosen as the cat's target.
    /// </summary>
    const ulong ExcludedSteamId = 76561198052046876;
    readonly HostGame host = LoadedPlugin.NewHost();

    public EnemyTests()
    {
        for (var i = 0; i < host.players.Length; i++) host.players[i].transform.position = new Vector3(500 + 100 * i, 0, 0);
    }

    void Place(int player, float z) => host.players[player].transform.position = new Vector3(0, 0, z);

    /// <summary>The cat as the round spawns it on 52 Elrodor, from the enemy type that the round setup put there.</summary>
    GalnenixCatAI Cat()
    {
        // The enemy type is read back from Elrodor's list rather than taken from Plugin. Spawning
        // at the origin makes each Place z value the player's distance to the cat.
        host.startOfRound.gameObject.SendMessage("Start");
        var catType = host.elrodor.Enemies.Single(e => e.enemyType.enemyName == "Galnenix Cat").enemyType;
        host.roundManager.SpawnEnemyGameObject(Vector3.zero, 0f, 0, catType);
        return (GalnenixCatAI)host.roundManager.SpawnedEnemies.Last();
    }

    /// <summary>
    /// Counts one-shot plays by clip name on the creature voice, and checks triggers by their
    /// StringToHash value as the animator records them.
    /// </summary>
    static int Played(EnemyAI enemy, string clip) => enemy.creatureVoice.playedOneShots.Count(c => c.name == clip);
    static bool Triggered(EnemyAI enemy, string trigger) => enemy.creatureAnimator.triggers.Contains(Animator.StringToHash(trigger));

    [Fact]
    public void CatApproachesHuntsAndKillsWhenRaged()
    {
        var cat = Cat();
        // At distance 30 one interval already starts the approach, state 1, with one meow. At 5
        // the cat walks at speed 1 toward the player. At 2 it takes two intervals to reach state
        // 2, transform and set fear to 1.
        Place(0, 30);
        cat.DoAIInterval();
        Assert.Equal(1, cat.currentBehaviourStateIndex);
        Assert.Equal(1, Played(cat, "GalnenixMeow"));

        Place(0, 5);
        cat.DoAIInterval();
        Assert.Equal((1, 1f), (cat.currentBehaviourStateIndex, cat.agent.speed));
        Assert.Equal(host.players[0].transform.position, cat.destination);

        Place(0, 2);
        cat.DoAIInterval();
        cat.DoAIInterval();
        Assert.Equal(2, cat.currentBehaviourStateIndex);
        Assert.True(Triggered(cat, "Transform"));
        Assert.Equal(1f, host.players[0].fearLevel);
        // Right after transforming, contact does not kill. Only after 3 seconds, at sprint speed 6
        // and with one growl, does contact kill, by Scratching.
        cat.OnCollideWithPlayer(host.players[0].GetComponent<Collider>());
        Assert.False(host.players[0].isPlayerDead);

        Engine.Advance(3f);
        cat.DoAIInterval();
        Assert.Equal(6f, cat.agent.speed);
        Assert.True(cat.creatureAnimator.GetBool("Sprint"));
        Assert.Equal(1, Played(cat, "GalnenixGrowl"));
        cat.OnCollideWithPlayer(host.players[0].GetComponent<Collider>());

        Assert.Equal(CauseOfDeath.Scratching, host.players[0].causeOfDeath);
        Assert.True(host.players[0].isPlayerDead);
    }

    GalnenixCatAI RagedCat()
    {
        var cat = Cat();
        // With player 1 at distance 2, three intervals bring the cat to state 2. One more interval
        // after 3 seconds makes it sprint.
        Place(1, 2);
        cat.DoAIInterval();
        cat.DoAIInterval();
        cat.DoAIInterval();
        Engine.Advance(3f);
        cat.DoAIInterval();
        Assert.Equal(6f, cat.agent.speed);
        return cat;
    }

    [Fact]
    public void CatCalmsAfterTwentySecondsOrWithoutATargetAndSearchesAgain()
    {
        var cat = RagedCat();
        // Rage timing: at 3 + 16.5 = 19.5 seconds the cat is still raging, and at 3 + 17.5 = 20.5
        // seconds it untransforms, stops and stops sprinting. Three more seconds return it to
        // state 0.
        Engine.Advance(16.5f);
        cat.DoAIInterval();
        Assert.False(Triggered(cat, "Untransform"));
        Engine.Advance(1f);
        cat.DoAIInterval();
        Assert.True(Triggered(cat, "Untransform"));
        Assert.Equal(0f, cat.agent.speed);
        Assert.False(cat.creatureAnimator.GetBool("Sprint"));
        Engine.Advance(3f);
        Assert.Equal(0, cat.currentBehaviourStateIndex);

        var lonely = RagedCat();
        // With every player excluded there is no target, so a single interval untransforms the
        // cat, and exactly once.
        foreach (var player in host.players) player.playerSteamId = ExcludedSteamId;
        lonely.DoAIInterval();
        Assert.True(Triggered(lonely, "Untransform"));
        Assert.Equal(1, lonely.creatureAnimator.triggers.Count(t => t == Animator.StringToHash("Untransform")));
    }

    [Fact]
    public void CatNeverTargetsTheExcludedPlayerAndFallsBackWhenTheTargetLeaves()
    {
        var cat = Cat();
        host.players[0].playerSteamId = ExcludedSteamId;
        // The excluded player 0 is nearer, at 2, yet the cat takes player 2 at 8 as its target.
        Place(0, 2);
        Place(2, 8);
        cat.DoAIInterval();
        cat.DoAIInterval();
        Assert.Same(host.players[2], cat.targetPlayer);
        Assert.Equal(1, cat.currentBehaviourStateIndex);

        // At 20 units the target is dropped: the cat returns to state 0, starts a new search and
        // purrs once.
        Place(2, 20);
        cat.DoAIInterval();
        Assert.Equal(0, cat.currentBehaviourStateIndex);
        Assert.True(cat.currentSearch.inProgress);
        Assert.Equal(1, Played(cat, "GalnenixPurr"));
    }

    [Fact]
    public void CatSoundsWaitForTheirCooldowns()
    {
        var cat = Cat();
        // No player is near, yet the meow still plays. Two intervals at the same moment play it
        // only once, and five seconds later it plays again.
        cat.DoAIInterval();
        cat.DoAIInterval();
        Assert.Equal(1, Played(cat, "GalnenixMeow"));
        Engine.Advance(5f);
        cat.DoAIInterval();
        Assert.Equal(2, Played(cat, "GalnenixMeow"));
    }

    [Fact]
    public void BukaAttacksANearPlayerAimingIceAtItFallsBackAndStopsWhenDead()
    {
        // The Buka stands in the moon's scene, which the designer builds: the host's part makes it.
        var buka = new GameObject("Buka").AddComponent<BukaAI>();
        // The agent, animator and ice particle object that the AI reads are attached by hand
        // before its first interval.
        buka.agent = buka.gameObject.AddComponent<NavMeshAgent>();
        buka.creatureAnimator = buka.gameObject.AddComponent<Animator>();
        buka.iceParticle = new GameObject("Ice");
        buka.iceParticle.AddComponent<ParticleSystem>();
        Place(3, 8);
        buka.DoAIInterval();
        // At 8 units one interval starts the approach at speed 2. The next walks at speed 3 toward
        // the player, and the third clones the ice object, found below by its (Clone) name.
        Assert.Equal((1, 2f), (buka.currentBehaviourStateIndex, buka.agent.speed));

        buka.DoAIInterval();
        Assert.Equal(3f, buka.agent.speed);
        Assert.True(buka.creatureAnimator.GetBool("Walking"));
        Assert.Equal(host.players[3].transform.position, buka.destination);
        buka.DoAIInterval();
        var ice = Resources.FindObjectsOfTypeAll<ParticleSystem>().Single(p => p.name == "Ice(Clone)");
        // Worked case: the ice is at (3, 0, 0) and player 3 at (0, 0, 8). LateUpdate must
        // therefore turn the ice's forward to (-3, 0, 8) / sqrt(73).
        ice.transform.position = new Vector3(3, 0, 0);
        buka.gameObject.SendMessage("LateUpdate");
        Assert.Equal((host.players[3].transform.position - ice.transform.position).normalized, ice.transform.rotation * Vector3.forward);

        // At 12 units the Buka falls back to searching. Once dead, it stays in state 0 even with a
        // player at 8.
        Place(3, 12);
        buka.DoAIInterval();
        Assert.Equal(0, buka.currentBehaviourStateIndex);
        Assert.True(buka.currentSearch.inProgress);

        buka.isEnemyDead = true;
        Place(3, 8);
        buka.DoAIInterval();
        Assert.Equal(0, buka.currentBehaviourStateIndex);
    }
}
