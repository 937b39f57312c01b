/*
 * Wraps Lazy<T> and Lazy<T, TMetadata> so that each lazy value also records, in InterfacedType,
 * the contract type it was registered under. Factories can arrive as a delegate, a typed
 * expression or an untyped LambdaExpression. The static converters on LazyWithMeta<T> compile both
 * expression forms into a Func<T>, and the metadata variant reuses them, so a bad lambda fails the
 * same way in both classes.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.DependencyInjection;

namespace System {

    /// <summary>
    /// A lazy class that implements lazy evaluation of metadata.
    /// </summary>
    [Export]
    public class LazyWithMeta<T> : Lazy<T> {

        /// <summary>
        /// Gets or sets the user-defined contract type resolved by the dependency container.
        /// </summary>
        public Type InterfacedType { get; set; }

        /// <summary>
        /// With no factory, Lazy&lt;T&gt; builds T through its parameterless constructor the first
        /// time Value is read, and the contract type defaults to T itself.
        /// </summary>
        public LazyWithMeta() {
            InterfacedType = typeof(T);
        }

        public LazyWithMeta(Type interfacedType, T value) : base(value) {
            InterfacedType = interfacedType;
        }

        public LazyWithMeta(Type interfacedType, Func<T> factory) : base(factory) {
            InterfacedType = interfacedType;
        }

        /// <summary>
        /// The expression is compiled while this object is being constructed, before any lazy
        /// access, so compile cost and compile failures surface here rather than on Value.
        /// </summary>
        public LazyWithMeta(Type interfacedType, Expression<Func<T>> factory) : base(Convert(factory)) {
            InterfacedType = interfacedType;
        }

        public LazyWithMeta(Type interfacedType, LambdaExpression expression) : base(ConvertLambda(expression)) {
            InterfacedType = interfacedType;
        }

        public static Func<T> Convert(Expression<Func<T>> expr) {
            return expr.Compile();
        }

        /// <summary>
        /// The cast succeeds only for a lambda typed as taking no parameters and returning T. A
        /// lambda with a parameter or another return type yields null and is reported as a
        /// DependencyException.
        /// </summary>
        public static Func<T> ConvertLambda(LambdaExpression expression) {
            Func<T>? func = (expression as Expression<Func<T>>)?.Compile();
            if (func is null) {
                throw new DependencyException("The provided lambda expression is not a func(T) delegate.");
            }
            return func;
        }
    }

    /// <summary>
    /// Strongly typed lazy instance.
    /// </summary>
    /// <typeparam name="T">Lazy load instance type.</typeparam>
    /// <typeparam name="TMetadata">Lazy load metadata type.</typeparam>
    public class LazyWithMeta<T, TMetadata> : Lazy<T, TMetadata> {

        /// <summary>
        /// Gets or sets the user-defined contract type resolved by the dependency container.
        /// </summary>
        public Type InterfacedType { get; set; }

        /// <summary>
        /// As in the parameterless form above, T is created through its parameterless constructor
        /// on first access, while the metadata is available at once without creating T.
        /// </summary>
        public LazyWithMeta(TMetadata metadata) : base(metadata) {
            InterfacedType = typeof(T);
        }

        public LazyWithMeta(Type interfacedType, Func<T> factory, TMetadata metadata) : base(factory, metadata) {
            InterfacedType = interfacedType;
        }

        public LazyWithMeta(Type interfacedType, Expression<Func<T>> factory, TMetadata metadata) : base(LazyWithMeta<T>.Convert(factory), metadata) {
            InterfacedType = interfacedType;
        }

        /// <summary>
        /// Goes through the same ConvertLambda check as the single-type class, so a mismatched
        /// lambda throws DependencyException here too.
        /// </summary>
        public LazyWithMeta(Type interfacedType, LambdaExpression expression, TMetadata metadata) : base(LazyWithMeta<T>.ConvertLambda(expression), metadata) {
            InterfacedType = interfacedType;
        }
    }
}
