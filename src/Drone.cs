/*
 * Spawns a helper object that circles the player and shoots at nearby enemies. The static Spawn
 * builds the object tree and sets the body reference and the first cooldown. Update runs only
 * while the run is active: it eases the drone toward a point on a circle above the player, spins
 * the body, and fires a projectile each time the cooldown has expired and the player returns an
 * enemy.
 */
using UnityEngine;

namespace Voidforged
{
    public class Drone : MonoBehaviour
    {
        public static void Spawn()
        {
            if (PlayerController.I == null) return;
            var go = new GameObject("Sentry Drone");
            go.transform.position = PlayerController.I.transform.position + new Vector3(2.4f, 1.6f, 0f);

            var body = new GameObject("Body");
            body.transform.SetParent(go.transform, false);
            body.AddComponent<MeshFilter>().sharedMesh = VfMesh.Octahedron();
            body.transform.localScale = Vector3.one * 0.44f;
            var r = body.AddComponent<MeshRenderer>();
            r.sharedMaterial = GameBootstrap.I.MatProjectile;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            GlowSprite.Attach(go.transform, Vector3.zero, new Color(0.5f, 0.95f, 1f), 1.6f, 0.7f);

            var d = go.AddComponent<Drone>();
            d._body = body.transform;
            // The first shot can come 0.4 seconds after spawning.
            d._fire = 0.4f;
        }

        float _angle;
        float _fire;
        Transform _body;

        void Update()
        {
            var player = PlayerController.I;
            var rm = RunManager.Instance;
            if (player == null || rm == null || !rm.IsRunning) return;

            float dt = Time.deltaTime;
            // At 2.1 radians per second, one lap takes about 3 seconds.
            _angle += 2.1f * dt;
            var offset = new Vector3(Mathf.Cos(_angle) * 2.4f, 1.6f, Mathf.Sin(_angle) * 2.4f);
            var target = player.transform.position + offset;
            // Exponential easing keeps the follow independent of frame rate: at 60 fps the drone
            // closes about 17% of the gap each frame.
            transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-11f * dt));
            if (_body != null) _body.Rotate(0f, 300f * dt, 0f, Space.Self);

            _fire -= dt;
            // The cooldown is reset only when a shot is fired, so with no target it stays expired
            // and the search repeats every frame.
            if (_fire > 0f) return;
            var enemy = player.NearestEnemy(18f);
            if (enemy == null) return;
            var dir = enemy.transform.position - transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) return;
            _fire = 0.55f;
            var d = dir.normalized;
            Projectile.Spawn(transform.position + d * 0.55f, d, 26f, Mathf.Max(4f, player.Damage * 0.45f), 1.1f, 0, 0.22f);
            SoundManager.PlayShoot();
        }
    }
}
