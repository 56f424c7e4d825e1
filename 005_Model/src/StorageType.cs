using System.ComponentModel;
using RalveZo.Glyph.Model.Converters;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum StorageType
{ 
    [Description("Integer")] 
    Integer,
    [Description("Double")] 
    Double,
    [Description("String")]         
    String,
    [Description("Element ID")]         
    ElementId,
    [Description("Bool")] 
    Bool,
    Invalid
}
