using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum TagGroupingStrategy
{
    [Description("Individual Tags")]
    SingleIndividual,
    [Description("Multi-Leader Grouping")]
    GroupByProximityMultiLeader,
    [Description("Single Tag per Group")]
    GroupByProximitySingleTag
    
}
