using System.Reflection;
using Attain.Core.Contract.Aspects;

namespace Attain.Core.Contract.Configuration ;

/// <summary>
/// Service Interceptor
/// </summary>
/// <seealso cref="DispatchProxy" />
public class ServiceInterceptor : DispatchProxy
{
    private object _decorated;

    /// <summary>
    /// When overridden in a derived class, handles the invocation of a specified method.
    /// </summary>
    /// <param name="targetMethod">The method being invoked.</param>
    /// <param name="args">The arguments passed to the method.</param>
    /// <returns>The value to return from the invocation of the <paramref name="targetMethod">method</paramref></returns>
    /// <exception cref="ArgumentNullException">
    /// _decorated
    /// or
    /// targetMethod
    /// </exception>
    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        ArgumentNullException.ThrowIfNull(_decorated, nameof(_decorated));
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));

        // should we keep the trace ?
        if (IsTraceExcluded(targetMethod))
        {
            return targetMethod.Invoke(_decorated, BindingFlags.DoNotWrapExceptions, null, args, null);
        }


        var attributes = targetMethod.GetCustomAttributes<ServiceFilterAttribute>(true).Concat(_decorated.GetType().GetCustomAttributes<ServiceFilterAttribute>(true));
        
        OnExecuting(attributes, targetMethod, args);
        object result = null;
        try
        {
            result = targetMethod.Invoke(_decorated, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        finally
        {
            OnExecuted(attributes, targetMethod, result);
        }
        
        return result;
    }
    
    /// <summary>
    /// Determines whether the trace is excluded.
    /// </summary>
    /// <param name="targetMethod">The target method information.</param>
    /// <returns>
    ///   <c>true</c> if [is trace excluded]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsTraceExcluded(MethodInfo targetMethod)
    {
        return 
            targetMethod.GetCustomAttributes<NoTraceAttribute>(true).Any() || 
            targetMethod.GetAttributesForInstance(_decorated).OfType<NoTraceAttribute>().Any() || 
            _decorated.GetType().GetCustomAttributes<NoTraceAttribute>(true).Any();
    }

    /// <summary>
    /// Called when [executing].
    /// </summary>
    /// <param name="attributes">The attributes.</param>
    /// <param name="targetMethod">The target method invocation directed to intercepting.</param>
    /// <param name="args">The arguments.</param>
    /// <exception cref="ArgumentNullException">targetMethod</exception>
    protected virtual void OnExecuting(IEnumerable<ServiceFilterAttribute> attributes, MethodInfo targetMethod, object[] args)
    {
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
        
        // get all known aspects and documentation as is usually placed on the interface methods...
        var aspects = targetMethod.GetCustomAttributes<AspectAttribute>(true)
            .Concat(targetMethod.GetAttributesForInstance(_decorated).OfType<AspectAttribute>());
        
        foreach (var attribute in attributes)
        {
            attribute.OnExecuting(targetMethod, aspects, args);
        }
    }
    
    /// <summary>
    /// Executed the target method invocation with the Service Filter Attribute.
    /// </summary>
    /// <param name="attributes">The attributes.</param>
    /// <param name="result">The result.</param>
    /// <param name="targetMethod">The target method.</param>
    /// <exception cref="ArgumentNullException">targetMethod</exception>
    protected virtual void OnExecuted(IEnumerable<ServiceFilterAttribute> attributes, MethodInfo targetMethod, object result)
    {
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
        
        // get all known aspects and documentation as is usually placed on the interface methods...
        var aspects = targetMethod.GetCustomAttributes<AspectAttribute>(true)
            .Concat(targetMethod.GetAttributesForInstance(_decorated).OfType<AspectAttribute>());

        foreach (var attribute in attributes)
        {
            attribute.OnExecuted(targetMethod, aspects, result);
        }
    }

    /// <summary>
    /// Creates a dependency injection friendly proxy for the specified decorated class.
    /// </summary>
    /// <typeparam name="T">An interface, which must be implemented by the object being decorated.</typeparam>
    /// <param name="decorated">The object being decorated.</param>
    /// <returns>A dependency injection friendly proxy of the decorated object.</returns>
    public static T Create<T>(T decorated)
        where T: class
    {
        var proxy = Create<T, ServiceInterceptor>();
        ((ServiceInterceptor) (object) proxy)._decorated = decorated;
        return proxy;
    }

    /// <summary>
    /// Creates a new instance of the specified interface type by decorating the given object with a service interceptor.
    /// </summary>
    /// <remarks>This method allows for runtime interception of method calls on the specified interface, enabling
    /// scenarios such as logging, validation, or modification of method behavior without modifying the original
    /// implementation.</remarks>
    /// <param name="type">The interface type for which to create an intercepted instance. Must be an interface and compatible with the
    /// provided object.</param>
    /// <param name="decorated">The object to decorate with a service interceptor. This object's type must implement the specified interface.</param>
    /// <returns>A new instance of the interface type that routes method calls through a service interceptor, wrapping the
    /// provided object.</returns>
    public static object Intercept(Type type, object decorated)
    {
        ArgumentNullException.ThrowIfNull(type, nameof(type));
        ArgumentNullException.ThrowIfNull(decorated, nameof(decorated));
        if (!type.IsInterface)
        {
            throw new ArgumentException("Type must be an interface", nameof(type));
        }
        
        if (!type.IsAssignableFrom(decorated.GetType()))
        {
            throw new ArgumentException("Decorated object must implement the interface", nameof(decorated));
        }
        
        var proxy = Create(type, typeof(ServiceInterceptor));
        ((ServiceInterceptor) proxy)._decorated = decorated;
        return proxy;                
    }
}
