/*
 * Builds the three swarm enemy kinds and drives them each frame. Create fills stats and looks from
 * a per-kind table and scales health by hpScale. It parents a spinning body mesh and a glow under
 * a root that carries position, scale and stats. Update steers the root over the ground toward the
 * player inside a fixed square, deals contact damage on a cooldown, and plays the hit squash.
 * TakeDamage lowers hp and starts that squash, and Die plays the death effects and reports to
 * RunManager before destroying the object.
 */
using UnityEngine;

namespace Voidforged
{
    public class Enemy : MonoBehaviour
    {
        public enum Kind { Chaser, Brute, Warden }

        public Kind kind;
        public float hp;
        public float maxHp;
        public float speed;
        public float contactDamage;
        public float radius;
        public float xpValue;
        public float lootValue;
        public float chaosValue;

        /// <summary>
        /// Seconds left before contact damage can land again. It starts at zero, so the first touch
        /// hits at once.
        /// </summary>
        float _contactCooldown;
        Vector3 _baseScale = Vector3.one;
        float _glowBase = 1f;
        /// <summary>
        /// Hit squash strength, set by TakeDamage and decayed in Update: 1 for a normal hit, 1.5
        /// for a crit.
        /// </summary>
        float _punch;
        Transform _body;
        float _spin;
        Color _glowColor;

