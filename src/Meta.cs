using UnityEngine;

namespace Voidforged
{
    /// <summary>
    /// Lifetime totals kept across runs and restarts, and the Forge bonuses they earn.
    /// </summary>
    public static class Meta
    {
        private const string Prefix = "vf_meta_";
        public const int SalvagePerForgeTier = 250;
        public const int MaxForgeTiers = 4;

        public static int Total { get { return Load("total"); } set { Store("total", value); } }
        public static int Best { get { return Load("best"); } set { Store("best", value); } }
        public static int Runs { get { return Load("runs"); } set { Store("runs", value); } }

        private static int Load(string key)
        {
            return PlayerPrefs.GetInt(Prefix + key, 0);
        }

        private static void Store(string key, int value)
        {
            PlayerPrefs.SetInt(Prefix + key, value);
            // Saved at once, so a run that ends with the program still keeps its bank.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The Forge: one tier per 250 banked salvage, at most 4, nothing to buy. Each tier gives the
        /// pilot +10 max hull (starting full) and the run +10% of carried salvage kept on death.
        /// </summary>
        public static void ApplyForge(PlayerController player, RunManager rm)
        {
            int tiers = Mathf.Min(MaxForgeTiers, Total / SalvagePerForgeTier);
            rm.DeathRetain += tiers * 0.1f;
            if (player == null) return;
            player.MaxHp += tiers * 10f;
            player.Hp = player.MaxHp;
        }
    }
}
