namespace RalveZo.Glyph.Analytics
{
    public enum AnalyticsEventStatus
    {
        Unknown = 0,
        Started,
        Succeeded,
        SucceededWithWarnings,
        SucceededWithErrors,
        Cancelled,
        Failed,
    }

    public class AnalyticsEventParam
    {
        public string Name { get; }
        public string Value { get; }

        public AnalyticsEventParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

    }
}
