/*
 * Turns an exception into a list of user-facing error messages. NotSupportedException and
 * AttainException are added as models without internals. SQL Server duplicate-key and
 * CHECK-constraint messages found two levels down the inner exception chain are parsed into
 * readable text. Any DbUpdateException also contributes its inner message. A generic wrapped error
 * is added only when nothing else matched, so one exception can yield several messages.
 */
#nullable enable
using Attain.Contract;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Attain.Storage;

public static class AttainUtil
{
    public static IList<ExceptionModel> TranslateExceptionToUserErrors(Exception ex)
    {
        var errors = new List<ExceptionModel>();

        if (ex is NotSupportedException || ex is AttainException)
            errors.Add(ex.ToExceptionModel(noInternals: true));

        // Only the message two levels down is parsed; an exception with a shorter inner chain
        // skips this block.
        if (ex.InnerException is not null && ex.InnerException.InnerException is not null && ex.InnerException.InnerException.Message is not null)
        {
            // Any failure inside the parsing is swallowed by the empty catch, so the later checks
            // still run.
            try
            {
                var msg = ex.InnerException.InnerException.Message;
                // This check must come before the generic duplicate-key branch, since both texts
                // contain "insert duplicate key row".
                if (msg.Contains("insert duplicate key row in object 'dbo.CORAcc'"))
                {
                    errors.Add(new ExceptionModel { Message = $"A user with the given login already exists in the database." });
                }
                else if (msg.Contains($"insert duplicate key row"))
                {
                    // For example, "The duplicate key value is (abc)." yields abc, and "in object
                    // 'dbo.REFSort' with" yields REFSort.
                    Regex regex = new Regex(@"The duplicate key value is \(.+\)\.");
                    Match match = regex.Match(msg);
                    string duplicateKeyValue = "";

                    Regex regex2 = new Regex(@"in object '.+' with");
                    Match match2 = regex2.Match(msg);
                    string duplicateTableName = "";

                    if (match.Success && match.Value != null)
                        duplicateKeyValue = match.Value.Replace("The duplicate key value is (", "").Replace(").", "");

                    if (match2.Success && match2.Value != null)
                        duplicateTableName = match2.Value.Replace("in object '", "").Replace("' with", "").Replace("dbo.", "");

                    // Without a key value the table name is dropped too, and the generic duplicate
                    // message is used.
                    if (!string.IsNullOrWhiteSpace(duplicateKeyValue))
                    {
                        errors.Add(new ExceptionModel { Message = $"Cannot insert duplicate row with the value '{duplicateKeyValue}'{(!string.IsNullOrWhiteSpace(duplicateTableName) ? $" into the table '{duplicateTableName}'." : ".")}" });
                    }
                    else
                        errors.Add(new ExceptionModel { Message = $"Cannot insert duplicate row. The database already contains an entry with the given value." });
                }
                else if (msg.Contains($"The UPDATE statement conflicted with the CHECK constraint"))
                {
                    // From text such as "column 'Title'." the name Title is extracted.
                    Regex regex = new Regex(@"column '.+'\.");
                    Match match = regex.Match(msg);
                    string columnName = "";

                    if (match.Success && match.Value != null)
                        columnName = match.Value.Replace("column '", "").Replace("'.", "");

                    if (!string.IsNullOrWhiteSpace(columnName))
                    {
                        errors.Add(new ExceptionModel { Message = $"The field {columnName} is not correct." });
                    }
                    else
                        errors.Add(new ExceptionModel { Message = $"Some fields are not filled correctly. In case of further problems, please contact the administrator." });
                }
            }
            catch
            { }
        }

        // This runs even when the parsing above added a message, so a DbUpdateException can
        // produce both a parsed message and the raw inner text.
        if (ex is DbUpdateException ex2)
        {
            errors.Add(new ExceptionModel { Message = ex2.InnerException?.Message ?? ex2.Message });
        }

        // The fallback is added only when no earlier branch added anything.
        if (errors.Count == 0)
            errors.Add(ex.WrapWithExceptionModel("Internal error occurred. Please note the time and contact the system administrator."));

        return errors;
    }
}
