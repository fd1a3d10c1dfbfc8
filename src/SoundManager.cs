using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// Short synthesised tones, since the game ships no sound assets. Each is made once and played
    /// through one AudioSource on the bootstrap; with no bootstrap, nothing plays.
    /// </summary>
    public static class SoundManager
    {
        private const int SampleRate = 22050;
        private static AudioSource _source;
        private static AudioClip _shoot, _kill, _bigKill, _levelUp, _extract;

        public static void PlayShoot() { Play(ref _shoot, "shoot", 900f, 0.6f, 0.06f, 0.18f); }

        public static void PlayKill(bool big)
        {
            if (big) Play(ref _bigKill, "bigkill", 140f, 0.5f, 0.35f, 0.5f);
            else Play(ref _kill, "kill", 320f, 0.55f, 0.12f, 0.3f);
        }

        public static void PlayLevelUp() { Play(ref _levelUp, "levelup", 520f, 2f, 0.4f, 0.45f); }

        public static void PlayExtract() { Play(ref _extract, "extract", 260f, 3f, 0.9f, 0.5f); }

        private static void Play(ref AudioClip clip, string name, float freq, float endRatio, float seconds, float volume)
        {
            // The source dies with the scene, so the next scene's bootstrap gets a new one.
            if (_source == null)
            {
                if (GameBootstrap.I == null) return;
                _source = GameBootstrap.I.gameObject.AddComponent<AudioSource>();
            }
            if (clip == null) clip = Tone(name, freq, endRatio, seconds);
            _source.PlayOneShot(clip, volume);
        }

        // A sine sweep from freq to freq * endRatio that fades out linearly.
        private static AudioClip Tone(string name, float freq, float endRatio, float seconds)
        {
            int n = Mathf.RoundToInt(SampleRate * seconds);
            var data = new float[n];
            float phase = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / n;
                phase += 2f * Mathf.PI * freq * Mathf.Lerp(1f, endRatio, t) / SampleRate;
                data[i] = Mathf.Sin(phase) * (1f - t);
            }
            var clip = AudioClip.Create(name, n, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
