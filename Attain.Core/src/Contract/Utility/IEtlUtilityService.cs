/*
 * Declares an asynchronous contract, extending IUtilityService, whose members take extract or
 * transform ids, media files or extract type references and return logs, DateTime values, or
 * import and export results.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Models.AddressRequest;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

namespace Attain.Core.Contract.Utility
{
    public interface IEtlUtilityService : IUtilityService
    {
        /// <summary>
        /// Returns an untyped object, so callers must know the concrete result shape; count and
        /// offset are 0 when omitted.
        /// </summary>
        Task<object> GetAllLogsByExtractId(
            double dateTimeOffsetMinites,
            int extractId,
            int count = 0,
            int offset = 0);

        /// <summary>
        /// This method and EtlPeople take a transform id, while the three user-account methods
        /// below take an extract id.
        /// </summary>
        Task<DateTime> EtlHierarchy(int extTransformId);

        Task<DateTime> EtlPeople(int extTransformId);

        Task<DateTime> EtlUsersAccountsWithNoHierarchy(int extractId);

        Task<DateTime> EtlUsersAccounts(int extractId);

        Task<DateTime> EtlUsersAccountsHierarchy(int extractId);

        Task<ImportInfo> UploadETLFile(InnerMediaFile<string> file, EXTExtractTypeRef extent, bool deleteFile = true);

        Task<ExportInfo> ExportETLFile(EXTExtractTypeRef extent);

        /// <summary>
        /// Unlike UploadETLFile, this takes no extract type reference; deleteFile is again true
        /// when omitted.
        /// </summary>
        Task<ImportInfo> UploadETLFileDownLoadPending(InnerMediaFile<string> file, bool deleteFile = true);
    }
}
