/*
 * Turns exceptions into ExceptionModel objects for service responses. ToList flattens the
 * inner-exception chain, and the two ToExceptionModel overloads build one model that can leave out
 * the stack trace, inner exception and original object. WrapWithExceptionModel puts a converted
 * exception under a new message.
 */
using System;
using System.Collections.Generic;
using Attain.Contract.Exceptions;

namespace System
{
    /// <summary>
    /// Extensions for Exception.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Converts the Exception to an ExceptionModel collection.
        /// </summary>
        /// <param name="source">Source exception.</param>
        /// <returns>ExceptionModel collection.</returns>
        public static List<ExceptionModel> ToList(this Exception source)
        {
            var result = new List<ExceptionModel>();
            Exception? current = source;

            // Walks from the outside in. An exception wrapping one inner exception gives two
            // models, outer first, and the loop ends when InnerException is null.
            while (current is not null) {
                result.Add((ExceptionModel)current);
                current = current.InnerException;
            }

            return result;
        }

        /// <summary>
        /// Converts the Exception to an ExceptionModel.
        /// </summary>
        /// <param name="source">Source exception.</param>
        /// <param name="noInternals">When true, client side trace info is not included. Default is false.</param>
        /// <returns>ExceptionModel instance.</returns>
        public static ExceptionModel? ToExceptionModel(this Exception source, bool noInternals = false)
        {
            // The defaults differ between overloads: this one keeps internals unless told
            // otherwise, while calling the message overload directly leaves them out by default.
            return source.ToExceptionModel(source.Message, noInternals);
        }

        /// <summary>
        /// Converts the Exception to an ExceptionModel.
        /// </summary>
        /// <param name="source">Source exception.</param>
        /// <param name="message">ExceptionModel message.</param>
        /// <param name="noInternals">When true, client side trace info is not included. Default is true.</param>
        /// <returns>ExceptionModel instance.</returns>
        public static ExceptionModel? ToExceptionModel(this Exception? source, string message, bool noInternals = true)
        {
            // A null source gives null rather than an empty model.
            if (source is null) {
                return null;
            }

            // With noInternals true only Message and Source are filled, and StackTrace,
            // InnerException and ActualException stay null.
            return new ExceptionModel {
                Message = message,
                Source = source.Source,
                StackTrace = noInternals ? null : source.StackTrace,
                InnerException = (ExceptionModel?)(noInternals ? null : source.InnerException),
                ActualException = noInternals ? null : source
            };
        }

        /// <summary>
        /// Converts the Exception to an ExceptionModel and assigns it to InnerException.
        /// Use this when you want to always see at least one exception.
        /// </summary>
        /// <param name="ex">Source exception.</param>
        /// <param name="message">ExceptionModel message.</param>
        /// <returns>ExceptionModel instance.</returns>
        public static ExceptionModel? WrapWithExceptionModel(this Exception? ex, string message)
        {
            if (ex is null) {
                return null;
            }

            // The top model carries no stack trace of its own; everything from ex comes through
            // the converted InnerException, so a non-null ex always yields at least one nested
            // model.
            return new ExceptionModel {
                Message = message,
                Source = ex.Source,
                InnerException = (ExceptionModel)ex
            };
        }
    }
}
