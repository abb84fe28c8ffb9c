using SelroVan.Rules;
using SelroVan.Rules.Npc;

namespace SelroVan.Game
{
    /// <summary>
    /// Player speech, for the mobile programs that listen to it: a say
    /// heard by nearby mobiles, and a tell aimed at one mobile.
    /// </summary>
    public static class MobSpeech
    {
        /// <summary>
        /// A player speaks.  Every listening mobile within hearing distance
        /// gets its speech programs tried against the words.
        /// </summary>
        public static void Heard(Character speaker, string words)
        {
            // Mobiles do not trigger one another's speech programs; only player words are passed
            // on.
            if (speaker is null || speaker.IsNpc || string.IsNullOrEmpty(words))
            {
                return;
            }

            // The distance is compared squared, which avoids a square root: a mobile 6 units away
            // still hears, and one at 6.1 does not.
            const float HearRadius = 6f;
            float hearRadius = HearRadius * HearRadius;
            foreach (Character mob in CharacterRegistry.Living)
            {
                if (mob is null || !mob.IsNpc || !mob.IsAlive ||
                   !MobProgLibrary.Has(mob.MobVnum) || !MobTriggers.HearsSpeech(mob))
                {
                    continue;
                }

                float dx = mob.X - speaker.X;
                float dy = mob.Y - speaker.Y;
                if (dx * dx + dy * dy <= hearRadius)
                {
                    MobProgService.Fire(mob, MobTrigger.Speech, speaker, heard: words);
                }
            }
        }

        /// <summary>
        /// A player tells a mobile something directly; its speech programs
        /// are tried against the words.
        /// </summary>
        public static void Told(Character speaker, Character target, string words)
        {
            // A tell fires even when the target has no programs or is dead; Fire itself skips
            // those cases.
            if (speaker is null || speaker.IsNpc)
            {
                return;
            }
            if (target is null || !target.IsNpc)
            {
                return;
            }
            if (string.IsNullOrEmpty(words))
            {
                return;
            }
            MobProgService.Fire(target, MobTrigger.Speech, speaker, heard: words);
        }
    }
}
