using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ZoneArrangeOrientation
{
    [Description("Arrange in Rows")]
    Rows,
    [Description("Arrange in Columns")]
    Columns
}
