using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

public enum ViewCreationMode
{
    [Description("New View")]
    NewView,
    [Description("Dependent")]
    Dependent, 
    [Description("Callout")]
    Callout,

    // Members added for callers written against other versions of this enum.
    // A second name for an existing meaning takes that member's value (stored integers keep their meaning).
    [Description("Duplicate")]
    Duplicate,
    [Description("Single")]
    Single,
    [Description("By Room Name")]
    ByRoomName,
    [Description("By Orientation")]
    ByOrientation,
    [Description("Use Template as Scope")]
    UseTemplateAsScope,
    [Description("Use as Scope")]
    UseAsScope,
    [Description("Default Template")]
    DefaultTemplate,
    [Description("Default Parent")]
    DefaultParent,
    [Description("Selected Parent")]
    SelectedParent,
    [Description("New View")]
    Create = NewView,
    [Description("New View")]
    CreateNew = NewView,
    [Description("New View")]
    Generate = NewView,
    [Description("Dependent")]
    AsDependent = Dependent
}
