namespace Attain.Module.Scim.Core
{
    /// <summary>
    /// Constants defined by the SCIM v2 core schema and used by this module.
    /// </summary>
    public static class ScimConstants
    {
        /// <summary>
        /// Content type of the SCIM messages.
        /// </summary>
        public const string MediaType = "application/scim+json";

        /// <summary>
        /// Urn of the core `User` schema.
        /// </summary>
        public const string UserSchema = "urn:ietf:params:scim:schemas:core:2.0:User";

        /// <summary>
        /// Urn of the enterprise user schema extension.
        /// </summary>
        public const string EnterpriseUserSchema = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User";

        /// <summary>
        /// Urn of the response to a user query.
        /// </summary>
        public const string ListResponseSchema = "urn:ietf:params:scim:api:messages:2.0:ListResponse";

        /// <summary>
        /// Urn of the `PATCH` request message.
        /// </summary>
        public const string PatchOpSchema = "urn:ietf:params:scim:api:messages:2.0:PatchOp";

        /// <summary>
        /// Urn of the error response message.
        /// </summary>
        public const string ErrorSchema = "urn:ietf:params:scim:api:messages:2.0:Error";

        /// <summary>
        /// Urn of the service provider configuration message.
        /// </summary>
        public const string ServiceProviderConfigSchema = "urn:ietf:params:scim:schemas:core:2.0:ServiceProviderConfig";

        /// <summary>
        /// Urn of the core schema describing resource types.
        /// </summary>
        public const string ResourceTypeSchema = "urn:ietf:params:scim:schemas:core:2.0:ResourceType";
    }
}
