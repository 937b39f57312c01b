using Attain.Contract.Enums;

namespace Attain.Module.AI.Core.Services
{
    /// <summary>
    /// Thrown when real-time voice cannot start because there is no usable
    /// voice deployment for the current environment.
    /// </summary>
    public class RealtimeDeploymentMissingException : AttainException
    {
        public RealtimeDeploymentMissingException(DeploymentType type, bool preview)
            : base(Describe(type, preview))
        {
            Type = type;
            Preview = preview;
        }

        public DeploymentType Type { get; }

        public bool Preview { get; }

        /// <summary>
        /// Describe why the deployment was not resolvable.
        /// </summary>
        public static string Describe(DeploymentType type, bool preview)
        {
            var flag = preview ? "preview" : "non-preview";
            var build = preview ? "Debug" : "Release";
            return $"No active {type} deployment is configured for this environment. "
                + $"This is a {build} build, so only {flag} deployments are used; an active {type} deployment with the Preview flag "
                + $"{(preview ? "set" : "cleared")} is required. Add or activate one in Site Settings → AI Deployments, then start the voice call again.";
        }
    }
}
