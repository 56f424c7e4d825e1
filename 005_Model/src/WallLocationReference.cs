using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum WallLocationReference
{
    [Description("Plan: Wall Center Line")]
    PlanCenterline,
    [Description("Plan: Core Center Line")]
    PlanCoreCenterline,
    [Description("Plan: Finish Face Exterior")]
    PlanFinishFaceExterior,
    [Description("Plan: Finish Face Interior")]
    PlanFinishFaceInterior,
    [Description("Plan: Core Exterior")]
    PlanCoreExterior,
    [Description("Plan: Core Interior")]
    PlanCoreInterior,
    [Description("Wall Section: Wall Height and Openings")]
    SectionHeightAndOpenings,
    [Description("Elevation: Mullion's Width")]
    ElevationMullionWidths,
    [Description("Elevation: Mullion's Centerline")]
    ElevationCenterMullion
}
