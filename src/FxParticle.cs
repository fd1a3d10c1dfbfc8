/*
 * Provides short-lived glowing quads for hit and death effects. Fx.Burst and Fx.Flash both go
 * through Spawn, which creates a quad, gives it a glow material and attaches an FxParticle. Each
 * particle then faces the camera, drifts with drag, shrinks with its remaining life, and destroys
 * itself when that life runs out.
 */
using UnityEngine;

namespace Voidforged
{
    public class FxParticle : MonoBehaviour
    {
        public Vector3 vel;
        public float gravity;
        public float life = 0.4f;
        public float maxLife = 0.4f;
        public float drag = 2.4f;

        Vector3 _size;
        static Camera _cam;

        /// <summary>
        /// Spawn sets the quad's scale before adding this component, so this captures the intended
        /// full size.
        /// </summary>
        void Awake() { _size = transform.localScale; }

        void Update()
        {
            // Unscaled time keeps effects playing and expiring even when the time scale is zero.
            float dt = Time.unscaledDeltaTime;
            life -= dt;
            if (life <= 0f) { Destroy(gameObject); return; }

            // The camera is cached once in a static field shared by all particles. Copying its
            // rotation keeps each quad facing the view.
            if (_cam == null && GameBootstrap.I != null) _cam = GameBootstrap.I.Cam;
            if (_cam != null) transform.rotation = _cam.transform.rotation;

            transform.position += vel * dt;
            // Exponential drag: with Burst's drag of 3.2, speed falls to about 20% after half a
            // second.
            vel *= Mathf.Exp(-drag * dt);
            if (gravity != 0f) vel.y -= gravity * dt;

            float t = Mathf.Clamp01(life / Mathf.Max(0.0001f, maxLife));
            // Size shrinks linearly from full at spawn to 35% as life reaches zero.
            transform.localScale = _size * (0.35f + t * 0.65f);
        }
    }

    public static class Fx
    {
        public static void Burst(Vector3 pos, Color color, int count, float speed, float size, float life, float intensity = 1.4f)
        {
            for (int i = 0; i < count; i++)
            {
                var dir = Random.insideUnitSphere;
                // Flattening the vertical part before normalising spreads the burst mostly
                // sideways. The fallback to up covers a near-zero random vector.
                dir.y *= 0.45f;
                if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
                dir.Normalize();
                var p = pos + dir * Random.Range(0.05f, 0.35f);
                Spawn(p, dir * speed * Random.Range(0.55f, 1.45f), color,
                    size * Random.Range(0.6f, 1.35f), life * Random.Range(0.6f, 1.3f), intensity * Random.Range(0.7f, 1.2f), 3.2f);
            }
        }

        public static void Flash(Vector3 pos, Color color, float size, float life, float intensity = 2.2f)
        {
            // A flash is a single motionless particle with heavier drag.
            Spawn(pos, Vector3.zero, color, size, life, intensity, 6f);
        }

        static void Spawn(Vector3 pos, Vector3 vel, Color color, float size, float life, float intensity, float drag)
        {
            if (GameBootstrap.I == null) return;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "Fx";
            GameBootstrap.KillCollider(go);
            go.transform.position = pos;
            go.transform.localScale = Vector3.one * size;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = GameBootstrap.I.GlowMaterial(color, intensity);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            var fp = go.AddComponent<FxParticle>();
            fp.vel = vel;
            fp.life = life;
            fp.maxLife = life;
            fp.drag = drag;
            fp.gravity = 0f;
        }
    }
}
