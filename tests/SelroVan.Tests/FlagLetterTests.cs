using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using Xunit;

namespace SelroVan.Tests
{
    /// <summary>
    /// The flag enums keep the area file's letter bits: a letter string read through
    /// <see cref="AreaTokenizer.ReadFlag"/> equals the members of those letters.
    /// </summary>
    public class FlagLetterTests
    {
        [Fact]
        public void LetterStringsReadAsTheMembersOfThoseLetters()
        {
            AreaTokenizer tokenizer = new AreaTokenizer(
                "AD e MTb UY XYZ JU RYZ AN X DN ACD FH AE AHMV W");

            long[] expected =
            {
                (long)(ActFlags.IsNpc | ActFlags.NoFlee),
                (long)ActFlags.Hunt,
                (long)(AffFlags.Poison | AffFlags.Flying | AffFlags.Swim),
                (long)(PartFlags.Claws | PartFlags.Tusks),
                (long)(DamageFlags.Wood | DamageFlags.Silver | DamageFlags.Iron),
                (long)(OffFlags.KickDirt | OffFlags.AssistVnum),
                (long)(ItemExtraFlags.NoBank | ItemExtraFlags.BurnProof | ItemExtraFlags.NoUncurse),
                (long)(WearFlags.Take | WearFlags.Wield),
                (long)PlrFlags.Deny,
                (long)(RoomFlags.Indoors | RoomFlags.NoRecall),
                (long)(ContainerFlags.Closeable | ContainerFlags.Closed | ContainerFlags.Locked),
                (long)(WeaponType.TwoHands | WeaponType.Poison),
                (long)(GateFlags.NormalExit | GateFlags.Random),
                (long)(FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal),
                (long)CommFlags.NoChannels,
            };

            long[] read = new long[expected.Length];
            for (int i = 0; i < read.Length; i++) read[i] = tokenizer.ReadFlag();

            Assert.Equal(expected, read);
        }
    }
}
