namespace SelroVan.Rules.Messaging;

/// <summary>
/// One line of an action message and who it is shown to.
/// </summary>
public struct ActLine
{
    /// <summary>
    /// Which observers this line is shown to; Format is rendered for each of them through
    /// Act.Render.
    /// </summary>
    public ActAudience Audience;
    public string Format;

    public ActLine(ActAudience audience, string format)
    {
        Audience = audience;
        Format = format;
    }
}
