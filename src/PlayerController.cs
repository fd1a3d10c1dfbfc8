/*
 * Moves the pilot and fires its gun each frame while a run is live, and holds the stats that
 * upgrades raise. Update turns WASD into a unit direction and lets a dash override it for a short
 * burst. It then clamps the result to the square arena and ticks the gun, which aims at the
 * nearest living enemy within bolt range and fires a fan of projectiles on a fire-rate timer.
 * TakeDamage reports death to RunManager once, when hull first reaches zero.
 */
using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// The pilot: moves and dashes on the keys, fires by itself at the nearest enemy, and carries
    /// every stat that the augments change.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public static PlayerController I;
        /// <summary>
        /// Half-width of the square arena: the pilot's X and Z are clamped to -32..32.
        /// </summary>
        public const float ArenaBound = 32f;

        public float Hp = 100f;
        public float MaxHp = 100f;
        public float MoveSpeed = 8f;
        public float Damage = 10f;
        public float FireRate = 3.2f;   // shots per second
        public int Bolts = 1;
        /// <summary>
        /// Enemies a bolt passes through after its first hit; at 0 the bolt is destroyed on that
        /// first hit.
        /// </summary>
        public int Pierce;
        public float BoltSpeed = 24f;
        /// <summary>
        /// Seconds a bolt lives; with speed 24 this gives the 18-unit Range the gun aims within.
        /// </summary>
        public float BoltLife = 0.75f;
        public float PickupRadius = 2.4f;
        public float DashCooldown = 1.4f;
        public float CritChance;
        public float CritMultiplier = 1.5f;
        public bool Overclock;
        public float ExplodeRadius;
        public float ExplodeDamage;
        public int ChainTargets;
        public float LifestealPerKill;

        /// <summary>
        /// A dash lasts 0.16 s at 3.2 times move speed: at the base speed of 8 that is 25.6
        /// units/s, about 4.1 units per dash.
        /// </summary>
        private const float DashTime = 0.16f;
        private const float DashBoost = 3.2f;
        /// <summary>
        /// Starts at 0, so the first shot leaves as soon as an enemy is in range.
        /// </summary>
        private float _fireTimer;
        private float _dashTimer;
        private float _dashCooldownLeft;
        private Vector3 _dashDir;
        private Vector3 _facing = new Vector3(0f, 0f, 1f);

        // Bolts fly for a fixed time, so faster bolts also reach further.
        public float Range { get { return BoltSpeed * BoltLife; } }

        private void Awake()
        {
            I = this;
        }

        private void Update()
        {
            var rm = RunManager.Instance;
            // Outside a live run the pilot neither moves nor fires, and its dash and fire timers
            // stand still.
            if (rm == null || !rm.IsRunning) return;
            float dt = Time.deltaTime;

            var move = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) move.z += 1f;
            if (Input.GetKey(KeyCode.S)) move.z -= 1f;
            if (Input.GetKey(KeyCode.D)) move.x += 1f;
            if (Input.GetKey(KeyCode.A)) move.x -= 1f;
            // Normalized so diagonals are no faster: W+D gives about (0.71, 0, 0.71) instead of a
            // length of 1.41.
            move = move.normalized;
            if (move.sqrMagnitude > 0f) _facing = move;

            _dashCooldownLeft -= dt;
            if (Input.GetKeyDown(KeyCode.Space) && _dashCooldownLeft <= 0f)
            {
                _dashDir = _facing;
                _dashTimer = DashTime;
                _dashCooldownLeft = DashCooldown;
            }
            var velocity = move * MoveSpeed;
            if (_dashTimer > 0f)
            {
                _dashTimer -= dt;
                velocity = _dashDir * (MoveSpeed * DashBoost);
            }

            var pos = transform.position + velocity * dt;
            pos.x = Mathf.Clamp(pos.x, -ArenaBound, ArenaBound);
            pos.z = Mathf.Clamp(pos.z, -ArenaBound, ArenaBound);
            transform.position = pos;

            UpdateGun(dt);
        }

        private void UpdateGun(float dt)
        {
            _fireTimer -= dt;
            // Once the timer runs out it stays at or below zero until a target appears, so the
            // shot goes out on the first frame an enemy is in range.
            if (_fireTimer > 0f) return;
            var target = NearestEnemy(Range);
            if (target == null) return;
            var dir = target.transform.position - transform.position;
            dir.y = 0f;
            // An enemy almost exactly on the pilot gives no usable direction, so the shot waits.
            if (dir.sqrMagnitude < 0.0001f) return;
            dir.Normalize();

            float rate = FireRate;
            // Overclock: up to double fire rate as the hull empties.
            if (Overclock) rate *= 1f + (1f - Hp / MaxHp);
            // Base 3.2 shots/s gives 0.3125 s between shots; with Overclock at half hull the rate
            // becomes 4.8 and the gap about 0.21 s.
            _fireTimer = 1f / rate;

            // Extra bolts fan out 9 degrees apart around the aim.
            for (int i = 0; i < Bolts; i++)
            {
                // Centred on the aim: 3 bolts fly at -9, 0 and 9 degrees, and 2 bolts at -4.5 and
                // 4.5.
                float angle = (i - (Bolts - 1) * 0.5f) * 9f;
                var d = Quaternion.Euler(0f, angle, 0f) * dir;
                Projectile.Spawn(transform.position + d * 0.6f, d, BoltSpeed, Damage, BoltLife, Pierce, 0.25f);
            }
            SoundManager.PlayShoot();
        }

        /// <summary>
        /// The nearest live enemy within range on the XZ plane, or null.
        /// </summary>
        public Enemy NearestEnemy(float range)
        {
            var rm = RunManager.Instance;
            if (rm == null) return null;
            Enemy best = null;
            // The search radius shrinks to each closer enemy found, so the last one kept is the
            // nearest. The range edge counts, and an enemy at exactly the current best distance
            // replaces it.
            float bestSq = range * range;
            foreach (var e in rm.Enemies)
            {
                if (e == null || e.hp <= 0f) continue;
                var d = e.transform.position - transform.position;
                d.y = 0f;
                if (d.sqrMagnitude > bestSq) continue;
                bestSq = d.sqrMagnitude;
                best = e;
            }
            return best;
        }

        /// <summary>
        /// Hull down by amount; at 0 the run ends in death.
        /// </summary>
        public void TakeDamage(float amount)
        {
            // Once dead, further hits are ignored so that OnDeath is called only once.
            if (Hp <= 0f) return;
            Hp = Mathf.Max(0f, Hp - amount);
            // Every hit shakes the camera by the same 0.12, whatever the damage.
            GameBootstrap.I.Shake(0.12f);
            if (Hp <= 0f && RunManager.Instance != null) RunManager.Instance.OnDeath();
        }

        public void Heal(float amount)
        {
            Hp = Mathf.Min(MaxHp, Hp + amount);
        }

        /// <summary>
        /// Applies one augment as its card describes it; desc says what changed.
        /// </summary>
        public void ApplyUpgrade(UpgradeId id, out string desc)
        {
            // Multiplying stats compound, so two Damage picks take 10 to 13 and then to 16.9.
            switch (id)
            {
                case UpgradeId.Damage:
                    Damage *= 1.3f;
                    desc = "damage " + Damage.ToString("0.0");
                    break;
                case UpgradeId.FireRate:
                    FireRate *= 1.22f;
                    desc = "fire rate " + FireRate.ToString("0.00") + "/s";
                    break;
                case UpgradeId.ExtraProjectile:
                    Bolts++;
                    desc = Bolts + " bolts";
                    break;
                case UpgradeId.MoveSpeed:
                    MoveSpeed *= 1.12f;
                    desc = "move speed " + MoveSpeed.ToString("0.0");
                    break;
                case UpgradeId.PickupRadius:
                    PickupRadius *= 1.4f;
                    desc = "pickup radius " + PickupRadius.ToString("0.0");
                    break;
                case UpgradeId.MaxHealth:
                    MaxHp += 25f;
                    Hp = MaxHp;
                    desc = "hull " + MaxHp;
                    break;
                case UpgradeId.Pierce:
                    Pierce++;
                    desc = "pierce " + Pierce;
                    break;
                case UpgradeId.ProjSpeed:
                    BoltSpeed *= 1.18f;
                    desc = "bolt speed " + BoltSpeed.ToString("0.0") + ", range " + Range.ToString("0.0");
                    break;
                case UpgradeId.DashCooldown:
                    DashCooldown *= 0.78f;
                    desc = "dash cooldown " + DashCooldown.ToString("0.00") + "s";
                    break;
                case UpgradeId.Magnetism:
                    // Magnetism changes the run's salvage multiplier, not a pilot stat.
                    RunManager.Instance.SalvageMultiplier += 0.18f;
                    desc = "salvage x" + RunManager.Instance.SalvageMultiplier.ToString("0.00");
                    break;
                case UpgradeId.CritMatrix:
                    CritChance += 0.15f;
                    // Chance stacks by 0.15 per pick, while the multiplier is set, not raised, to
                    // 2.4.
                    CritMultiplier = 2.4f;
                    desc = "crit " + Mathf.RoundToInt(CritChance * 100f) + "% at 2.4x";
                    break;
                case UpgradeId.Overclock:
                    Overclock = true;
                    desc = "overclock on";
                    break;
                case UpgradeId.ExplosiveRounds:
                    // Set to fixed values, so picking this augment again changes nothing; the same
                    // holds for the chain and lifesteal cases below.
                    ExplodeRadius = 2.8f;
                    ExplodeDamage = 16f;
                    desc = "kills explode";
                    break;
                case UpgradeId.ChainLightning:
                    ChainTargets = 3;
                    desc = "bolts arc to 3";
                    break;
                case UpgradeId.VampiricPlating:
                    LifestealPerKill = 1f;
                    desc = "1 hull per kill";
                    break;
                case UpgradeId.OrbitalSentry:
                    Drone.Spawn();
                    desc = "sentry drone";
                    break;
                default:
                    desc = "";
                    break;
            }
        }
    }
}
