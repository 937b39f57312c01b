/*
 * Common base for secondary filter options, built on FilterSecondaryOptionModel, that gives
 * subclasses helpers for combining predicate expressions. AndExpression and OrExpression delegate
 * to ChainableExpressions, and the right predicate may take a parameter type TRight that differs
 * from the result's T.
 */
using System;
using System.Linq.Expressions;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Filters
{
    public abstract class FilterSecondaryOptionBase : FilterSecondaryOptionModel
    {
        public virtual Expression<Func<T, bool>> FilterCondition<T>(Expression<Func<T, bool>> data, bool? parent = null)
        {
            throw new NotImplementedException("Change to abstract once secondary filters use filter conditions again.");
        }

        protected Expression<Func<T, bool>> AndExpression<T, TRight>(Expression<Func<T, bool>> left, Expression<Func<TRight, bool>> right)
        {
            return System.Linq.Expressions.ChainableExpressions.AndExpression(left, right);
        }

        protected Expression<Func<T, bool>> OrExpression<T, TRight>(Expression<Func<T, bool>> left, Expression<Func<TRight, bool>> right)
        {
            return System.Linq.Expressions.ChainableExpressions.OrExpression(left, right);
        }
    }
}
