using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum SheetPackItemSetting
{
    [Description("Multiple Element Groups per Sheet")]
    MultipleItemsPerSheet,
   [Description("One Element Group per Sheet")]
    SingleItemPerSheet
}
