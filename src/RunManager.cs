/*
 * Drives one survival run from start to finish. Each running frame it spawns enemies on a ring
 * around the player, checks whether enough XP has built up for a level, and drops destroyed
 * entries from its lists. A level-up sets timeScale to 0 and waits until Choose applies one of
 * three weighted upgrade offers. Kills add chaos, XP and loot orbs, and can trigger explosions and
 * a single Warden spawn. The run ends through OnExtracted or OnDeath, which store summary values
 * and bank salvage into Meta; Restart reloads the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Voidforged
{
    public class RunManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently woken RunManager is the one other code reaches here.
        /// </summary>
        public static RunManager Instance;
        /// <summary>
        /// Hard cap on live enemies. UpdateSpawning stops both the timer and the batch loop at this
        /// count.
        /// </summary>
        public const int MaxEnemies = 280;

        /// <summary>
        /// These lists can hold destroyed Unity objects, which compare equal to null, until Prune
        /// removes them on a running frame. Readers should expect null entries.
        /// </summary>
        public readonly List<Enemy> Enemies = new List<Enemy>();
        public readonly List<Projectile> Projectiles = new List<Projectile>();
        public readonly List<LootOrb> Orbs = new List<LootOrb>();
        /// <summary>
        /// Holds the current level-up choices. It is filled by CheckLevelUp and emptied by Choose
        /// and EnterHangar.
        /// </summary>
        public readonly List<UpgradeOption> Offer = new List<UpgradeOption>();

        public RunState State = RunState.Menu;
        /// <summary>
        /// These flags are static, so they keep their values across the scene reload in Restart.
        /// Pressing R sets AutoDeploy just before reloading.
        /// </summary>
        public static bool AutoDeploy;
        public static bool AutoPick;
        public static bool GrantAll;

        public float RunTime;
        public float Chaos;
        public float SalvageCarried;
        public int Kills;
        public int Level = 1;
        public float Xp;
        public float XpNext = 6f;
        public bool WardenSpawned;
        public int ChosenUpgrades;
        public int TotalSalvage;
        public int BestRunSalvage;
        public int Runs;
        /// <summary>
        /// Share of carried salvage kept on death. BeginRun resets it to 0, so only code that runs
        /// after BeginRun can raise it.
        /// </summary>
        public float DeathRetain;
        public bool ForgeApplied;
        /// <summary>
        /// True only while Explode is looping, so a kill reported during that loop does not start a
        /// nested explosion.
        /// </summary>
        private bool _inExplosion;

        /// <summary>
        /// Applied in AddOrbValue when an orb is collected, not when it drops: an orb worth 2 at a
        /// multiplier of 1.5 adds 3.
        /// </summary>
        public float SalvageMultiplier = 1f;

        // summary
        public float FinalTime, FinalSalvage;
        public int FinalKills, FinalLevel;

        private Transform _entityRoot;
        private float _spawnTimer;
        /// <summary>
        /// Advances on unscaled time, so it keeps counting while timeScale is 0 on the level-up,
        /// extracted and dead screens.
        /// </summary>
        private float _pulse;

        private const string Prefix = "vf_";

        public bool IsRunning { get { return State == RunState.Running; } }

        private void Awake()
        {
            Instance = this;
            // Copies the persisted Meta totals so the displayed values are correct before any run
            // starts.
            TotalSalvage = Meta.Total;
            BestRunSalvage = Meta.Best;
            Runs = Meta.Runs;
            // All spawned enemies, projectiles and orbs are parented under this object to keep the
            // hierarchy grouped.
            GameObject ents = new GameObject("Entities");
            _entityRoot = ents.transform;
        }

        public void BeginRun()
        {
            State = RunState.Running;
            Time.timeScale = 1f;
            RunTime = 0f;
            Chaos = 0f;
            SalvageCarried = 0f;
            Kills = 0;
            Level = 1;
            Xp = 0f;
            XpNext = 6f;
            WardenSpawned = false;
            ChosenUpgrades = 0;
            // The first spawn comes 0.7 seconds into the run rather than on the first frame.
            _spawnTimer = 0.7f;
            // The run count is saved when the run starts, so a run that is abandoned still counts.
            Runs++;
            Meta.Runs = Runs;
            TotalSalvage = Meta.Total;
            DeathRetain = 0f;
            // apply the permanent Forge upgrades at the moment the player is actually spawned
            if (!ForgeApplied) { Meta.ApplyForge(PlayerController.I, this); ForgeApplied = true; }
            // validation hook: grant every Augment up front for the combined-stack run
            if (GrantAll && PlayerController.I != null)
                foreach (UpgradeId id in System.Enum.GetValues(typeof(UpgradeId)))
                {
                    // Applies each UpgradeId value once, whether or not that value is in the
                    // RollUpgrades pool. The description string returned through out is ignored.
                    string _d; PlayerController.I.ApplyUpgrade(id, out _d);
                }
        }

        public void EnterHangar()
        {
            State = RunState.Hangar;
            Time.timeScale = 1f;
            TotalSalvage = Meta.Total;
            BestRunSalvage = Meta.Best;
            Offer.Clear();
            Debug.Log("[VOIDFORGED] Hangar entered — banked salvage " + Meta.Total + ", runs " + Meta.Runs);
        }

        private void Update()
        {
            // RunTime uses scaled deltaTime, which is 0 while the game is paused. So run time and
            // spawning freeze during level-up choices and on the end screens.
            _pulse += Time.unscaledDeltaTime;

            if (State == RunState.Running)
            {
                RunTime += Time.deltaTime;
                UpdateSpawning();
                CheckLevelUp();
                Prune();
                return;
            }

            if (State == RunState.LevelUp)
            {
                if (AutoPick)
                {
                    // Picks a random offered index once per frame until Choose switches the state
                    // back to Running.
                    if (Offer.Count > 0) Choose(Random.Range(0, Offer.Count));
                    return;
                }
                // Keys map to offer indices 0 to 2. Choose ignores an index beyond the current
                // offer count.
                if (Input.GetKeyDown(KeyCode.Alpha1)) Choose(0);
                else if (Input.GetKeyDown(KeyCode.Alpha2)) Choose(1);
                else if (Input.GetKeyDown(KeyCode.Alpha3)) Choose(2);
                return;
            }

            if (State == RunState.Extracted || State == RunState.Dead)
            {
                if (Input.GetKeyDown(KeyCode.R)) { AutoDeploy = true; Restart(); }
                return;
            }
        }

        // ------------------------------------------------------------------
        // Spawning
        // ------------------------------------------------------------------
        private void UpdateSpawning()
        {
            // While the cap is reached the timer is not decremented, so spawning resumes with
            // whatever time was left.
            if (Enemies.Count >= MaxEnemies) return;
            _spawnTimer -= Time.deltaTime;
            if (_spawnTimer > 0f) return;

            // The interval shrinks by 0.0028 seconds per second of run time. At 100 s it is 1.0 -
            // 0.28 = 0.72 s, and it bottoms out at 0.18 s after about 293 s.
            float interval = Mathf.Max(0.18f, 1.0f - RunTime * 0.0028f);
            _spawnTimer = interval;

            // One enemy per spawn until 50 s, two from 50 s, and three from 100 s onward. At 110
            // s, hpScale has reached 2.
            int batch = Mathf.Clamp(1 + Mathf.FloorToInt(RunTime / 50f), 1, 3);
            float hpScale = 1f + RunTime / 110f; // HP only, so the swarm stays playable late
            for (int i = 0; i < batch && Enemies.Count < MaxEnemies; i++)
                SpawnEnemy(hpScale);
        }

        private void SpawnEnemy(float hpScale)
        {
            // ~74% chasers, ~26% brutes
            Enemy.Kind kind = Random.value < 0.74f ? Enemy.Kind.Chaser : Enemy.Kind.Brute;
            SpawnKind(kind, hpScale);
        }

        private void SpawnKind(Enemy.Kind kind, float hpScale)
        {
            Vector3 pc = PlayerController.I != null ? PlayerController.I.transform.position : Vector3.zero;
            float ang = Random.value * Mathf.PI * 2f;
            float dist = Random.Range(26f, 32f);
            // Places the spawn at a random angle, 26 to 32 units from the player on the XZ plane.
            Vector3 pos = pc + new Vector3(Mathf.Cos(ang) * dist, 0f, Mathf.Sin(ang) * dist);
            // Clamping to the arena can pull a spawn closer than 26 units when the player is near
            // an edge.
            pos.x = Mathf.Clamp(pos.x, -PlayerController.ArenaBound, PlayerController.ArenaBound);
            pos.z = Mathf.Clamp(pos.z, -PlayerController.ArenaBound, PlayerController.ArenaBound);
            pos.y = 0f;
            Enemy e = Enemy.Create(kind, pos, hpScale, _entityRoot);
            Enemies.Add(e);
        }

        // ------------------------------------------------------------------
        // Kills / drops
        // ------------------------------------------------------------------
        public void OnEnemyKilled(Enemy e)
        {
            // Kills reported outside a running run, such as while dead or extracted, give no
            // rewards.
            if (State != RunState.Running) return;
            Kills++;
            Chaos += e.chaosValue;
            Xp += e.xpValue;

            PlayerController p = PlayerController.I;
            if (p != null)
            {
                if (p.LifestealPerKill > 0f) p.Heal(p.LifestealPerKill);
                // Centred on the dying enemy, which Explode skips. The _inExplosion check stops
                // enemies killed by the blast from detonating in turn.
                if (p.ExplodeRadius > 0f && !_inExplosion) Explode(e.transform.position, p.ExplodeRadius, p.ExplodeDamage, e);
            }

            // scatter salvage into several small pickups so it all flies in
            int pickups = Mathf.Clamp(Mathf.RoundToInt(e.lootValue), 1, 7);
            float each = e.lootValue / pickups;
            for (int i = 0; i < pickups; i++)
            {
                Vector3 off = new Vector3(Random.Range(-0.5f, 0.5f), 0f, Random.Range(-0.5f, 0.5f));
                Orbs.Add(LootOrb.Create(e.transform.position + off, each, _entityRoot));
            }

            if (e.kind == Enemy.Kind.Warden)
            {
                GameBootstrap.I.Shake(1.1f);
                // A Warden also drops twelve bonus orbs of 6 each, on top of its normal loot,
                // scattered within 2.5 units on the ground plane.
                for (int i = 0; i < 12; i++)
                {
                    Vector3 off = Random.insideUnitSphere * 2.5f; off.y = 0f;
                    Orbs.Add(LootOrb.Create(e.transform.position + off, 6f, _entityRoot));
                }
            }
            else GameBootstrap.I.Shake(0.07f);

            // Chaos is only checked here, on a kill, so the Warden appears once per run on the
            // first kill that brings Chaos to 80 or more. Its HP scale at 130 s is 1 + 130/260 =
            // 1.5.
            if (!WardenSpawned && Chaos >= 80f)
            {
                WardenSpawned = true;
                SpawnKind(Enemy.Kind.Warden, 1f + RunTime / 260f);
                GameBootstrap.I.Shake(1.2f);
            }
        }

        // AoE detonation (no re-entrancy: the _inExplosion guard stops chain-reactions).
        private void Explode(Vector3 pos, float radius, float damage, Enemy source)
        {
            _inExplosion = true;
            float r2 = radius * radius;
            // Distance is measured on the XZ plane against the squared radius, so height
            // differences are ignored. Null entries and the source enemy are skipped.
            for (int i = Enemies.Count - 1; i >= 0; i--)
            {
                Enemy e = Enemies[i];
                if (e == null || e == source) continue;
                Vector3 d = e.transform.position - pos; d.y = 0f;
                if (d.sqrMagnitude > r2) continue;
                e.TakeDamage(damage, false);
            }
            // Cleared before the visual effects run, so only damage dealt inside the loop is
            // protected by the flag.
            _inExplosion = false;
            Fx.Burst(pos, new Color(1f, 0.62f, 0.24f), 13, 9f, Mathf.Max(0.8f, radius * 0.34f), 0.34f, 2.2f);
            Fx.Flash(pos, new Color(1f, 0.72f, 0.32f), radius * 1.7f, 0.2f, 2.4f);
        }

        // ------------------------------------------------------------------
        // Augment choice
        // ------------------------------------------------------------------
        private void CheckLevelUp()
        {
            // Handles at most one level per frame. Leftover XP carries over: with 8 XP against 6
            // needed, 2 remains, and any further level triggers on a later running frame.
            if (Xp < XpNext) return;
            Xp -= XpNext;
            Level++;
            // Uses the new Level. Level 2 needs round(17) = 17. Level 3 gives 22.5, which
            // Mathf.Round rounds to the even number, 22.
            XpNext = Mathf.Round(6f + Level * 5.5f);
            Offer.Clear();
            Offer.AddRange(RollUpgrades(3));
            State = RunState.LevelUp;
            // Pausing time here also stops spawning, RunTime and scaled movement until Choose sets
            // timeScale back to 1.
            Time.timeScale = 0f;
            SoundManager.PlayLevelUp();
        }

        // Rarity + Relic pool: Relics are rarer and some unlock with lifetime salvage.
        public List<UpgradeOption> RollUpgrades(int n)
        {
            List<UpgradeOption> pool = new List<UpgradeOption>
            {
                new UpgradeOption { Id = UpgradeId.Damage,          Glyph="DMG", Title="OVERCHARGE CORE",   Desc="+30% weapon damage",              Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.FireRate,        Glyph="ROF", Title="CYCLER TWEAK",      Desc="+22% fire rate",                  Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.ExtraProjectile, Glyph="SPL", Title="SPLIT BARREL",      Desc="+1 projectile (spread)",          Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.MoveSpeed,       Glyph="SPD", Title="THRUSTERS",         Desc="+12% move speed",                 Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.PickupRadius,    Glyph="MAG", Title="TRACTOR FIELD",     Desc="+40% salvage pickup radius",      Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.MaxHealth,       Glyph="HUL", Title="PLATE WELD",        Desc="+25 max hull, fully repaired",    Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.Pierce,          Glyph="PEN", Title="PIERCE ROUNDS",     Desc="+1 projectile pierce",            Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.ProjSpeed,       Glyph="VEL", Title="COIL ACCELERATOR",  Desc="+18% bolt speed & range",         Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.DashCooldown,    Glyph="DSH", Title="PHASE CAPACITOR",   Desc="-22% dash cooldown",              Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.Magnetism,       Glyph="AUT", Title="SALVAGE DRONE",     Desc="+18% salvage value",              Rarity=Rarity.Common },
                new UpgradeOption { Id = UpgradeId.CritMatrix,      Glyph="CRT", Title="CRIT MATRIX",       Desc="+15% crit chance, crits hit 2.4x",Rarity=Rarity.Rare },
                new UpgradeOption { Id = UpgradeId.Overclock,       Glyph="OVC", Title="OVERCLOCK",         Desc="fire rate rises as hull falls",   Rarity=Rarity.Rare },
                new UpgradeOption { Id = UpgradeId.ExplosiveRounds, Glyph="XPL", Title="EXPLOSIVE ROUNDS",  Desc="kills detonate for area damage",  Rarity=Rarity.Rare },
                new UpgradeOption { Id = UpgradeId.ChainLightning,  Glyph="ARC", Title="CHAIN LIGHTNING",   Desc="shots arc to 3 nearby foes",      Rarity=Rarity.Relic },
                new UpgradeOption { Id = UpgradeId.VampiricPlating, Glyph="VMP", Title="VAMPIRIC PLATING",  Desc="repair 1 hull per kill",          Rarity=Rarity.Relic },
                new UpgradeOption { Id = UpgradeId.OrbitalSentry,   Glyph="SAT", Title="ORBITAL SENTRY",    Desc="a drone fights alongside you",    Rarity=Rarity.Relic }
            };
            // filter unlock-gated relics by lifetime banked salvage
            var avail = new List<UpgradeOption>();
            for (int i = 0; i < pool.Count; i++)
            {
                int gate = RelicUnlockAt(pool[i].Id);
                // A gate of 0 means the entry is always available. Gated relics appear once
                // lifetime banked salvage reaches their threshold.
                if (gate <= 0 || Meta.Total >= gate) avail.Add(pool[i]);
            }

            var picks = new List<UpgradeOption>();
            // Draws without replacement, so the offers never repeat and there are fewer than n of
            // them when the pool is smaller than n.
            int take = Mathf.Min(n, avail.Count);
            for (int k = 0; k < take; k++)
            {
                float total = 0f;
                // The total is recomputed after each removal. With all sixteen entries it is 10 +
                // 3×0.42 + 3×0.17 = 11.77.
                for (int i = 0; i < avail.Count; i++) total += RarityWeight(avail[i].Rarity);
                float roll = Random.value * total;
                // Defaults to the last entry in case floating-point error leaves the roll slightly
                // above 0 after the loop.
                int idx = avail.Count - 1;
                for (int i = 0; i < avail.Count; i++)
                {
                    roll -= RarityWeight(avail[i].Rarity);
                    if (roll <= 0f) { idx = i; break; }
                }
                picks.Add(avail[idx]);
                avail.RemoveAt(idx);
            }
            return picks;
        }

        private static float RarityWeight(Rarity r)
        {
            // Common 1, Rare 0.42, and any other rarity 0.17. So a single Relic is about a sixth
            // as likely as a single Common.
            return r == Rarity.Common ? 1f : (r == Rarity.Rare ? 0.42f : 0.17f);
        }

        private static int RelicUnlockAt(UpgradeId id)
        {
            switch (id)
            {
                case UpgradeId.ChainLightning:  return 350;
                case UpgradeId.VampiricPlating: return 650;
                case UpgradeId.OrbitalSentry:   return 1100;
                default: return 0;
            }
        }

        public void Choose(int index)
        {
            // Rejects out-of-range indices and leaves the state as LevelUp, so an invalid key
            // press does not resume the run.
            if (index < 0 || index >= Offer.Count) return;
            UpgradeOption pick = Offer[index];
            if (PlayerController.I != null) { string _d; PlayerController.I.ApplyUpgrade(pick.Id, out _d); }
            ChosenUpgrades++;
            Debug.Log("[VOIDFORGED] AUGMENT " + pick.Title + " [" + pick.Rarity + "]");
            State = RunState.Running;
            Time.timeScale = 1f;
            Offer.Clear();
        }

        // ------------------------------------------------------------------
        // Run end
        // ------------------------------------------------------------------
        public void AddSalvage(float amount) { SalvageCarried += amount; }
        public void AddOrbValue(float v) { AddSalvage(v * SalvageMultiplier); }

        public void OnExtracted()
        {
            if (State != RunState.Running) return;
            State = RunState.Extracted;
            Time.timeScale = 0f;
            FinalTime = RunTime;
            FinalKills = Kills;
            FinalLevel = Level;
            FinalSalvage = SalvageCarried;
            // Extracting keeps 100% of carried salvage; bank it now so it persists.
            int banked = Mathf.RoundToInt(SalvageCarried);
            TotalSalvage = Meta.Total + banked;
            Meta.Total = TotalSalvage;
            if (banked > BestRunSalvage) { BestRunSalvage = banked; Meta.Best = banked; }
            SoundManager.PlayExtract();
        }

        public void OnDeath()
        {
            if (State != RunState.Running) return;
            State = RunState.Dead;
            Time.timeScale = 0f;
            FinalTime = RunTime;
            FinalKills = Kills;
            FinalLevel = Level;
            // death loses the carried salvage, except the DeathRetain share
            int banked = Mathf.FloorToInt(SalvageCarried * DeathRetain);
            FinalSalvage = banked;
            if (banked > 0) { TotalSalvage = Meta.Total + banked; Meta.Total = TotalSalvage; }
            Meta.Runs = Runs;
            SoundManager.PlayKill(true);
            GameBootstrap.I.Shake(1.3f);
        }

        public void Restart()
        {
            Time.timeScale = 1f;
            var scene = SceneManager.GetActiveScene();
            // buildIndex is negative for a scene that is not in the build list, and in that case
            // the scene at index 0 is loaded instead.
            SceneManager.LoadScene(scene.buildIndex >= 0 ? scene.buildIndex : 0);
        }

        private void Prune()
        {
            // Iterates backwards so RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = Enemies.Count - 1; i >= 0; i--) if (Enemies[i] == null) Enemies.RemoveAt(i);
            for (int i = Projectiles.Count - 1; i >= 0; i--) if (Projectiles[i] == null) Projectiles.RemoveAt(i);
            for (int i = Orbs.Count - 1; i >= 0; i--) if (Orbs[i] == null) Orbs.RemoveAt(i);
        }

        public float Pulse { get { return _pulse; } }
    }
}
