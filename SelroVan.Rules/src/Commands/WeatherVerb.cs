/*
 * Returns the world weather description, or a refusal when the character's room is not outside.
 */
namespace SelroVan.Rules.Commands;

public static class WeatherVerb
{
    public const string Indoors = "You can't see the weather indoors.";

    public static string Weather(Character? character)
    {
        if (!Darkness.IsOutside(Sightlines.RoomOf(character)))
        {
            return Indoors;
        }

        return SelroVan.Rules.Weather.Describe();
    }
}
