using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore
{
    public static class PropertyAccessListExtensions
    {
        /// <summary>
        /// The properties that an identifier expression names, one path per property: <c>e => e.Key</c> gives one path,
        /// <c>e => new { e.A, e.B }</c> gives two. Each path holds the single property it reads.
        /// </summary>
        public static IEnumerable<PropertyInfo[]> GetSimplePropertyAccessList(this LambdaExpression propertyAccessExpression)
        {
            return propertyAccessExpression.GetPropertyAccessList().Select(p => new[] { p }).ToList();
        }
    }
}
