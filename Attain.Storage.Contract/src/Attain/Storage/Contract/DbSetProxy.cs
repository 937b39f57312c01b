/*
 * Forwards calls made through an interface to a wrapped object by reflection. Create stores the
 * target and its runtime type, and Invoke finds a public method on that type with the same name
 * and matching runtime argument types, then calls it on the target.
 */
using System.Reflection;

namespace Attain.Storage.Contract;

public class DbSetProxy : DispatchProxy
{
    private object _targetObject;
    private Type _targetType;

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod == null)
        {
            throw new ArgumentNullException(nameof(targetMethod));
        }

        var argsClassTypes = args?.Select(arg =>
        {
            var type = arg?.GetType();

            // A null argument has no runtime type to match on, so any null argument fails the call
            // before the lookup.
            return type ?? throw new ArgumentException("Cannot get argument type. Null values in the arguments are not allowed.", nameof(args));
        })?.ToArray() ?? [];

        // With no arguments the type array is empty, so only a parameterless overload matches.
        MethodInfo? method = _targetType?.GetMethod(targetMethod.Name, argsClassTypes);

        if (method == null)
        {
            throw new ArgumentException($"Target method not found on type '{_targetType?.FullName}'", nameof(targetMethod));
        }

        return method.Invoke(_targetObject, args);
    }

    public static T Create<T>(object targetObject) where T : class
    {
        // DispatchProxy.Create requires T to be an interface.
        object proxy = Create<T, DbSetProxy>();

        ((DbSetProxy)proxy)._targetObject = targetObject;
        ((DbSetProxy)proxy)._targetType = targetObject.GetType();

        return (T)proxy;
    }
}
