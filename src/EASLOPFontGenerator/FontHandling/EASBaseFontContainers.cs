// Blank placeholder: the panel's built-in 16-pixel font data is not in these sources.
namespace EASLOPFontGenerator.FontHandling
{
    /// <summary>
    /// The base 16 pixel font that is written between the base file and the glyph records.
    /// </summary>
    internal class EASBaseFontContainers
    {
        internal byte[] Font_16 = new byte[0];
    }
}
