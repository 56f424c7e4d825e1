using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ViewType
{
    [Description("All View Types")]
    All, 
    [Description("Floor Plan")]
    Plan, 
    [Description("Elevation")]
    Elevation, 
    [Description("Section")]
    Section,
    [Description("Reflected Ceiling Plan")]
    ReflectedCeilingPlan, 
    [Description("Structural Plan")]
    StructuralPlan, 
    [Description("Area Plan")]
    AreaPlan, 
    [Description("Detail")]
    Detail,
    [Description("Drafting Views")]
    DraftingViews,
    [Description("3D")]
    ThreeD, 
    [Description("Schedule")]
    Schedule,
    [Description("None")]
    None,
    [Description("Section A (Assemblies)")]
    SectionA,
    [Description("Section B (Assemblies)")]
    SectionB,
    [Description("Elevation Top (Assemblies)")]
    ElevationTop,
    [Description("Elevation Bottom (Assemblies)")]
    ElevationBottom,
    [Description("Elevation Left (Assemblies)")]
    ElevationLeft,
    [Description("Elevation Right (Assemblies)")]
    ElevationRight,
    [Description("Elevation Front (Assemblies)")]
    ElevationFront,
    [Description("Elevation Back (Assemblies)")]
    ElevationBack, 
    [Description("Part List (Assemblies)")]
    PartList,
    [Description("Material Take Off (Assemblies)")]
    MaterialTakeOff,
    [Description("Category Schedule (Assemblies)")]
    CategorySchedule,
    [Description("Assembly View")]
    AssemblyView,
    [Description("Assembly 3D View")]
    Assembly3DView
}
