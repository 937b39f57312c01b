/*
 * The individual attachments batch of the attachments service, as the other copy of the service
 * (AttachmentsUtilityService.2.cs, left out of the build as a repeat) has it: for each person id, one
 * page of the files, SharePoint files and hyperlinks on that person, newest upload first, with the
 * total and whether the account has individual attachments at all. The caller has already checked
 * that the user may see each person's attachments.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility
{
    public partial class AttachmentsUtilityService : UtilityService, IAttachmentsUtilityService
    {
        [LogBefore("get individual attachments batch")]
        public async Task<IReadOnlyDictionary<int, AttachmentsPageResultModel>> GetIndividualAttachmentsBatchAsync(int[] indIds, int takePerIndividual, int skipPerIndividual)
        {
            var result = new Dictionary<int, AttachmentsPageResultModel>();
            var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            if (ids.Length == 0) return result;
            if (skipPerIndividual < 0) skipPerIndividual = 0;
            if (takePerIndividual < 1) takePerIndividual = 1;

            if (!AccountContext.Service.HasFeature((int)FeatureType.IndividualAttachmentsEnabled))
            {
                Log.Warning("Account does not have access to the Individual Attachments feature in AttachmentsUtilityService.GetIndividualAttachmentsBatchAsync.");
                foreach (var id in ids) result[id] = new AttachmentsPageResultModel { Enabled = false };
                return result;
            }

            var db = Db;
            // Manual join on AttachmentId rather than an EF Include so the translated SQL is
            // predictably selective.
            var listedTypes = new[] { AttachmentType.File, AttachmentType.Sharepoint, AttachmentType.Uri };
            var joined = await db.Set<CORIndToAttachment>().AsNoTracking()
                .Join(db.Set<CORAttachment>().AsNoTracking(),
                      link => link.AttachmentId,
                      att => att.Id,
                      (link, att) => new { link, att })
                .Where(x => ids.Contains(x.link.IndId) && listedTypes.Contains(x.att.TypeRef))
                .Select(x => new
                {
                    x.link.IndId,
                    Id = x.att.Id,
                    Title = x.att.Title,
                    Link = x.att.Link,
                    Size = x.att.Size,
                    TypeRef = x.att.TypeRef,
                    CreatedBy = x.att.CreatedBy,
                    CreatedAt = x.att.CreatedAt
                })
                .ToListAsync();

            // Cache the uploading account name per account id so multiple attachments uploaded
            // by the same account do not re-hit the DB
            var uploaderNames = new Dictionary<int, string>();
            if (joined.Count > 0)
            {
                var listOfIds = joined.Select(j => j.CreatedBy).Distinct().ToList();
                var accounts = await db.Set<CORAccount>()
                    .AsNoTracking()
                    .Include(a => a.Ind)
                    .Where(a => listOfIds.Contains(a.Id))
                    .ToListAsync();
                uploaderNames = accounts.ToDictionary(a => a.Id, a => a.Ind?.GetIndTitle() ?? a.Login);
            }

            // Group per individual so each id reads an indexed slice rather than the full join
            var grouped = joined.ToLookup(j => j.IndId);
            foreach (var id in ids)
            {
                // Dedupe by attachment so the per individual total matches the visible page length
                var sorted = grouped[id]
                    .DistinctBy(j => j.Id)
                    .OrderByDescending(j => j.CreatedAt)
                    .ThenByDescending(j => j.Id)
                    .ToList();
                result[id] = new AttachmentsPageResultModel
                {
                    Enabled = true,
                    Total = sorted.Count,
                    Items = sorted.Skip(skipPerIndividual).Take(takePerIndividual)
                        .Select(j => new AttachmentInfoItemModel
                        {
                            Id = j.Id,
                            Title = j.Title,
                            Type = j.TypeRef == AttachmentType.Uri ? "link"
                                 : j.TypeRef == AttachmentType.Sharepoint ? "sharepoint"
                                 : "file",
                            FileType = j.TypeRef == AttachmentType.File ? GetFileType(j.Link) : null,
                            SizeBytes = j.TypeRef == AttachmentType.Uri || j.Size <= 0
                                ? (long?)null
                                : j.Size,
                            Url = j.TypeRef == AttachmentType.Uri ? j.Link : null,
                            UploadedBy = uploaderNames.GetValueOrDefault(j.CreatedBy) ?? "Unknown",
                            UploadedAt = j.CreatedAt
                        })
                        .ToList()
                };
            }
            return result;
        }

        private static string GetFileType(string fileName)
        {
            var extension = System.IO.Path.GetExtension(fileName);
            if (!string.IsNullOrEmpty(extension)) return extension.TrimStart('.').ToLowerInvariant();
            return null;
        }
    }
}
