/*
 * Lets the player end a run by standing inside a circular zone and holding E. Progress fills while
 * channeling and drains otherwise, and reaching full calls RunManager.OnExtracted. The zone also
 * pulses and spins.
 */
using UnityEngine;

namespace Voidforged
{
    public class ExtractionZone : MonoBehaviour
    {
        public float radius = 3.2f;
        public float channelTime = 3.5f;

        public float Progress;   // 0..1
        public bool PlayerInside;
        public bool Channeling;

        Vector3 _baseScale;
        float _pulse;

        void Awake() { _baseScale = transform.localScale; }

        void Update()
        {
            // Pulse and spin use unscaled time while progress uses scaled time, so the zone keeps
            // animating when time is stopped but progress does not advance.
            float dt = Time.unscaledDeltaTime;
            _pulse += dt;
            var player = PlayerController.I;
            var rm = RunManager.Instance;
            if (player == null || rm == null) return;

            var p = new Vector3(player.transform.position.x, 0f, player.transform.position.z);
            var c = new Vector3(transform.position.x, 0f, transform.position.z);
            // Distance is measured on the XZ plane, ignoring height.
            PlayerInside = Vector3.Distance(p, c) <= radius;

            Channeling = PlayerInside && rm.IsRunning && Input.GetKey(KeyCode.E);
            if (Channeling)
            {
                // With channelTime 3.5, a full channel takes 3.5 seconds; values below 0.5 are
                // treated as 0.5.
                Progress += Time.deltaTime / Mathf.Max(0.5f, channelTime);
                if (Progress >= 1f)
                {
                    Progress = 1f;
                    rm.OnExtracted();
                }
            }
            else if (Progress > 0f)
            {
                // When E is released, progress drains at 0.65 per second, so a full bar empties in
                // about 1.5 seconds.
                Progress = Mathf.Max(0f, Progress - Time.deltaTime * 0.65f);
            }

            // Gentle pulse that widens as extraction progresses.
            float s = 1f + Mathf.Sin(_pulse * 2.2f) * 0.02f + Progress * 0.07f;
            transform.localScale = new Vector3(_baseScale.x * s, _baseScale.y, _baseScale.z * s);
            transform.Rotate(0f, 20f * dt, 0f, Space.World);
        }
    }
}
