using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

public enum TagLeaderCondition
{
    [Description("Attached End")] AttachedEnd,
    [Description("Free End")] FreeEnd
}
