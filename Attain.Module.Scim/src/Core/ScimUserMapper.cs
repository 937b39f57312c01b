/*
 * Converts SCIM `User` JSON into the <see cref="EXTScimUser"/> entity and back, applies `PatchOp`
 * operations to an entity, and parses single equality filters. ApplyResource overwrites every
 * mapped field from the resource, so absent attributes become null and a missing `active` becomes
 * false. ToResource builds the response and always includes the enterprise extension. ApplyPatch
 * sends each operation to ApplyAttribute, which strips schema prefixes, handles typed email paths
 * and passes enterprise attributes to ApplyEnterpriseAttribute. Emails are kept as a compact JSON
 * array string that SerializeEmails writes and DeserializeEmails reads back.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Attain.Module.Scim.Storage.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Scim.Core
{
    /// <summary>
    /// Maps between SCIM `User` resources represented as JSON and the <see cref="EXTScimUser"/>
    /// entity of this module. Also applies partial updates described by the `PATCH` operations
    /// of the `PatchOp` messages.
    /// </summary>
    public static class ScimUserMapper
    {
        /// <summary>
        /// The switch in ApplyAttribute compares against a lowercased path, so a constant can only
        /// match as a case label if it is all lowercase, as Active, Emails, Name, Department and
        /// Manager are.
        /// </summary>
        private static class Paths
        {
            internal const string UserName = "userName";
            internal const string Active = "active";
            internal const string DisplayName = "displayName";
            internal const string ExternalId = "externalId";
            internal const string Name = "name";
            internal const string Emails = "emails";
            internal const string Department = "department";
            internal const string Manager = "manager";
        }

        /// <summary>
        /// Matches paths such as `emails[type eq "work"]` or `emails[type eq "work"].value`,
        /// case-insensitively and with optional whitespace inside the brackets, and captures "work"
        /// as the type.
        /// </summary>
        private static readonly Regex EmailValuePathRegex =
            new Regex(@"^emails\[\s*type\s+eq\s+""(?<type>[^""]*)""\s*\](\.value)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Applies the attributes of a SCIM `User` resource to the entity.
        /// </summary>
        public static EXTScimUser ApplyResource(EXTScimUser scimUser, JObject resource, string identifier = null)
        {
            ArgumentNullException.ThrowIfNull(scimUser);
            ArgumentNullException.ThrowIfNull(resource);

            // Both objects may be null when the attribute is absent or not an object; Get returns
            // null for a null object, so the later lookups yield null instead of throwing.
            JObject name = Get(resource, "name") as JObject;
            JObject enterprise = Get(resource, ScimConstants.EnterpriseUserSchema) as JObject;

            // An explicit identifier wins over the resource's `id`; passing null falls back to
            // `id`.
            scimUser.Identifier = identifier ?? Str(Get(resource, "id"));
            scimUser.UserName = Str(Get(resource, "userName"));
            // Bool accepts booleans, integers and the strings "true", "false", "1" and "0";
            // anything else, or a missing attribute, leaves the user inactive.
            scimUser.Active = Bool(Get(resource, "active")) ?? false;
            scimUser.DisplayName = Str(Get(resource, "displayName"));
            scimUser.ExternalIdentifier = Str(Get(resource, "externalId"));

            scimUser.FormattedName = Str(Get(name, "formatted"));
            scimUser.FamilyName = Str(Get(name, "familyName"));
            scimUser.GivenName = Str(Get(name, "givenName"));
            scimUser.NamePrefix = Str(Get(name, "honorificPrefix"));
            scimUser.NameSuffix = Str(Get(name, "honorificSuffix"));

            // A single email object is wrapped into an array, while any other non-array value
            // clears the stored emails.
            scimUser.ElectronicMailAddresses = SerializeEmails(Get(resource, "emails"));

            // The extension value takes precedence over a top-level attribute. ScalarValue lets
            // the manager arrive as a plain string, as `{"value": ...}`, or as an array whose
            // first element is used.
            scimUser.Department = Str(Get(enterprise, "department")) ?? Str(Get(resource, "department"));
            scimUser.Manager = ScalarValue(Get(enterprise, "manager")) ?? ScalarValue(Get(resource, "manager"));

            return scimUser;
        }

        /// <summary>
        /// Converts the entity to a SCIM `User` resource.
        /// </summary>
        public static JObject ToResource(EXTScimUser scimUser, string location = null)
        {
            ArgumentNullException.ThrowIfNull(scimUser);

            // `schemas` always lists both the core and the enterprise schema, matching the
            // extension object added below.
            JObject resource = new JObject
            {
                ["schemas"] = new JArray(ScimConstants.UserSchema, ScimConstants.EnterpriseUserSchema),
                ["id"] = scimUser.Identifier
            };

            AddIfNotNull(resource, "externalId", scimUser.ExternalIdentifier);
            AddIfNotNull(resource, "userName", scimUser.UserName);
            // Written unconditionally, so an inactive user is reported as `false` rather than
            // omitted.
            resource["active"] = scimUser.Active;
            AddIfNotNull(resource, "displayName", scimUser.DisplayName);

            JObject name = new JObject();
            AddIfNotNull(name, "formatted", scimUser.FormattedName);
            AddIfNotNull(name, "familyName", scimUser.FamilyName);
            AddIfNotNull(name, "givenName", scimUser.GivenName);
            AddIfNotNull(name, "honorificPrefix", scimUser.NamePrefix);
            AddIfNotNull(name, "honorificSuffix", scimUser.NameSuffix);
            // The `name` attribute is added only when at least one part is non-null.
            if (name.HasValues)
            {
                resource["name"] = name;
            }

            // Stored email text that is blank, unparsable or not an array leaves `emails` out of
            // the response.
            JArray emails = DeserializeEmails(scimUser.ElectronicMailAddresses);
            if (emails != null)
            {
                resource["emails"] = emails;
            }

            // Always emitted, with null values written as empty strings. Reading this output back
            // through ApplyResource therefore stores "" rather than null for department and
            // manager.
            resource[ScimConstants.EnterpriseUserSchema] = new JObject
            {
                ["department"] = scimUser.Department ?? "",
                ["manager"] = new JObject { ["value"] = scimUser.Manager ?? "" }
            };

            JObject meta = new JObject { ["resourceType"] = "User" };
            // The default DateTime marks an unset timestamp, which is left out of `meta`.
            if (scimUser.CreatedAt != default(DateTime))
            {
                meta["created"] = FormatTime(scimUser.CreatedAt);
            }

            if (scimUser.ModifiedAt != default(DateTime))
            {
                meta["lastModified"] = FormatTime(scimUser.ModifiedAt);
            }

            // Written as a weak entity tag; a Version of 3 gives W/"3", while zero or a negative
            // version omits it.
            if (scimUser.Version > 0)
            {
                meta["version"] = $"W/\"{scimUser.Version}\"";
            }

            if (location != null)
            {
                meta["location"] = location;
            }

            resource["meta"] = meta;

            return resource;
        }

        /// <summary>
        /// Returns human readable information identifying the user.
        /// </summary>
        public static string Describe(EXTScimUser scimUser)
        {
            // Fallback order is formatted name, then "given family", display name, user name,
            // identifier, and finally "(unknown)".
            ArgumentNullException.ThrowIfNull(scimUser);

            if (!string.IsNullOrWhiteSpace(scimUser.FormattedName))
            {
                return scimUser.FormattedName.Trim();
            }

            // Null parts concatenate as empty strings, so GivenName "Ann" with a null FamilyName
            // gives "Ann " trimmed to "Ann"; both null give " ", which trims to empty and falls
            // through.
            string fullName = (scimUser.GivenName + " " + scimUser.FamilyName).Trim();
            if (fullName.Length > 0)
            {
                return fullName;
            }

            if (!string.IsNullOrWhiteSpace(scimUser.DisplayName))
            {
                return scimUser.DisplayName.Trim();
            }

            if (!string.IsNullOrWhiteSpace(scimUser.UserName))
            {
                return scimUser.UserName.Trim();
            }

            if (!string.IsNullOrWhiteSpace(scimUser.Identifier))
            {
                return scimUser.Identifier.Trim();
            }

            return "(unknown)";
        }

        /// <summary>
        /// Applies a partial update, described by the `Operations` attribute of a SCIM `PatchOp` request,
        /// to the entity. Returns `true`, if an attribute of the entity was actually modified.
        /// </summary>
        public static bool ApplyPatch(EXTScimUser scimUser, JObject patchRequest)
        {
            ArgumentNullException.ThrowIfNull(scimUser);
            ArgumentNullException.ThrowIfNull(patchRequest);

            // The attribute is looked up case-insensitively; a missing or non-array value is
            // rejected with 400 `invalidSyntax`.
            JArray operations = Get(patchRequest, "Operations") as JArray;
            if (operations == null)
            {
                throw new ScimException(HttpStatusCode.BadRequest, "The PATCH request does not contain the Operations attribute.", "invalidSyntax");
            }

            bool modified = false;

            // Entries that are not objects are skipped. Operations run in order, so a later
            // operation can overwrite what an earlier one set.
            foreach (JObject operation in operations.OfType<JObject>())
            {
                // The operation name is compared case-insensitively; a missing `op` becomes null
                // and is rejected with an empty name in the message.
                string operationName = Str(Get(operation, "op"))?.ToLowerInvariant();
                if (operationName != "add" && operationName != "replace" && operationName != "remove")
                {
                    throw new ScimException(HttpStatusCode.BadRequest, "The PATCH operation '" + operationName + "' is not supported.", "invalidSyntax");
                }

                bool removeOperation = operationName == "remove";
                string path = Str(Get(operation, "path"));
                JToken value = Get(operation, "value");

                // Without a path, each property of the object value is handled as its own path, so
                // property names may be plain attributes, `name`, or a schema URN.
                if (string.IsNullOrWhiteSpace(path))
                {
                    // A PATCH operation without a specific path provides the new value of multiple attributes of the resource.
                    if (!(value is JObject valueObject))
                    {
                        throw new ScimException(HttpStatusCode.BadRequest, "A PATCH operation without the path requires an object value.", "invalidValue");
                    }

                    foreach (JProperty property in valueObject.Properties())
                    {
                        // `|=` is used rather than `||`, so every property is applied even after
                        // an earlier one reported a change.
                        modified |= ApplyAttribute(scimUser, property.Name, property.Value, removeOperation);
                    }
                }
                else
                {
                    modified |= ApplyAttribute(scimUser, path, value, removeOperation);
                }
            }

            return modified;
        }

        /// <summary>
        /// Parses the single equality comparison filter, e.g. `userName eq "value"`, provided for the SCIM
        /// `Users` query. Only the equality comparison is supported. Returns the name of the compared attribute
        /// and the compared value.
        /// </summary>
        public static (string attribute, string value) ParseFilter(string filter)
        {
            // A null filter is matched as an empty string, fails, and produces 400
            // `invalidFilter`.
            Match match = EqualityFilterRegex.Match(filter ?? "");
            if (!match.Success)
            {
                throw new ScimException(HttpStatusCode.BadRequest, "The only supported filter is a single equality comparison, e.g. 'userName eq \"value\"'. The actual filter is '" + filter + "'.", "invalidFilter");
            }

            // Backslash escapes are undone, so `userName eq "a\"b"` yields the value a"b. The
            // attribute name is returned with its case unchanged.
            string value = Regex.Replace(match.Groups["value"].Value, @"\\(.)", "$1");
            return (match.Groups["attr"].Value, value);
        }

        /// <summary>
        /// Attribute names may contain word characters, dots, colons and hyphens, so URN-qualified
        /// names match. The value is a double-quoted string in which a backslash escapes any one
        /// character.
        /// </summary>
        private static readonly Regex EqualityFilterRegex =
            new Regex(@"^\s*(?<attr>[\w.:\-]+)\s+eq\s+""(?<value>(?:[^""\\]|\\.)*)""\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static bool ApplyAttribute(EXTScimUser scimUser, string path, JToken value, bool remove)
        {
            path = path.Trim();

            // A path equal to the enterprise URN takes an object whose properties are applied one
            // by one. The call comes before `||` inside Aggregate, so every property is applied; a
            // non-object value changes nothing and returns false.
            if (path.Equals(ScimConstants.EnterpriseUserSchema, StringComparison.OrdinalIgnoreCase))
            {
                return value is JObject valueObject && valueObject.Properties().Aggregate(false, (updated, p) => ApplyEnterpriseAttribute(scimUser, p.Name, p.Value, remove) || updated);
            }

            // For a path such as "<enterprise URN>:manager", only the part after the URN and
            // colon, here "manager", is passed on.
            const string enterpriseAttributePrefix = ScimConstants.EnterpriseUserSchema + ":";
            if (path.StartsWith(enterpriseAttributePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return ApplyEnterpriseAttribute(scimUser, path.Substring(enterpriseAttributePrefix.Length), value, remove);
            }

            // The core prefix is removed so that "<core URN>:userName" is handled like "userName".
            const string coreAttributePrefix = ScimConstants.UserSchema + ":";
            if (path.StartsWith(coreAttributePrefix, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(coreAttributePrefix.Length);
            }

            Match emailMatch = EmailValuePathRegex.Match(path);
            if (emailMatch.Success)
            {
                // A remove, or a value that resolves to null, deletes every entry of the matched
                // type.
                string emailValue = remove ? null : ScalarValue(value);
                string emailType = emailMatch.Groups["type"].Value;
                // Unreadable stored text is treated as an empty list.
                JArray emails = DeserializeEmails(scimUser.ElectronicMailAddresses) ?? new JArray();
                // The matches are copied into a list first so that removing them does not alter
                // the sequence being enumerated.
                List<JObject> sameType = emails.OfType<JObject>()
                    .Where(e => string.Equals(Str(Get(e, "type")), emailType, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (emailValue == null)
                {
                    sameType.ForEach(e => e.Remove());
                }
                else if (sameType.Count > 0)
                {
                    // Only the first entry of the type is updated; further entries of the same
                    // type are kept unchanged.
                    sameType[0]["value"] = emailValue;
                }
                else
                {
                    // A new entry becomes primary only if no existing entry is marked primary.
                    emails.Add(new JObject
                    {
                        ["type"] = emailType,
                        ["primary"] = !emails.OfType<JObject>().Any(e => Bool(Get(e, "primary")) == true),
                        ["value"] = emailValue
                    });
                }
                // An empty list is stored as null. True is returned even when nothing changed, for
                // example when removing a type that was absent.
                scimUser.ElectronicMailAddresses = emails.Count == 0 ? null : emails.ToString(Formatting.None);
                return true;
            }

            // A remove clears the field to null; otherwise an array gives its first element and an
            // object gives its `value`.
            string stringValue = remove ? null : ScalarValue(value);

            switch (path.ToLowerInvariant())
            {
                case "username":
                    scimUser.UserName = stringValue;
                    return true;

                case Paths.Active:
                    // If the value is an array or an entry, convert it first to a scalar value.
                    bool? active = remove
                        ? null
                        : (value is JArray || value is JObject
                            ? Bool(ScalarValue(value))
                            : Bool(value));
                    // A remove, or a value that is not a recognized boolean, leaves Active
                    // untouched and returns false, so `active` can never be cleared.
                    if (active == null)
                    {
                        return false;
                    }
                    scimUser.Active = active.Value;
                    return true;

                case "displayname":
                    scimUser.DisplayName = stringValue;
                    return true;

                case "externalid":
                    scimUser.ExternalIdentifier = stringValue;
                    return true;

                case Paths.Emails:
                    // Replaces the whole list, normalized by SerializeEmails.
                    scimUser.ElectronicMailAddresses = remove ? null : SerializeEmails(value);
                    return true;

                case Paths.Name:
                    // Each sub-property of the object is applied recursively as "name.<sub>";
                    // unknown sub-properties, or a non-object value, report no change.
                    return value is JObject valueObject && valueObject.Properties().Aggregate(false, (updated, p) => ApplyAttribute(scimUser, "name." + p.Name, p.Value, remove) || updated);

                case "name.givenname":
                    scimUser.GivenName = stringValue;
                    return true;

                case "name.familyname":
                    scimUser.FamilyName = stringValue;
                    return true;

                case "name.formatted":
                    scimUser.FormattedName = stringValue;
                    return true;

                case "name.honorificprefix":
                    scimUser.NamePrefix = stringValue;
                    return true;

                case "name.honorificsuffix":
                    scimUser.NameSuffix = stringValue;
                    return true;

                // Unknown paths are ignored and reported as unchanged rather than rejected.
                default:
                    return false;
            }
        }

        private static bool ApplyEnterpriseAttribute(EXTScimUser scimUser, string attribute, JToken value, bool remove)
        {
            // The attribute is matched after trimming and lowercasing.
            switch (attribute.Trim().ToLowerInvariant())
            {
                case Paths.Department:
                    scimUser.Department = remove ? null : ScalarValue(value);
                    return true;

                case Paths.Manager:
                // "manager.value" is treated like "manager"; ScalarValue takes `value` from an
                // object value.
                case Paths.Manager + ".value":
                    scimUser.Manager = remove ? null : ScalarValue(value);
                    return true;

                default:
                    return false;
            }
        }

        private static string SerializeEmails(JToken emails)
        {
            // An array yields its object entries and a single object is wrapped; any other token
            // yields null.
            IEnumerable<JObject> emailEntries = emails is JArray array ? array.OfType<JObject>() : emails is JObject obj ? new[] { obj } : null;
            // Each entry is reduced to `type`, `primary` and `value`, and any other properties are
            // dropped; `primary` defaults to false.
            return emailEntries == null ? null : new JArray(emailEntries.Select(e => new JObject
            {
                ["type"] = Str(Get(e, "type")),
                ["primary"] = Bool(Get(e, "primary")) ?? false,
                ["value"] = Str(Get(e, "value"))
            })).ToString(Formatting.None);
        }

        /// <summary>
        /// Returns null for blank text, invalid JSON, or JSON that is not an array.
        /// </summary>
        private static JArray DeserializeEmails(string emails)
        {
            if (string.IsNullOrWhiteSpace(emails))
            {
                return null;
            }

            try
            {
                return JToken.Parse(emails) as JArray;
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static JToken Get(JObject obj, string name)
        {
            // Returns null for a null object; names match case-insensitively.
            return obj?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static string Str(JToken token)
        {
            // Only non-null JValue tokens produce text; objects, arrays and JSON null give null.
            if (!(token is JValue value) || value.Value == null)
            {
                return null;
            }

            // Non-string values are converted with the invariant culture, so 42 gives "42" and
            // true gives "True".
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static bool? Bool(JToken token)
        {
            // A Boolean is taken as is, an integer is true when non-zero (2 gives true), a string
            // goes through the string overload, and any other type, floats included, gives null.
            switch (token?.Type)
            {
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Integer:
                    return token.Value<long>() != 0;
                case JTokenType.String:
                    return Bool(token.Value<string>());
                default:
                    return null;
            }
        }

        private static bool? Bool(string value)
        {
            // Trimmed and compared case-insensitively, so " TRUE " gives true and "yes" gives
            // null.
            return value?.Trim().ToLowerInvariant() switch
            {
                "true" or "1" => true,
                "false" or "0" => false,
                _ => null
            };
        }

        private static string ScalarValue(JToken token)
        {
            // Arrays resolve through their first element, so `[{"value":"x"}]` gives "x" and an
            // empty array gives null.
            return token switch
            {
                JArray array => ScalarValue(array.FirstOrDefault()),
                JObject obj => Str(Get(obj, "value")),
                _ => Str(token)
            };
        }

        private static void AddIfNotNull(JObject obj, string name, string value)
        {
            // Null values are skipped so that the attribute is omitted rather than written as JSON
            // null.
            if (value != null)
            {
                obj[name] = value;
            }
        }

        private static string FormatTime(DateTime time)
        {
            // The kind is set to UTC without converting, so the stored value is taken to be UTC
            // already; the output has millisecond precision and a trailing Z.
            return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }
    }
}
