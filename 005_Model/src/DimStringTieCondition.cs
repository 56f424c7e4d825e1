using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum DimStringTieCondition
{
    [Description("None: No tie conditions applied")]
    None,
    [Description("All: Tie to the Nearest Grid")]
    ClosestGridEnd,
    [Description("All: Tie to All Grids Intersecting the Dimension")]
    AllGrids,
    [Description("Plan: Tie to the Nearest Joined Wall")]
    TieToNearestWall,
    [Description("Plan: Tie to the Nearest Grid and Joined Wall")]
    TieToNearestWallAndGrid,
    [Description("Elevation: Tie to All Levels Intersecting the Dimension")]
    AllLevels,
    [Description("Elevation: Tie to All Intersecting Grids and Levels")]
    AllGridsAndLevels,
    [Description("Elevation: Tie to Hosted Level")]
    HostedLevel,
}
