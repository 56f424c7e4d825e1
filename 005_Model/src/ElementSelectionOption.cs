using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ElementSelectionOption
{
    [Description("Select New Elements")]
    ExistingElements,
    [Description("Output from Previous Task")]
    ElementsPreviousTask
}
