/*
 * Types for one queued log or usage entry. LogPayload carries a LogComponentModel, optional
 * security and version contexts, session and correlation ids, and a creation time. All three
 * structs are set through init properties, and each offers Deconstruct so that callers can unpack
 * it by position.
 */
using System;
using Attain.Contract.Enums;
using Attain.Contract.Models.Logging;

namespace Attain.Core.Logging
{
    public enum LogPayloadKind
    {
        Log,
        Usage
    }

    public readonly struct SecurityContext
    {
        /// <summary>
        /// In a default SecurityContext, OrgId is 0, PersonId, UserId and AuthUserId are null, and
        /// SuperUser is false.
        /// </summary>
        public int    OrgId      { get; init; }
        public int?   PersonId   { get; init; }
        public int?   UserId     { get; init; }
        public string AuthUserId { get; init; }
        public bool   SuperUser  { get; init; }

        public void Deconstruct(
            out int    orgId,
            out int?   personId,
            out int?   userId,
            out string authUserId,
            out bool   superUser)
        {
            orgId      = OrgId;
            personId   = PersonId;
            userId     = UserId;
            authUserId = AuthUserId;
            superUser  = SuperUser;
        }
    }

    public readonly struct VersionContext
    {
        public string Commit  { get; init; }
        public string Release { get; init; }
        public string Env     { get; init; }
        public string Version { get; init; }
        public string GitSha  { get; init; }

        /// <summary>
        /// Deconstruct binds by position, and all five outputs are strings, so reordering these
        /// parameters would swap values at call sites instead of failing to compile.
        /// </summary>
        public void Deconstruct(
            out string commit,
            out string release,
            out string env,
            out string version,
            out string gitSha)
        {
            commit  = Commit;
            release = Release;
            env     = Env;
            version = Version;
            gitSha  = GitSha;
        }
    }

    public interface ILogPayload { }       // marker only

    public readonly struct LogPayload
    {
        public LogComponentModel    Log   { get; init; }
        /// <summary>
        /// Security and Version are nullable, so a payload can be written without either context,
        /// and readers must check HasValue before using them.
        /// </summary>
        public SecurityContext? Security    { get; init; }
        public VersionContext?  Version     { get; init; }
        public string?          SessionId   { get; init; }
        public string?          CorrelationId { get; init; }

        /// <summary>
        /// If CreatedUtc is never set, it stays at default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime CreatedUtc { get; init; }

        public void Deconstruct(
            out LogComponentModel       log,
            out SecurityContext?        security,
            out VersionContext?         version,
            out string?                 sessionId,
            out string?                 correlationId,
            out DateTime                createdUtc)
        {
            log          = Log;
            security     = Security;
            version      = Version;
            sessionId    = SessionId;
            correlationId= CorrelationId;
            createdUtc   = CreatedUtc;
        }
    }


}
