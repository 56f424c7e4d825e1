using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ElevationMarkerOption
{
    [Description(@"Single Elevation Marker")]
    SingleElevationMarker,
    [Description(@"Multiple Elevation Markers")]
    MultipleElevationMarker
}
