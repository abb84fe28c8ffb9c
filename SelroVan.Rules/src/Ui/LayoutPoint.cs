namespace SelroVan.Rules.Ui
{
    /// <summary>A point or a size on a window's surface, in the surface's units.</summary>
    public readonly struct LayoutPoint
    {
        public readonly float X;
        public readonly float Y;

        public LayoutPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
