namespace SelroVan.Rules.Ui
{
    /// <summary>A window's rectangle: its bottom-left corner and its size.</summary>
    public readonly struct LayoutBox
    {
        public readonly float X;
        public readonly float Y;
        public readonly float Width;
        public readonly float Height;

        public LayoutBox(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
