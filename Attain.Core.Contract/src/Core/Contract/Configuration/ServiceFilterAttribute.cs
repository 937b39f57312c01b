/*
 * Logs and times each intercepted call: OnExecuting writes a "before" message, serializes the
 * arguments, starts a stopwatch and pushes both onto a stack. OnExecuted pops that entry, stops
 * the timer, writes an "after" message and sends an API trace with the elapsed time and the
 * serialized arguments. The stack on the attribute instance is the only state shared between the
 * two methods, so every OnExecuted must follow a matching OnExecuting, with nested calls popping
 * in reverse order.
 */
using System.Diagnostics;
using System.Reflection;
using Attain.Contract.Logging;
using Attain.Core.Contract.Aspects;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Contract.Configuration ;

/// <summary>
/// Service Filter / Interceptor
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class ServiceFilterAttribute : Attribute
{
    /// <summary>
    /// Pushed by OnExecuting and popped by OnExecuted; popping with no prior push makes Stack.Pop
    /// throw InvalidOperationException.
    /// </summary>
    private Stack<(Stopwatch watch, string args)> calls = new();

    /// <summary>
    /// Called when [executing].
    /// </summary>
    /// <param name="targetMethod">The method information.</param>
    /// <param name="targetAttributes">The target method attributes.</param>
    /// <param name="args">The arguments.</param>
    public virtual void OnExecuting(MethodInfo targetMethod, IEnumerable<Attribute> targetAttributes, object[] args)
    {
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
        ArgumentNullException.ThrowIfNull(targetMethod.ReflectedType, nameof(targetMethod.ReflectedType));
        
        var log = Sfx.Resolve<ILog>() ?? throw new AttainDependencyException("The Service Filter cannot find the logging service.");
        // A null attribute list counts as empty, and only the first LogBeforeAttribute is used.
        var before = targetAttributes?.OfType<LogBeforeAttribute>().FirstOrDefault();
        if (before is not null)
        {
            var message = targetMethod.ReplaceTokens(before.Message, args);
            log.Info("Requested to " + message + ".");
        }
        else
        {
            log.Debug($"» before executing the '{targetMethod.ReflectedType.Name}.{targetMethod.Name}' method.");
        }

        // Serialized now, before the call runs, so the trace records the arguments as they were
        // passed in.
        var inArgs = TraceParamsSerializer.Serialize(targetMethod, args);
        var timer = Stopwatch.StartNew();
        calls.Push((timer,inArgs ));
    }

    /// <summary>
    /// Called when [executed].
    /// </summary>
    /// <param name="targetMethod">The method information.</param>
    /// <param name="result">The result.</param>
    /// <param name="targetAttributes">The target attributes.</param>
    public virtual void OnExecuted(MethodInfo targetMethod, IEnumerable<Attribute> targetAttributes,  object result)
    {
        ArgumentNullException.ThrowIfNull(targetMethod, nameof(targetMethod));
        ArgumentNullException.ThrowIfNull(targetMethod.ReflectedType, nameof(targetMethod.ReflectedType));
        
        var (timer, inArgs) = calls.Pop();
        timer.Stop();
        
        var log = Sfx.Resolve<ILog>() ?? throw new AttainDependencyException("The Service Filter cannot find the logging service.");
        var after = targetAttributes?.OfType<LogAfterAttribute>().FirstOrDefault();
        if (after is not null)
        {
            // The result is passed as the only token value, wrapped in a one-element array.
            var message = targetMethod.ReplaceTokens(after.Message, new[] { result });
            log.Info("Completed " + message + ".");
        }
        else
        {
            log.Debug($"« after executing the '{targetMethod.ReflectedType.Name}.{targetMethod.Name}' method.");
        }
        
        // Null serialized arguments are traced as an empty string.
        log.TraceApi(targetMethod.ReflectedType.Name, targetMethod.Name, timer.Elapsed, inArgs ?? "");        
    }
}
