using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Voidforged
{
    /// <summary>
    /// Builds the whole game in code, since there is no scene file: camera, materials, the pilot,
    /// the run manager and the extraction zone. It also draws the HUD.
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Replaced by each new bootstrap's Awake; GlowSprite, PlayerController and SoundManager
        /// read it, so it is null until the first load has built the game.
        /// </summary>
        public static GameBootstrap I;
        public static readonly Vector3 ExtractionPoint = new Vector3(0f, 0f, 20f);

        public Camera Cam;
        public Material MatProjectile, MatChaser, MatBrute, MatWarden;

        private readonly Dictionary<string, Material> _glow = new Dictionary<string, Material>();
        /// <summary>
        /// The camera sits 24 above and 15 behind its focus; Awake aims it along the negated
        /// offset, so it always looks straight at the focus.
        /// </summary>
        private readonly Vector3 _camOffset = new Vector3(0f, 24f, -15f);
        private Shader _lit, _unlit;
        private ExtractionZone _zone;
        /// <summary>
        /// Shake strength, capped at 1.5 by Shake and drained at 2.5 per real second, so a single
        /// 0.12 hit fades in about 0.05 s.
        /// </summary>
        private float _shake;

        /// <summary>
        /// Runs once at program start, before any scene, so the handler is subscribed a single time
        /// and then fires on every later load.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Init()
        {
            foreach (string arg in System.Environment.GetCommandLineArgs())
            {
                if (arg == "-autodeploy") RunManager.AutoDeploy = true;
                if (arg == "-autopick") RunManager.AutoPick = true;
                if (arg == "-grantall") RunManager.GrantAll = true;
            }
            // Every load builds the game, including the reload that RunManager.Restart asks for.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // AddComponent runs Awake immediately, so the whole game exists before this handler
            // returns.
            new GameObject("Game").AddComponent<GameBootstrap>();
        }

        private void Awake()
        {
            // Set before anything is built, because GlowSprite.Attach for the pilot reaches
            // GlowMaterial through I.
            I = this;
            _lit = Shader.Find("Standard");
            _unlit = Shader.Find("Unlit/Color");
            MatProjectile = Lit(new Color(0.55f, 0.95f, 1f));
            MatChaser = Lit(new Color(1f, 0.3f, 0.4f));
            MatBrute = Lit(new Color(1f, 0.6f, 0.25f));
            MatWarden = Lit(new Color(0.68f, 0.52f, 1f));

            Cam = new GameObject("Main Camera").AddComponent<Camera>();
            Cam.transform.rotation = Quaternion.LookRotation(-_camOffset);

            var pilot = new GameObject("Pilot");
            var body = new GameObject("Body");
            body.transform.SetParent(pilot.transform, false);
            // The shard's lower apex is 0.38 below its centre, so lifting it 0.6 keeps it above
            // the pilot's origin; the glow sits at the same height.
            body.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            body.AddComponent<MeshFilter>().sharedMesh = VfMesh.Shard();
            body.AddComponent<MeshRenderer>().sharedMaterial = MatProjectile;
            GlowSprite.Attach(pilot.transform, new Vector3(0f, 0.6f, 0f), new Color(0.5f, 0.95f, 1f), 1.8f, 0.9f);
            pilot.AddComponent<PlayerController>();

            var rm = new GameObject("RunManager").AddComponent<RunManager>();

            // The ring is built at unit radius and scaled to the zone; the scale is set before
            // ExtractionZone.Awake stores it as the base of its pulse.
            var zoneGo = new GameObject("Extraction Zone");
            zoneGo.transform.position = ExtractionPoint;
            const float zoneRadius = 3.2f;
            // The ring mesh spans radius 0.9 to 1, so a scale of 3.2 on X and Z gives a band from
            // 2.88 to 3.2 world units; the zone's radius is set to the same 3.2.
            zoneGo.transform.localScale = new Vector3(zoneRadius, 1f, zoneRadius);
            zoneGo.AddComponent<MeshFilter>().sharedMesh = VfMesh.Ring(48, 0.9f, 1f);
            var zr = zoneGo.AddComponent<MeshRenderer>();
            // Intensity 1.6 turns (0.4, 1, 0.7) into (0.64, 1.6, 1.12).
            zr.sharedMaterial = GlowMaterial(new Color(0.4f, 1f, 0.7f), 1.6f);
            zr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _zone = zoneGo.AddComponent<ExtractionZone>();
            _zone.radius = zoneRadius;

            rm.EnterHangar();
            // Every load begins in the hangar; with -autodeploy the run starts at once instead of
            // waiting for Return.
            if (RunManager.AutoDeploy) rm.BeginRun();
        }

        private Material Lit(Color color)
        {
            var m = new Material(_lit);
            m.color = color;
            return m;
        }

        /// <summary>
        /// An unlit material whose colour is pushed past 1 by the intensity; made once per colour
        /// and intensity, since every particle asks for one.
        /// </summary>
        public Material GlowMaterial(Color color, float intensity)
        {
            string key = color.r + "," + color.g + "," + color.b + "," + color.a + "x" + intensity;
            Material m;
            if (_glow.TryGetValue(key, out m)) return m;
            m = new Material(_unlit);
            // Only RGB are scaled and alpha is kept, so the pilot glow (0.5, 0.95, 1) at 1.8
            // becomes (0.9, 1.71, 1.8).
            m.color = new Color(color.r * intensity, color.g * intensity, color.b * intensity, color.a);
            _glow[key] = m;
            return m;
        }

        /// <summary>
        /// Primitives come with a collider; the game uses none, so it is removed.
        /// </summary>
        public static void KillCollider(GameObject go)
        {
            var c = go.GetComponent<Collider>();
            if (c != null) Destroy(c);
        }

        public void Shake(float amount)
        {
            // Shakes add up, but the cap keeps camera jitter within 0.9 units, which is the 1.5
            // cap times the 0.6 factor in Update.
            _shake = Mathf.Min(1.5f, _shake + amount);
        }

        private void Update()
        {
            var rm = RunManager.Instance;
            // Return deploys only from the hangar; in any other state the key is ignored here.
            if (rm != null && rm.State == RunState.Hangar && Input.GetKeyDown(KeyCode.Return)) rm.BeginRun();

            // The shake dies away on unscaled time, so it also settles on the end screens.
            _shake = Mathf.Max(0f, _shake - Time.unscaledDeltaTime * 2.5f);
            var focus = PlayerController.I != null ? PlayerController.I.transform.position : Vector3.zero;
            // insideUnitSphere has length at most 1, so the jitter is a random offset of up to 0.6
            // times the shake.
            Cam.transform.position = focus + _camOffset + Random.insideUnitSphere * (_shake * 0.6f);
        }

        private void OnGUI()
        {
            var rm = RunManager.Instance;
            if (rm == null) return;
            switch (rm.State)
            {
                case RunState.Hangar:
                    GUILayout.Label("HANGAR  banked salvage " + rm.TotalSalvage + "  best run " + rm.BestRunSalvage + "  runs " + rm.Runs);
                    GUILayout.Label("Return: deploy");
                    break;
                case RunState.Running:
                    var p = PlayerController.I;
                    // Hull rounds up, so 0.2 left still reads 1 rather than 0; salvage is floored.
                    GUILayout.Label("hull " + Mathf.CeilToInt(p.Hp) + "/" + Mathf.RoundToInt(p.MaxHp) + "  salvage " + Mathf.FloorToInt(rm.SalvageCarried));
                    GUILayout.Label("level " + rm.Level + "  xp " + Mathf.FloorToInt(rm.Xp) + "/" + rm.XpNext + "  kills " + rm.Kills
                        + "  time " + Mathf.FloorToInt(rm.RunTime) + "s  chaos " + Mathf.FloorToInt(rm.Chaos));
                    // Progress is shown as a floored percent, so 0.456 reads 45%.
                    if (_zone.PlayerInside) GUILayout.Label("hold E to extract " + Mathf.FloorToInt(_zone.Progress * 100f) + "%");
                    break;
                case RunState.LevelUp:
                    GUILayout.Label("LEVEL " + rm.Level + ": choose an augment");
                    for (int i = 0; i < rm.Offer.Count; i++)
                    {
                        var o = rm.Offer[i];
                        GUILayout.Label((i + 1) + "  [" + o.Glyph + "] " + o.Title + " - " + o.Desc + " (" + o.Rarity + ")");
                    }
                    break;
                case RunState.Extracted:
                case RunState.Dead:
                    GUILayout.Label(rm.State == RunState.Extracted ? "EXTRACTED" : "HULL LOST");
                    GUILayout.Label("time " + Mathf.FloorToInt(rm.FinalTime) + "s  kills " + rm.FinalKills + "  level " + rm.FinalLevel
                        + "  salvage banked " + Mathf.RoundToInt(rm.FinalSalvage));
                    GUILayout.Label("R: redeploy");
                    break;
            }
        }
    }
}
