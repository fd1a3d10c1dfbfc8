namespace Voidforged
{
    // Listed in the order of RunManager.RollUpgrades' pool.
    public enum UpgradeId
    {
        Damage, FireRate, ExtraProjectile, MoveSpeed, PickupRadius, MaxHealth, Pierce, ProjSpeed,
        DashCooldown, Magnetism, CritMatrix, Overclock, ExplosiveRounds, ChainLightning,
        VampiricPlating, OrbitalSentry
    }

    public enum Rarity { Common, Rare, Relic }

    /// <summary>
    /// One augment card of a level-up offer.
    /// </summary>
    public class UpgradeOption
    {
        public UpgradeId Id;
        public string Glyph;
        public string Title;
        public string Desc;
        public Rarity Rarity;
    }
}
