using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

public enum ViewCreationMode
{
    [Description("New View")]
    NewView,
    [Description("Dependent")]
    Dependent, 
    [Description("Callout")]
    Callout
}