        public static Enemy Create(Kind kind, Vector3 pos, float hpScale, Transform parent)
        {
            var go = new GameObject("Swarm_" + kind);
            var mf = go.AddComponent<MeshFilter>();
            var mr = go.AddComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

            var e = go.AddComponent<Enemy>();
            e.kind = kind;

            Vector3 scale;
            float y;
            Mesh mesh;
            Material mat;
            float glowPower;
            Color glow;
            // Each case sets stats, mesh, material, resting height and glow. Any kind not listed
            // falls back to the Chaser values.
            switch (kind)
            {
                case Kind.Brute:
                    mat = GameBootstrap.I.MatBrute;
                    mesh = VfMesh.Shard();
                    scale = new Vector3(1.55f, 1.70f, 1.55f);
                    y = 0.78f;
                    e.maxHp = 85f; e.speed = 1.85f; e.contactDamage = 15f;
                    e.radius = 0.88f; e.xpValue = 9f; e.lootValue = 5f; e.chaosValue = 4f;
                    glowPower = 3.4f;
                    glow = new Color(1f, 0.58f, 0.22f);
                    break;
                case Kind.Warden:
                    mat = GameBootstrap.I.MatWarden;
                    mesh = VfMesh.Shard();
                    scale = new Vector3(2.6f, 3.1f, 2.6f);
                    y = 2.9f;
                    e.maxHp = 900f; e.speed = 1.55f; e.contactDamage = 26f;
                    e.radius = 1.65f; e.xpValue = 60f; e.lootValue = 42f; e.chaosValue = 0f;
                    glowPower = 9.0f;
                    glow = new Color(0.66f, 0.50f, 1f);
                    break;
                default:
                    mat = GameBootstrap.I.MatChaser;
                    mesh = VfMesh.Octahedron();
                    scale = new Vector3(0.66f, 0.72f, 0.66f);
                    y = 0.58f;
                    e.maxHp = 18f; e.speed = 3.45f; e.contactDamage = 7f;
                    e.radius = 0.44f; e.xpValue = 2f; e.lootValue = 1f; e.chaosValue = 1f;
                    glowPower = 1.9f;
                    glow = new Color(1f, 0.26f, 0.36f);
                    break;
            }

            mr.sharedMaterial = mat;
            e._glowColor = glow;
            e._glowBase = glowPower;
            e.maxHp *= hpScale;
            e.hp = e.maxHp;
            // Tougher spawns also move faster, by up to 16%. For example, hpScale 1.25 gives t =
            // 0.5 and a 1.08 multiplier, hpScale 1.5 or more gives the full 1.16, and hpScale at
            // or below 1 leaves speed unchanged.
            e.speed *= Mathf.Lerp(1f, 1.16f, Mathf.Clamp01((hpScale - 1f) * 2f));

            go.transform.SetParent(parent, true);
            // Only pos.x and pos.z are used, because the height comes from the per-kind table.
            go.transform.position = new Vector3(pos.x, y, pos.z);
            go.transform.localScale = scale;
            // Kept so that the hit squash in Update scales relative to the resting size.
            e._baseScale = scale;

            var body = new GameObject("Body");
            body.transform.SetParent(go.transform, false);
            body.AddComponent<MeshFilter>().sharedMesh = mesh;
            var bmr = body.AddComponent<MeshRenderer>();
            bmr.sharedMaterial = mat;
            e._body = body.transform;

            // Body spin in degrees per second: Chaser 240, Brute 70, Warden 40.
            e._spin = kind == Kind.Brute ? 70f : kind == Kind.Chaser ? 240f : 40f;

            var gs = GlowSprite.Attach(go.transform, Vector3.zero, glow, glowPower, kind == Kind.Warden ? 0.55f : 0.75f);
            gs.pulseAmount = kind == Kind.Warden ? 0.1f : 0.05f;
            gs.pulseSpeed = 2.4f;

            if (kind == Kind.Warden)
            {
                // Thin ring above the body — sells "boss" scale.
                var halo = new GameObject("Halo");
                halo.transform.SetParent(go.transform, false);
                halo.transform.localPosition = new Vector3(0f, 0.28f, 0f);
                halo.transform.localScale = new Vector3(1.9f, 1f, 1.9f);
                halo.AddComponent<MeshFilter>().sharedMesh = VfMesh.Ring(28, 0.86f, 1.0f);
                var hmr = halo.AddComponent<MeshRenderer>();
                hmr.sharedMaterial = GameBootstrap.I.MatProjectile;
                hmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            return e;
        }

        void Update()
        {
            if (RunManager.Instance == null || !RunManager.Instance.IsRunning) return;
            var player = PlayerController.I;
            if (player == null) return;

            Vector3 toPlayer = player.transform.position - transform.position;
            toPlayer.y = 0f;
            float dist = toPlayer.magnitude;
            // Skips steering when the enemy is on top of the player, which avoids dividing by a
            // near-zero distance and looking along a zero vector.
            if (dist > 0.001f)
            {
                var move = (toPlayer / dist) * speed * Time.deltaTime;
                var pos = transform.position + move;
                // Movement is clamped to a 66-unit square centred on the origin, and height is
                // kept from the current position.
                const float bound = 33f;
                pos.x = Mathf.Clamp(pos.x, -bound, bound);
                pos.z = Mathf.Clamp(pos.z, -bound, bound);
                transform.position = new Vector3(pos.x, transform.position.y, pos.z);
                transform.rotation = Quaternion.Slerp(transform.rotation,
                    Quaternion.LookRotation(toPlayer),
                    1f - Mathf.Exp(-9f * Time.deltaTime));
            }

            if (_contactCooldown > 0f) _contactCooldown -= Time.deltaTime;
            // Contact reach is the radius plus 0.62, which is 1.06 for a Chaser. The cooldown
            // limits hits to one every 0.65 seconds.
            if (dist < radius + 0.62f && _contactCooldown <= 0f)
            {
                player.TakeDamage(contactDamage);
                _contactCooldown = 0.65f;
            }

            if (_punch > 0f)
            {
                // Decays at 6.5 per second, so a normal hit enlarges the enemy by 22% and settles
                // in about 0.15 seconds. The last pass runs with _punch at 0 and restores the base
                // scale exactly.
                _punch = Mathf.Max(0f, _punch - Time.deltaTime * 6.5f);
                var s = 1f + _punch * 0.22f;
                transform.localScale = new Vector3(_baseScale.x * s, _baseScale.y * s, _baseScale.z * s);
            }

            if (_body != null) _body.Rotate(0f, _spin * Time.deltaTime, 0f, Space.Self);

            if (kind == Kind.Warden)
            {
                // The halo is looked up each frame by the name given to it in Create.
                var halo = transform.Find("Halo");
                if (halo != null) halo.Rotate(0f, 160f * Time.deltaTime, 0f, Space.Self);
            }
        }

        public void TakeDamage(float amount, bool crit = false)
        {
            // Stops further hits from calling Die again before Destroy takes effect at the end of
            // the frame.
            if (hp <= 0f) return;
            hp -= amount;
            _punch = crit ? 1.5f : 1f;
            // Wardens get no per-hit flash. Other kinds flash in their glow colour, or in warm
            // yellow, larger and brighter, on a crit, with size taken from the kind's glow power.
            if (kind != Kind.Warden)
                Fx.Flash(transform.position, crit ? new Color(1f, 0.86f, 0.45f) : _glowColor,
                    _glowBase * (crit ? 0.58f : 0.30f), crit ? 0.16f : 0.10f, crit ? 2.8f : 1.6f);
            if (hp <= 0f) Die();
        }

        void Die()
        {
            Vector3 pos = transform.position;
            float glow = _glowBase * 0.22f;

            SoundManager.PlayKill(kind != Kind.Chaser);
            if (kind == Kind.Warden)
            {
                Fx.Burst(pos, new Color(0.68f, 0.52f, 1f), 34, 13f, glow, 0.85f, 2.4f);
                Fx.Flash(pos, new Color(0.85f, 0.75f, 1f), 14f, 0.5f, 3.2f);
                GameBootstrap.I.Shake(0.55f);
            }
            else
            {
                Fx.Burst(pos, _glowColor, kind == Kind.Brute ? 14 : 7, 8f, glow, 0.42f, 1.8f);
                Fx.Flash(pos, _glowColor, _glowBase * 0.55f, 0.18f, 2f);
            }

            // Reported before Destroy, which only removes the object at the end of the frame, so
            // the handler can still read this enemy.
            if (RunManager.Instance != null) RunManager.Instance.OnEnemyKilled(this);
            Destroy(gameObject);
        }
    }
}
