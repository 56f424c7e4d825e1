using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum SheetPackOverflowSetting
{
    [Description("Create a New Sheet")]
    CreateANewSheet,
    [Description("Leave Views on the Sheet")]
    LeaveViewsOnSheet
}
