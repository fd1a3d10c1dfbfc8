using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// A glowing quad that faces the camera and pulses in size; the game's stand-in for light.
    /// </summary>
    public class GlowSprite : MonoBehaviour
    {
        public float pulseAmount;
        public float pulseSpeed = 2f;

        float _size;
        float _t;

        /// <summary>
        /// Adds a glow as a child of parent; the caller may then set its pulse.
        /// </summary>
        public static GlowSprite Attach(Transform parent, Vector3 localPos, Color color, float intensity, float size)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "Glow";
            GameBootstrap.KillCollider(go);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = Vector3.one * size;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = GameBootstrap.I.GlowMaterial(color, intensity);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            var gs = go.AddComponent<GlowSprite>();
            gs._size = size;
            return gs;
        }

        void Update()
        {
            // Unscaled, so glows keep breathing while the level-up offer pauses the run.
            _t += Time.unscaledDeltaTime;
            if (GameBootstrap.I != null && GameBootstrap.I.Cam != null)
                transform.rotation = GameBootstrap.I.Cam.transform.rotation;
            transform.localScale = Vector3.one * (_size * (1f + Mathf.Sin(_t * pulseSpeed) * pulseAmount));
        }
    }
}
