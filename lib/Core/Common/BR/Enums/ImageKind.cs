namespace BR.Enums
{
    /// <summary>
    /// How an image's data is to be read: as bitmap bytes or as SVG text.
    /// </summary>
    public enum ImageKind
    {
        Bitmap,
        Svg
    }
}
