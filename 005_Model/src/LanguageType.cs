using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum LanguageType
{
    English_USA,
    German,
    Spanish,
    French,
    Italian,
    Brazilian_Portuguese,
    English_GB,
    Polish,
}
