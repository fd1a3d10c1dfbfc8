using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// A piece of salvage. Once the pilot comes within its pickup radius the orb flies to the pilot
    /// and its value is added to the salvage carried.
    /// </summary>
    public class LootOrb : MonoBehaviour
    {
        public float value;

        private bool _homing;
        private float _speed = 4f;

        /// <summary>
        /// Drops an orb worth value at pos, on the ground, under parent.
        /// </summary>
        public static LootOrb Create(Vector3 pos, float value, Transform parent)
        {
            var go = new GameObject("Salvage");
            go.transform.SetParent(parent, true);
            go.transform.position = new Vector3(pos.x, 0.35f, pos.z);
            GlowSprite.Attach(go.transform, Vector3.zero, new Color(0.45f, 1f, 0.6f), 1.5f, 0.4f);
            var orb = go.AddComponent<LootOrb>();
            orb.value = value;
            return orb;
        }

        void Update()
        {
            var rm = RunManager.Instance;
            var player = PlayerController.I;
            if (rm == null || !rm.IsRunning || player == null) return;

            var to = player.transform.position - transform.position;
            to.y = 0f;
            float dist = to.magnitude;
            // Once caught, the orb keeps homing even if the pilot moves away again.
            if (!_homing && dist > player.PickupRadius) return;
            _homing = true;
            if (dist <= 0.4f)
            {
                rm.AddOrbValue(value);
                Destroy(gameObject);
                return;
            }
            // Accelerates so it always catches a running pilot.
            _speed += 40f * Time.deltaTime;
            transform.position += to / dist * Mathf.Min(dist, _speed * Time.deltaTime);
        }
    }
}
