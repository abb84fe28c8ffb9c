namespace SelroVan.Rules.Areas
{
    /// <summary>
    /// The six exits of a room, as they index <c>RoomData.Exits</c>: the four edges, then up and
    /// down by the stairs.
    /// </summary>
    public enum Exit
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3,
        Up = 4,
        Down = 5,
    }
}
