namespace RalveZo.Glyph.Model.Enums.Licensing
{
    public enum LicenseGlyphStatus
    {
        Trialing,
        Active,
        Expired
    }
}
