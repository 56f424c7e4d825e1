using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum RoomElevationHeight
{
    [Description("Bottom of Floor/Roof")]
    BottomOfFloorOrRoof,
    [Description("Bottom of Ceiling/Floor")]
    BottomOfCeilingOrFloor,
    [Description("Room Height")]
    RoomHeight,
    [Description("Top of Wall")]
    TopOfWall,
    [Description("Top of Ceiling/Floor")]
    TopOfCeilingOrFloor
}
