using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// What a rule parameter compares on an item: brand, item and group ids compare by equality,
    /// the others by a shared mask bit.
    /// </summary>
    public enum RuleEvaluator { Color, Brand, Category, Material, Pattern, ItemID, GroupID, Style }

    /// <summary>
    /// How many items must match: at least count_i, none, or all of them.
    /// </summary>
    public enum RuleExpression { OrMore, None, All }

    public class RuleParameter
    {
        public RuleEvaluator Evaluator;
        /// <summary>
        /// An id for Brand, ItemID and GroupID; otherwise a mask of the filter values.
        /// </summary>
        public long Value;
        /// <summary>
        /// Shown when Value names no known filter value.
        /// </summary>
        public string FilterText;

        public RuleParameter(Dictionary<string, object> data)
        {
            Evaluator = Util.GetEnum<RuleEvaluator>(data, "evaluator");
            Value = Util.GetLong(data, "value");
            FilterText = Util.GetString(data, "filter_text", string.Empty);
        }
    }

    /// <summary>
    /// A challenge requirement: the items placed in the room that match every parameter are
    /// counted against the expression.
    /// </summary>
    public class RuleData
    {
        public int id;
        public int count_i;
        public string desc;
        public string filter_text;
        public RuleExpression expression;
        public List<RuleParameter> Parameters = new List<RuleParameter>();

        public RuleData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            count_i = Util.GetInt(data, "count_i");
            desc = Util.GetString(data, "desc", string.Empty);
            filter_text = Util.GetString(data, "filter_text", string.Empty);
            expression = Util.GetEnum<RuleExpression>(data, "expression");

            List<object> list = Util.GetList(data, "parameters") ?? new List<object>();
            foreach (object item in list)
            {
                Parameters.Add(new RuleParameter(item as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// Categories and brands have their own groups; the other filters are looked up by the
        /// evaluator's name, e.g. "Color".
        /// </summary>
        public static FilterGroup ConvertToFilterGroup(RuleEvaluator evaluator)
        {
            switch (evaluator)
            {
                case RuleEvaluator.Category:
                    return MaskData.Categories;
                case RuleEvaluator.Brand:
                    return MaskData.Brands;
                default:
                    return ItemManager.GetFilterGroup(evaluator.ToString());
            }
        }

        /// <summary>
        /// A None rule asks for items that do not match, so its filters are inverted.
        /// </summary>
        public static bool ShouldFilterBeInverted(RuleData rule)
        {
            return rule.expression == RuleExpression.None;
        }

        public override string ToString()
        {
            return desc;
        }
    }
}
