/*
 * A list of search conditions whose extra Add overload builds a condition from field, type and
 * operator, appends it and returns it so the caller can set its Value.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.Search
{
    public class SearchConditionCollection : List<SearchCondition>
    {
        public SearchCondition Add(string field, Type valueType, ConditionOperator op)
        {
            SearchCondition condition = new SearchCondition();
            condition.Field = field;
            condition.Operator = op;
            condition.ValueType = valueType;
            this.Add(condition);
            return condition;
        }

    }
}
