/*
 * Builds a greeting in English, Spanish or French from JSON arguments and returns it as indented
 * JSON, registered as a singleton chat tool. GetParametersSchema describes the two optional fields
 * that OnExecuteAsync reads into the nested parameter class before it applies defaults. Any
 * exception comes back as a one-field error object.
 */
using Attain.Contract.Logging;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Tools
{
    /// <summary>
    /// Sample tool implementation demonstrating the chat tools system
    /// </summary>
    [Export(typeof(IChatTool), DependencyScope.Singleton)]
    public class HelloWorldTool : ChatToolBase
    {
        public HelloWorldTool(ILog log) : base(log)
        {
        }

        public override string Name => "hello_world";

        public override string Description => "A sample tool that returns a greeting message with optional name parameter";

        public override object GetParametersSchema()
        {
            // Anonymous object shaped as a JSON Schema; @enum escapes the C# keyword so the
            // property serializes as enum, and the empty required array makes both fields
            // optional.
            return new
            {
                type = "object",
                properties = new
                {
                    name = new
                    {
                        type = "string",
                        description = "The name to include in the greeting. If not provided, uses 'World'"
                    },
                    language = new
                    {
                        type = "string",
                        description = "The language for the greeting (en, es, fr). Defaults to 'en'",
                        @enum = new[] { "en", "es", "fr" }
                    }
                },
                required = new string[] { }
            };
        }

        public override async Task<string> OnExecuteAsync(string arguments)
        {
            try
            {
                // Null arguments become an empty object, but the literal JSON null still yields
                // null, which the ?. checks below absorb.
                var parameters = JsonConvert.DeserializeObject<HelloWorldParameters>(arguments ?? "{}");
                
                var name = string.IsNullOrEmpty(parameters?.Name) ? "World" : parameters.Name;
                // Lowercasing lets "ES" match "es"; an unlisted code such as "de" falls through to
                // English.
                var language = string.IsNullOrEmpty(parameters?.Language) ? "en" : parameters.Language.ToLower();
                
                string greeting = language switch
                {
                    "es" => $"¡Hola, {name}!",
                    "fr" => $"Bonjour, {name}!",
                    _ => $"Hello, {name}!"
                };

                // parameters echoes the raw input, not the applied defaults, so omitted fields
                // serialize as null.
                var result = new
                {
                    message = greeting,
                    timestamp = DateTime.UtcNow,
                    parameters = parameters
                };

                await Task.Delay(100); // Simulate some async work
                
                return JsonConvert.SerializeObject(result, Formatting.Indented);
            }
            catch (Exception ex)
            {
                // Malformed JSON ends up here and is returned as an ordinary result string instead
                // of being thrown to the caller.
                return JsonConvert.SerializeObject(new { error = ex.Message });
            }
        }

        private class HelloWorldParameters
        {
            public string Name { get; set; }
            public string Language { get; set; }
        }
    }
}
