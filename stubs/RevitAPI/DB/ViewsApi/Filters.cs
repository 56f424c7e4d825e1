// Stand-in for the Autodesk Revit API (not Autodesk's code): parameter filter rules on element id values.
namespace Autodesk.Revit.DB
{
    /// <summary>Passes elements whose element-id parameter compares with the rule's id (by id number) as the evaluator says.</summary>
    public partial class FilterElementIdRule : FilterRule
    {
        private readonly FilterableValueProvider provider;
        private readonly FilterNumericRuleEvaluator evaluator;
        private readonly ElementId ruleValue;

        public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        {
            provider = valueProvider ?? throw new Exceptions.ArgumentNullException("valueProvider");
            this.evaluator = evaluator ?? throw new Exceptions.ArgumentNullException("evaluator");
            this.ruleValue = ruleValue ?? throw new Exceptions.ArgumentNullException("ruleValue");
        }

        public ElementId RuleValue => ruleValue;

        internal override bool Passes(Element element)
            => provider.Value(element) is ElementId value && evaluator.Evaluate(value.Value, ruleValue.Value, 0);
    }
}
