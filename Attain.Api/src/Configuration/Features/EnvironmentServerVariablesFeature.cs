/*
 * Snapshots the process environment variables once, at construction, into a case-insensitive,
 * read-only lookup exposed as server variables, so later changes to the environment are not seen.
 */
namespace Attain.Api.Configuration.Features;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http.Features;

public class EnvironmentServerVariablesFeature: IKeyedServerVariablesFeature
{
    private readonly IDictionary<string, string> _variables;

    public EnvironmentServerVariablesFeature()
    {
        // OrdinalIgnoreCase lets "PATH" and "Path" find the same entry; if the environment holds
        // names differing only in case, the last one enumerated wins.
        this._variables = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        
        foreach (System.Collections.DictionaryEntry? entry in System.Environment.GetEnvironmentVariables())
        {
            string key = entry?.Key?.ToString();
            
            if (string.IsNullOrEmpty(key)) 
            {
                continue;
            }
            
            string value = entry?.Value?.ToString() ?? string.Empty;
            
            this._variables[key] = value;
        }
    }

    public IEnumerable<string> Keys => this._variables.Keys;
    
    public string this[string variableName]
    {
        get 
        {
            this._variables.TryGetValue(variableName, out string? result);
            // A missing name yields null rather than throwing.
            return result;
        }
        set => throw new System.InvalidOperationException("Environment variables are read-only.");
    }
}
