/*
 * Drives the whole game through Engine, frame by frame. Each test boots the game assembly with its
 * own preferences file and random seed 3, then advances whole frames with Engine.Run while holding
 * keys. It reads results from RunManager, PlayerController and Meta, and from the HUD lines
 * collected in Engine.Screen. Many tests skip play by writing fields directly (Xp, Chaos, hp,
 * SalvageCarried) or by placing enemies with Place, and then check what the game does with those
 * values. Engine.Boot clears objects and scene handlers and rereads preferences, so one process
 * can boot again and again.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Voidforged;
using Xunit;

// The game keeps static state (instances, flags, the stand-in's frame loop), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // Boots the game as a fresh program with its own preferences file, like `dotnet run` does.
    static RunManager Boot(string prefs = null)
    {
        // Clears the static switches so a test that sets one, as GrantAll does, can't carry it
        // into the next test; a GUID file name gives each boot empty preferences unless a path is
        // passed.
        RunManager.AutoDeploy = RunManager.AutoPick = RunManager.GrantAll = false;
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"));
        UnityEngine.Random.InitState(3);
        Engine.Boot(typeof(RunManager).Assembly);
        return RunManager.Instance;
    }

    static RunManager Deploy()
    {
        Boot();
        // Run(0f) still plays one frame, since frames = max(1, round(0 / step)) = 1, and because
        // Run clears the held keys when it ends, Return counts as newly pressed in that frame.
        Engine.Run(0f, KeyCode.Return);
        return RunManager.Instance;
    }

    static Enemy Place(Enemy.Kind kind, float x, float z)
    {
        var e = Enemy.Create(kind, new Vector3(x, 0f, z), 1f, null);
        RunManager.Instance.Enemies.Add(e);
        return e;
    }

    static bool Shows(string text)
    {
        return Engine.Screen.Any(l => l.Contains(text));
    }

    // --- the start and the HUD ---

    [Fact]
    public void StartLandsInTheHangarAndReturnDeploys()
    {
        // Debug.Log writes to Console here, so redirecting Console during Boot captures the game's
        // log.
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try { Boot(); }
        finally { Console.SetOut(stdout); }
        Assert.Contains("Hangar entered", log.ToString());
        Engine.Run(0.5f);
        Assert.Equal(RunState.Hangar, RunManager.Instance.State);
        Assert.True(Shows("Return: deploy"));
        Engine.Run(0f, KeyCode.Return);
        Assert.Equal(RunState.Running, RunManager.Instance.State);
        Assert.Equal(1, Meta.Runs);
    }

    [Fact]
    public void RedeployReloadsTheSceneAndStartsTheNextRunAtOnce()
    {
        var first = Deploy();
        PlayerController.I.TakeDamage(1000f);
        Engine.Run(0f, KeyCode.R);
        // The old RunManager was destroyed with every object when the scene reloaded at the end of
        // R's frame, and a destroyed Object compares equal to null.
        Assert.True(first == null);
        Assert.Equal(RunState.Running, RunManager.Instance.State);
        Assert.Equal(2, RunManager.Instance.Runs);
        Assert.Equal(100f, PlayerController.I.Hp);
    }

    [Fact]
    public void HudShowsTheOfferOnLevelUpAndTheSummaryAtTheEnd()
    {
        var rm = Deploy();
        rm.Xp = rm.XpNext;
        Engine.Run(0f);
        Assert.All(rm.Offer, o => Assert.True(Shows(o.Title)));
        Assert.True(Shows("1  [" + rm.Offer[0].Glyph + "]"));
        Engine.Run(0f, KeyCode.Alpha2);
        rm.Kills = 7;
        rm.OnExtracted();
        Engine.Run(0f);
        Assert.True(Shows("EXTRACTED"));
        Assert.True(Shows("kills 7  level 2"));
        Assert.True(Shows("R: redeploy"));
    }

    // --- the pilot ---

    [Fact]
    public void PilotMovesWithTheKeysAndStopsAtTheArenaEdge()
    {
        Deploy();
        // One second is 60 frames of 1/60 s; the expected 8 on x is checked to one decimal place.
        Engine.Run(1f, KeyCode.D);
        Assert.Equal(8f, PlayerController.I.transform.position.x, 1);
        // Six more seconds at that speed would carry past 32 on both axes even with a slowed
        // diagonal, so ±32 is where the pilot is held.
        Engine.Run(6f, KeyCode.D, KeyCode.S);
        Assert.Equal(32f, PlayerController.I.transform.position.x);
        Assert.Equal(-32f, PlayerController.I.transform.position.z);
    }

    [Fact]
    public void GunKillsAChaserInRangeAndTheKillPays()
    {
        var rm = Deploy();
        var chaser = Place(Enemy.Kind.Chaser, 0f, 10f);
        // 60 frames are given for the gun to kill a chaser 10 units ahead; one kill is expected to
        // pay 2 xp, 1 chaos and one orb.
        Engine.Run(1f);
        Assert.True(chaser == null);
        Assert.Equal(1, rm.Kills);
        Assert.Equal(2f, rm.Xp);
        Assert.Equal(1f, rm.Chaos);
        Assert.Single(rm.Orbs);
    }

    [Fact]
    public void SwarmContactEmptiesTheHullAndTheRunEndsDead()
    {
        var rm = Deploy();
        PlayerController.I.Hp = 20f;
        // The hull is asserted to stop at exactly 0 rather than go negative, and death sets
        // timeScale to 0.
        Place(Enemy.Kind.Brute, 0f, 1f);
        Engine.Run(1f);
        Assert.Equal(0f, PlayerController.I.Hp);
        Assert.Equal(RunState.Dead, rm.State);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void LevelUpPausesWithThreeCardsAndAKeyPastTheOfferDoesNothing()
    {
        var rm = Deploy();
        rm.Xp = rm.XpNext;
        Engine.Run(0f);
        Assert.Equal(RunState.LevelUp, rm.State);
        Assert.Equal(3, rm.Offer.Count);
        Assert.Equal(0f, Time.timeScale);
        // Leaving a single Pierce card makes Alpha3 point past the offer, so the state must stay
        // LevelUp until Alpha1 takes the card.
        rm.Offer.RemoveRange(1, 2);
        rm.Offer[0] = rm.RollUpgrades(16).First(o => o.Id == UpgradeId.Pierce);
        Engine.Run(0f, KeyCode.Alpha3);
        Assert.Equal(RunState.LevelUp, rm.State);
        Engine.Run(0f, KeyCode.Alpha1);
        Assert.Equal(RunState.Running, rm.State);
        Assert.Equal(1, PlayerController.I.Pierce);
        Assert.Equal(1, rm.ChosenUpgrades);
    }

    [Fact]
    public void GrantAllAppliesEveryAugmentAndExplosionsDoNotChain()
    {
        Boot();
        // Set after Boot, which clears it, and before the frame that deploys.
        RunManager.GrantAll = true;
        Engine.Run(0f, KeyCode.Return);
        var rm = RunManager.Instance;
        var p = PlayerController.I;
        Assert.Equal(1.18f, rm.SalvageMultiplier, 3);
        Assert.Equal(125f, p.MaxHp);
        Assert.Equal(2, p.Bolts);
        var drone = GameObject.Find("Sentry Drone").transform;
        var start = drone.position;
        Engine.Run(0.5f);
        Assert.NotEqual(start.x, drone.position.x);

        // A kill's blast kills its neighbour, whose death must not blast the next one.
        var a = Place(Enemy.Kind.Chaser, 20f, 20f);
        // The chasers stand 2.5 apart, so b neighbours a while c is 5 from a; c keeping its 1 hp
        // shows that b's death made no blast.
        var b = Place(Enemy.Kind.Chaser, 22.5f, 20f);
        var c = Place(Enemy.Kind.Chaser, 25f, 20f);
        b.hp = 1f;
        c.hp = 1f;
        a.TakeDamage(1000f);
        Assert.True(b.hp <= 0f);
        Assert.Equal(1f, c.hp);
    }

    [Fact]
    public void WardenAppearsOnceWhenChaosReaches80()
    {
        var rm = Deploy();
        rm.Chaos = 79f;
        // Going by GunKills, a chaser kill adds 1 chaos, so the first kill reaches 80 and the
        // second passes it; a count of 1 shows the second kill added no Warden.
        Place(Enemy.Kind.Chaser, 30f, 30f).TakeDamage(1000f);
        Place(Enemy.Kind.Chaser, 30f, 30f).TakeDamage(1000f);
        Assert.Equal(1, rm.Enemies.Count(e => e != null && e.kind == Enemy.Kind.Warden));
        Assert.True(rm.WardenSpawned);
    }

    // --- bolts and salvage ---

    [Fact]
    public void BoltWithPierceOneHitsTwoEnemiesInALineThenIsGone()
    {
        var rm = Boot();
        var near = Place(Enemy.Kind.Chaser, 0f, 5f);
        var mid = Place(Enemy.Kind.Chaser, 0f, 7f);
        var far = Place(Enemy.Kind.Chaser, 0f, 9f);
        var bolt = Projectile.Spawn(new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 1f), 20f, 5f, 1f, 1, 0.25f);
        Engine.Run(0.5f);
        // far keeps 18, so each chaser the bolt hit lost 5 of 18 hp.
        Assert.Equal(13f, near.hp);
        Assert.Equal(13f, mid.hp);
        Assert.Equal(18f, far.hp);
        Assert.True(bolt == null);
    }

    [Fact]
    public void OrbsNearThePilotAddValueTimesMultiplierAndFarOrbsStay()
    {
        var rm = Deploy();
        rm.SalvageMultiplier = 1.5f;
        // At multiplier 1.5, a carried total of 1.5 means the chaser's orb was worth 1, and the
        // value-4 orb 10 units away must stay uncollected.
        Place(Enemy.Kind.Chaser, 1.5f, 0f).TakeDamage(1000f);
        var far = LootOrb.Create(new Vector3(-10f, 0f, 0f), 4f, null);
        Engine.Run(1f);
        Assert.Equal(1.5f, rm.SalvageCarried, 3);
        Assert.True(far != null);
    }

    // --- meta ---

    [Fact]
    public void ExtractionBanksRoundedSalvageAndLettingGoDrains()
    {
        var rm = Deploy();
        PlayerController.I.transform.position = GameBootstrap.ExtractionPoint;
        // Two seconds of E is short of extraction; the next 0.5 s without E must lower Progress.
        Engine.Run(2f, KeyCode.E);
        var zone = GameObject.Find("Extraction Zone").GetComponent<ExtractionZone>();
        var held = zone.Progress;
        Engine.Run(0.5f);
        Assert.True(zone.Progress < held);
        rm.SalvageCarried = 12.5f;
        Engine.Run(4f, KeyCode.E);
        Assert.Equal(RunState.Extracted, rm.State);
        // 12.5 banks as 12, which fits halves-to-even rounding.
        Assert.Equal(12, Meta.Total);
        Assert.Equal(12, Meta.Best);
    }

    [Fact]
    public void DeathBanksOnlyTheForgeRetainShare()
    {
        Boot();
        Meta.Total = 500;
        // 500 banked before deploying lifts the hull to 120; banking 10 of the 50 carried on death
        // puts the retain share at 0.2.
        Engine.Run(0f, KeyCode.Return);
        var rm = RunManager.Instance;
        Assert.Equal(120f, PlayerController.I.Hp);
        rm.SalvageCarried = 50f;
        PlayerController.I.TakeDamage(1000f);
        Assert.Equal(RunState.Dead, rm.State);
        Assert.Equal(510, Meta.Total);
    }

    [Fact]
    public void ForgeStopsAtFourTiersAndANullPilotGetsOnlyTheRetainShare()
    {
        var rm = Boot();
        Meta.Total = 5000;
        // 0.4 is the expected cap at 5000 banked, and passing a null pilot checks that ApplyForge
        // still sets the retain share.
        Meta.ApplyForge(null, rm);
        Assert.Equal(0.4f, rm.DeathRetain, 3);
    }

    [Fact]
    public void TotalsPersistAcrossARestartOfTheProgram()
    {
        var prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        Boot(prefs);
        Engine.Run(0f, KeyCode.Return);
        RunManager.Instance.SalvageCarried = 30f;
        RunManager.Instance.OnExtracted();
        // The second Boot rereads the same file because Engine.Boot drops the cached preferences;
        // this passes only if the game called PlayerPrefs.Save, the only place the file is
        // written.
        Boot(prefs);
        Engine.Run(0f);
        Assert.True(Shows("banked salvage 30  best run 30  runs 1"));
    }

    [Fact]
    public void RelicsUnlockByLifetimeSalvage()
    {
        var rm = Boot();
        Meta.Total = 349;
        Assert.DoesNotContain(rm.RollUpgrades(16), o => o.Rarity == Rarity.Relic);
        Meta.Total = 1100;
        Assert.Equal(3, rm.RollUpgrades(16).Count(o => o.Rarity == Rarity.Relic));
    }
}
