using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ViewSortingOption
{
    [Description("By Name - Ascending")]
    NameAscending,
    [Description("By Name - Descending")]
    NameDescending
}
