namespace SelroVan.Rules.Commands;

// One line the player typed, as CommandInput.Classify reads it: empty, chat or a command, and
// the text that goes with it.
public struct PlayerInput
{
    public InputKind Kind;
    public string Text;
}
