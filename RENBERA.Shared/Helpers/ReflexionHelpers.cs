using System;
using System.Linq.Expressions;
using System.Reflection;

namespace RENBERA.Shared.Helpers;

public static class AnonymeTypeHelper
{
    /// <summary>Projekce entity na anonymni objekt (parametry pro Dapper).</summary>
    public static TResult ToAnonymeObject<T, TResult>(this T source, Func<T, TResult> selector) => selector(source);
}

public static class ReflexionHelper
{
    public static PropertyInfo GetPropertyInfo<T, TProp>(Expression<Func<T, TProp>> selector)
    {
        Expression body = selector.Body is UnaryExpression convert ? convert.Operand : selector.Body;
        return (PropertyInfo)((MemberExpression)body).Member;
    }
}
