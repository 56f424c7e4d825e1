namespace RalveZo.Glyph.Model.Enums;

public enum ItemAction
{ 
    Create,
    Place,
    Tag,
    Dimension,
    Import,
    Bundle
}
