/*
 * Joins two predicate expression trees into one lambda over the left lambda's parameter. The right
 * body is rewritten by ParameterReplaceVisitor so that the result has a single parameter and can
 * be compiled or translated as a whole. TRight exists only so it can be checked against T at run
 * time.
 */
using System;

namespace System.Linq.Expressions
{
    public sealed class ChainableExpressions
    {
        public static Expression<Func<T, bool>> AndExpression<T, TRight>(Expression<Func<T, bool>> left, Expression<Func<TRight, bool>> right)
        {
            // A mismatch throws here. Otherwise the cast below would give null and fail on
            // Parameters.
            if (typeof(T) != typeof(TRight)) throw new ArgumentException($"The type of the 'left' parameter must match the type of 'right' parameter. Found '{typeof(T)}' and '{typeof(TRight)}'.");

            var rightLambda = right as Expression<Func<T, bool>>;

            // Swaps the right lambda's parameter for the left one. Without this swap the combined
            // body would refer to a parameter the new lambda does not declare, and compiling it
            // would fail.
            var rightOperand = new ParameterReplaceVisitor(rightLambda.Parameters[0], left.Parameters[0])
                                .Visit(rightLambda.Body);

            // Expression.And builds a non-short-circuiting AND, so both operands are evaluated.
            return Expression.Lambda<Func<T, bool>>(Expression.And(left.Body, rightOperand), left.Parameters[0]);
        }

        public static Expression<Func<T, bool>> OrExpression<T, TRight>(Expression<Func<T, bool>> left, Expression<Func<TRight, bool>> right)
        {
            if (typeof(T) != typeof(TRight)) throw new ArgumentException($"The type of the 'left' parameter must match the type of 'right' parameter. Found '{typeof(T)}' and '{typeof(TRight)}'.");

            var rightLambda = right as Expression<Func<T, bool>>;

            var rightOperand = new ParameterReplaceVisitor(rightLambda.Parameters[0], left.Parameters[0])
                                .Visit(rightLambda.Body);

            // Expression.Or likewise evaluates both sides. The left parameter is reused, so the
            // right lambda's parameter no longer appears anywhere.
            return Expression.Lambda<Func<T, bool>>(Expression.Or(left.Body, rightOperand), left.Parameters[0]);
        }
    }

    /// <summary>
    /// Used to replace a ParameterExpression to allow And() and Or() usage between two parameters of different instances.
    /// https://stackoverflow.com/questions/19472791/c-sharp-expression-trees-and-the-second-parameter-of-type-expressionfunct
    /// </summary>
    public class ParameterReplaceVisitor : ExpressionVisitor
    {
        private readonly ParameterExpression target;
        private readonly ParameterExpression replacement;

        public ParameterReplaceVisitor(
            ParameterExpression target,
            ParameterExpression replacement)
        {
            this.target = target;
            this.replacement = replacement;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Parameter nodes are matched by reference. Any other parameter, such as one from a
            // nested lambda, is kept as it is.
            return node == target ? replacement : base.VisitParameter(node);
        }
    }

}
