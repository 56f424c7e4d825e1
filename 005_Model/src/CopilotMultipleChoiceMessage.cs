using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum CopilotMultipleChoiceMessage
{
    [Description("Yes, Open Task")]
    YesOpenTask,
    [Description("Yes, Open Bundle")]
    YesOpenBundle,
    [Description("No")]
    No,
    [Description("Yes")]
    Yes,
    [Description("Cancel")]
    Cancel,
    [Description("Yes, Save Task/Bundle")]
    YesSaveTask,
    [Description("No, Don't Ask Me Again")]
    DontAskMeAgainOpenTask,
    [Description("No, Don't Ask Me Again")]
    DontAskMeAgainSaveTask
    
}
