namespace SelroVan.Rules.Progression
{
    /// <summary>
    /// A skill that rose through use: who learned, which skill, and how it went.
    /// </summary>
    public class SkillLearned
    {
        public Character Who;
        public string SkillName;
        public SkillGain Gain;
    }
}
