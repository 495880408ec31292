namespace PaperCutter
{
    /// <summary>
    /// The cutter shapes offered by the Shape menu and keys 1–4. Rectangle comes first so it is
    /// the default.
    /// </summary>
    public enum CropShape
    {
        Rectangle,
        RoundedRectangle,
        Ellipse,
        Triangle
    }
}
