namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// What one level brought: the level reached, the hit points, mana and movement added to
    /// the maximums, and the trains granted.
    /// </summary>
    public class LevelGain
    {
        public int Level;
        public int Health;
        public int Mana;
        public int Movement;
        public int Trains;
    }
}
