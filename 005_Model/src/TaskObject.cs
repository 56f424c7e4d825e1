using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum TaskObject
{
    Room,
    Level,
    Legend,
    Element,
    [Description("Element Type")]
    ElementType,
    View,
    Sheet,
    [Description("Scope Box")]
    ScopeBox,
    Parameter,
    Revision,
    Phase,
    Spreadsheet,
    Category,
    Assembly
}
