using System.Collections.Generic;
using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// A bolt that flies straight, hits each enemy at most once, passes through `pierce` of them
    /// and is gone when its life runs out.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        private const float ChainRange = 6f;
        private const float ChainDamageShare = 0.5f;

        private Vector3 _dir;
        private float _speed;
        private float _damage;
        private float _life;
        private int _pierce;
        private float _size;
        private readonly List<Enemy> _hit = new List<Enemy>();

        /// <summary>
        /// Fires a bolt from pos along dir and registers it with the run.
        /// </summary>
        public static Projectile Spawn(Vector3 pos, Vector3 dir, float speed, float damage, float life, int pierce, float size)
        {
            var go = new GameObject("Bolt");
            go.transform.position = pos;
            go.transform.rotation = Quaternion.LookRotation(dir);
            go.transform.localScale = Vector3.one * size;
            go.AddComponent<MeshFilter>().sharedMesh = VfMesh.Octahedron();
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = GameBootstrap.I.MatProjectile;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            var p = go.AddComponent<Projectile>();
            p._dir = dir;
            p._speed = speed;
            p._damage = damage;
            p._life = life;
            p._pierce = pierce;
            p._size = size;
            RunManager.Instance.Projectiles.Add(p);
            return p;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            _life -= dt;
            if (_life <= 0f) { Destroy(gameObject); return; }
            transform.position += _dir * (_speed * dt);

            var rm = RunManager.Instance;
            // Indexed, because a kill can add the Warden to the list while it is walked.
            for (int i = 0; i < rm.Enemies.Count; i++)
            {
                var e = rm.Enemies[i];
                if (e == null || e.hp <= 0f || _hit.Contains(e)) continue;
                var d = e.transform.position - transform.position;
                d.y = 0f;
                float reach = e.radius + _size;
                if (d.sqrMagnitude > reach * reach) continue;
                Hit(e);
                if (_pierce <= 0) { Destroy(gameObject); return; }
                _pierce--;
            }
        }

        private void Hit(Enemy e)
        {
            _hit.Add(e);
            var p = PlayerController.I;
            bool crit = p != null && Random.value < p.CritChance;
            e.TakeDamage(crit ? _damage * p.CritMultiplier : _damage, crit);
            if (p == null || p.ChainTargets <= 0) return;

            // Chain Lightning: the hit arcs on to the first other foes near the one struck.
            var from = e.transform.position;
            int arcs = 0;
            var enemies = RunManager.Instance.Enemies;
            for (int i = 0; i < enemies.Count && arcs < p.ChainTargets; i++)
            {
                var o = enemies[i];
                if (o == null || o == e || o.hp <= 0f) continue;
                var d = o.transform.position - from;
                d.y = 0f;
                if (d.sqrMagnitude > ChainRange * ChainRange) continue;
                arcs++;
                o.TakeDamage(_damage * ChainDamageShare, false);
                Fx.Flash(o.transform.position, new Color(0.6f, 0.8f, 1f), 0.9f, 0.12f, 2.6f);
            }
        }
    }
}
