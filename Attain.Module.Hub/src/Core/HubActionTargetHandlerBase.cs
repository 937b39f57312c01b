/*
 * Serves as the base for handlers that apply an integration action to a target. HandleAction maps
 * the action code to the abstract Create or Update that each subclass supplies, and passes the id,
 * target values, field and value straight through. Subclasses share the lazily created
 * HubDbContext and two helpers. One converts configured values and fills the {Field} and {Value}
 * placeholders; the other builds a readable log of the properties that were set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Attain.Module.Hub.Configuration;
using Attain.Module.Hub.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Hub.Core
{
    public abstract class HubActionTargetHandlerBase : IHubActionTargetHandler
    {
        protected Attain.Contract.Logging.ILog Log { get { return _logService.Value; } }
        private readonly ExportFactory<Attain.Contract.Logging.ILog> _logService;
        protected abstract bool Create(int? parentId, Dictionary<string, dynamic> targetValues, string field, string value, out string output);
        protected abstract bool Update(int? id, Dictionary<string, dynamic> targetValues, string field, string value, out string output);
        protected readonly Lazy<HubDbContext> _lazyDb;
        protected HubDbContext Db { get { return _lazyDb.Value; } }
        protected Attain.Core.Contract.Cache.IAttainCache Cache { get; set; }

        protected HubActionTargetHandlerBase(HubCoreDependencies coreDependencies, Lazy<HubDbContext> lazyDb)
        {
            this.Cache = coreDependencies.Cache;
            this._logService = coreDependencies.AsyncLogFactory;
            this._lazyDb = lazyDb;
        }

        /// <summary>
        /// Defined selects Create with id as the parent, and Simple selects Update with id as the
        /// object; any other code returns false with empty output, which HubActionHandler counts as
        /// an error.
        /// </summary>
        public bool HandleAction(int action, int? id, Dictionary<string, dynamic> targetValues, string field, string value, out string output) 
        {
            switch (action)
            {
                case Contract.Enums.ActionOperand.Defined: //create
                    return Create(id, targetValues, field, value, out output);
                case Contract.Enums.ActionOperand.Simple: //update
                    return Update(id, targetValues, field, value, out output);
                default:
                    output = string.Empty;
                    return false;
            }
        }

        protected object ConvertValueToPropertyType(object sourceValue, Type propertyType, string field, string value)
        {
            // Convert.ChangeType throws if the value cannot be converted to the property type, and
            // the exception is not caught here.
            object convertedValue = Convert.ChangeType(sourceValue, propertyType);
            if (convertedValue is string)
            {
                string convertedString = (string)convertedValue;
                if (!string.IsNullOrEmpty(convertedString))
                {
                    // Only string results get placeholder substitution: with field "status" and
                    // value "done", "{Field} is {Value}" becomes the two ToUpperFirst results
                    // joined by " is ", and a null field or value becomes an empty string.
                    if (convertedString.Contains("{Field}"))
                    {
                        convertedString = convertedString.Replace("{Field}", field?.ToUpperFirst() ?? "");
                    }
                    if (convertedString.Contains("{Value}"))
                    {
                        convertedString = convertedString.Replace("{Value}", value?.ToUpperFirst() ?? "");
                    }
                    convertedValue = convertedString;

                }
            }
            return convertedValue;
        }

        /// <summary>
        /// Builds one sentence per target key that names a public instance property of the entity;
        /// keys with no such property add nothing.
        /// </summary>
        protected string GenerateOutput(Dictionary<string, dynamic> targetValues, int id, object entity, string entityName)
        {
            var output = string.Empty;
            foreach (var kvp in targetValues)
            {
                var property = entity.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).FirstOrDefault(x => x.Name == kvp.Key);
                if (property != null)
                {
                    var fkAttr = property.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.Schema.ForeignKeyAttribute), true).FirstOrDefault() as System.ComponentModel.DataAnnotations.Schema.ForeignKeyAttribute;
                    // For a foreign key, the sentence reports the Title of the related object
                    // named by the attribute along with the raw key value, so key StatusId with
                    // ForeignKey("Status") gives "Status of ... changed to <Title> (ID=3)".
                    if (fkAttr != null)
                    {
                        var fkProperty = entity.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).FirstOrDefault(x => x.Name == fkAttr.Name);
                        if (fkProperty != null)
                        {
                            var fkObject = fkProperty.GetValue(entity);
                            // Nothing is written when the related object is null or its declared
                            // type has no Title property.
                            if (fkObject != null)
                            {
                                var titleProperty = fkProperty.PropertyType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).FirstOrDefault(x => x.Name == "Title");
                                if (titleProperty != null)
                                {
                                    output += $"{fkAttr.Name} of {entityName} ID={id} changed to {titleProperty.GetValue(fkObject)} (ID={kvp.Value}) due to linked Integrated System action. ";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other properties report the configured target value, not a value read
                        // back from the entity.
                        output += $"{property.Name} of {entityName} ID={id} changed to {kvp.Value} due to linked Integrated System action. ";
                    }
                }
            }
            return output;
        }
    }
}
