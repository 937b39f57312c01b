/*
 * Manages attachment rows and their links to achievements and individuals: hyperlinks, achievement
 * images, document-store files and SharePoint items, plus download, delete and listing. Uploaded
 * data is split at the first ';' into a prefix and a payload, and the first seven characters of
 * the payload are dropped before it is used as base64 content. Document files pass through
 * DocumentStoreUpload.StoreThenSave as two delegates, one writing the external store and one
 * saving the database row. Create and update dispatch on AttachmentType and fall back to the
 * document store. Listing methods reduce requested ids to distinct positives; the single-list
 * methods then check visibility through Security.AchListQuery, while the batch methods rely on the
 * caller.
 */
using Attain.Contract;
using Attain.Module.AI.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Utility;
using Attain.Storage.Entities;
using Attain.Storage.RaptorDb.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Drawing;
using System.Drawing.Imaging;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IAttachmentsUtilityService), typeof(IUtilityService))]
    public class AttachmentsUtilityService : UtilityService, IAttachmentsUtilityService, IServiceWithCache
    {
        private readonly ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;

        /// <summary>
        /// Settings are read through the factory on each access, so SiteGuid reflects the
        /// provider's value at upload time.
        /// </summary>
        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();
        public AttachmentsUtilityService(CoreDependencies coreDependencies, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory) : base(coreDependencies)
        {
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
        }

        /// <summary>
        /// autoSave is false here, so the caller must call SaveChanges. parentAchId is null, which
        /// skips the permission check and leaves AchId 0 with only the Ach navigation set.
        /// </summary>
        public HyperlinkItemModel AddHyperlinkItem(CORAch parentAch, HyperlinkItemModel link)
        {
            return CreateHyperlinkItem(parentAch, null, link, false);
        }

        [LogBefore("create a hyperlink for #{parentAch.Id}{parentAchId}")]
        public HyperlinkItemModel CreateHyperlinkItem(CORAch parentAch, int? parentAchId, HyperlinkItemModel link, bool autoSave = true)
        {
            // The feature check runs before anything else, so a disabled account adds no rows.
            AccountContext.Service.ValidateFeature((int)BuiltInFeat.AttachmentHyperlinks);

            // Permission is checked only for a non-null, nonzero parentAchId; callers passing only
            // parentAch skip it.
            if (parentAchId != null && parentAchId != 0 && !Utility.Security.GetSecuritySettings(parentAchId.Value, "ach").CanEditAchievement)
            {
                throw new AttainException("Missing permission to update this achievement.");
            }

            link.Validate();

            // A hyperlink is an attachment with Size 0, an empty MIME type and TypeRef Link; the
            // title falls back to the URL when empty.
            var attachment = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = link.Url,
                Title = string.IsNullOrEmpty(link.Title) ? link.Url : link.Title,
                Size = 0,
                MimeType = string.Empty,
                TypeRef = AttachmentType.Link,
            };
            Db.Set<CORAttachment>().Add(attachment);

            // AchId is 0 when only the parent entity is given; the link then relies on the Ach
            // navigation.
            var achAtt = new CORAchToAttachment { AchId = parentAchId != null ? parentAchId.Value : 0, Ach = parentAch, Attachment = attachment, LinkTypeId = (int)AchieveAttachmentType.Feature };
            Db.Set<CORAchToAttachment>().Add(achAtt);

            if (autoSave)
            {
                Db.SaveChanges();
            }

            // CreatedAt is copied back into the incoming model, and ItemId is set only when an id
            // was passed.
            var result = attachment.ToHyperlinkModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy));
            link.CreatedAt = result.CreatedAt;
            if (parentAchId != null)
            {
                result.ItemId = parentAchId.Value;
            }
            return result;
        }

        public async Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink)
        { return await Task.FromResult(CreateHyperlinkForAchievement(achId, hyperlink)); }
        [LogBefore("create a hyperlink for achievement #{achId}")]
        public HyperlinkModel CreateHyperlinkForAchievement(int achId, HyperlinkModel hyperlink)
        {
            hyperlink.Validate();

            // SaveHyperlink saves first so the attachment id exists before the link row is built.
            var result = SaveHyperlink(hyperlink);
            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
            {
                AchId = achId,
                AttachmentId = result.Id, // id is set by the SaveHyperlink method above
                LinkTypeId = (int)AchieveAttachmentType.Feature
            });
            Db.SaveChanges();

            return result;
        }

        public async Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink)
        { return await Task.FromResult(CreateHyperlinkForIndividual(indId, hyperlink)); }
        [LogBefore("create hyperlink for individual #{indId}")]
        public HyperlinkModel CreateHyperlinkForIndividual(int indId, HyperlinkModel hyperlink)
        {
            hyperlink.Validate();
            // Only the attachment row is written here; no individual link row is added.
            return SaveHyperlink(hyperlink);
        }

        private HyperlinkModel SaveHyperlink(HyperlinkModel hyperlink)
        {
            var attachment = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = hyperlink.Url,
                Title = string.IsNullOrEmpty(hyperlink.Title) ? hyperlink.Url : hyperlink.Title,
                Size = 0,
                MimeType = string.Empty,
                TypeRef = AttachmentType.Link,
            };
            Db.Set<CORAttachment>().Add(attachment);
            Db.SaveChanges();

            var result = attachment.ToHyperlinkModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy));
            return result;
        }

        public async Task<AttachmentModel> CreateImageForAchievementAsync(int achId, AttachmentModel attachment)
        { return await Task.FromResult(CreateImageForAchievement(achId, attachment)); }

        [LogBefore("upload an image for achievement #{achId}")]
        public AttachmentModel CreateImageForAchievement(int achId, AttachmentModel attachment)
        {
            ArgumentNullException.ThrowIfNull(attachment);
            // Split(";", 2) yields at most two parts: the prefix before the first ';' and
            // everything after it.
            var data = attachment.Data?.Split(new[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException($"The image for achievement #{achId} is missing data.");
            var achievement = Db.Set<CORAch>().SingleOrDefault(a => a.Id == achId) ?? throw new AttainException($"Achievement #{achId} not found.");
            if (achievement is not null)
            {
                using MemoryStream st = new MemoryStream(Convert.FromBase64String(data[1].Remove(0, 7)));
                using var img = new Bitmap(st).BestFit(800, 232);
                using MemoryStream resizedImage = new MemoryStream();
                img.Save(resizedImage, ImageFormat.Jpeg);
                var imageBytes = resizedImage.ToArray();
                // An existing image row is overwritten in place; otherwise a new AchImage is
                // attached through the navigation and added.
                if (achievement.ImageId.HasValue)
                {
                    var image = achievement.Image ?? throw new AttainException($"No achievement image #{achievement.ImageId} for achievement #{achId}.");
                    // The stored filename takes its extension from the JPEG re-encode, so a Link
                    // of "photo.png" becomes "photo.jpg".
                    image.Filename = Path.ChangeExtension(attachment.Link, "jpg");
                    image.Size = imageBytes.Length;
                    image.Image = imageBytes;
                    image.MimeType = "data:image/jpeg";
                }
                else
                {
                    var newImage = new AchImage
                    {
                        Filename = Path.ChangeExtension(attachment.Link, "jpg"),
                        Size = imageBytes.Length,
                        Image = imageBytes,
                        MimeType = "data:image/jpeg",
                    };
                    achievement.Image = newImage;
                    Db.Set<AchImage>().Add(newImage);
                }
                Db.SaveChanges();
            }
            // The incoming model is returned as given; the resized bytes live only in the image
            // row.
            return attachment;
        }

        public async Task<AttachmentModel> GetDefaultAsync()
        { return await Task.FromResult(GetDefault()); }

        [LogBefore("get the default attachment")]
        public AttachmentModel GetDefault()
        {
            return new AttachmentModel();
        }

        public async Task<AttachmentModel> DownloadAsync(int id)
        { return await Task.FromResult(Download(id)); }
        [LogBefore("get the attachment to download")]
        public AttachmentModel Download(int id)
        {
            // An unknown id yields a null result, which also skips the warning below.
            var attachment = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            var result = attachment?.ToModel(d => Db.GetIndNameByAccId(d), useStore: true, Utility.DocumentStore);
            // Documents are stored on disk/blob, not in the database, so the stored content can
            // go missing while the attachment row and its reference stay in place. The model
            // still downloads, just empty — so flag it rather than serving a silent blank.
            if (result is { Data: null } && attachment.TypeRef == AttachmentType.Document)
            {
                Log.Warning($"Attachment #{id} has no content in the document store (document {attachment.DataRef}).");
            }
            return result;
        }

        public async Task<AttachmentModel> GetAsync(int id)
        { return await Task.FromResult(Get(id)); }

        [LogBefore("get the attachment #{id}")]
        public AttachmentModel Get(int id)
        {
            var attachment = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            // A missing row returns null rather than throwing, unlike Delete and Update.
            if (attachment == null) return null;
            return attachment.ToModel(d => Db.GetIndNameByAccId(d), true, Utility.DocumentStore);
        }

        public async Task<AttachmentModel> DeleteAsync(int id, string checksum)
        { return await Task.FromResult(Delete(id, checksum)); }

        [LogBefore("delete the attachment #{id}")]
        public AttachmentModel Delete(int id, string checksum)
        {
            var attachment = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            if (attachment == null)
            {
                Log.Error($"No attachment found in the database while deleting attachment with Id = {id}");
                throw new AttainException($"No attachment found in the database.");
            }

            var result = attachment?.ToModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy), useStore: true, Utility.DocumentStore);
            // The checksum covers id, title and creator joined by colons: id 12 with title "Plan"
            // and creator "X" hashes "12:Plan:X". Title and creator come from the model built just
            // above.
            var thisChecksum = Crc32.For($"{id}:{result?.Title}:{result?.CreatedBy}");
            // Tolerate the original client's checksum byte order (see Crc32.IsReverseValid).
            if (thisChecksum == checksum || Crc32.IsReverseValid(thisChecksum, checksum))
            {
                // Achievement links, individual links and the attachment row are all marked
                // deleted and go out in one SaveChanges.
                Db.Set<CORAchToAttachment>().Where(x=>x.AttachmentId==id).ToList()
                                            .ForEach(x => Db.Entry(x).State=EntityState.Deleted);
                Db.Set<CORIndToAttachment>().Where(x => x.AttachmentId == id).ToList()
                                            .ForEach(x => Db.Entry(x).State = EntityState.Deleted);
                Db.Entry(attachment).State = EntityState.Deleted;
                Db.SaveChanges();
            }
            else
            {
                // When neither checksum form matches, nothing is deleted.
                throw new ValidationException("The request to delete an attachment is not secured properly.");
            }
            return result;
        }

        public async Task<AttachmentExtensionModel> GetExtensionAsync(string id, string select)
        { return await Task.FromResult(GetExtension(id, select)); }

        [LogBefore("get the attachment extension data #{id}, select: '{select}'")]
        public AttachmentExtensionModel GetExtension(string id, string select)
        {
            // The id comparison is case-insensitive because both sides are lowercased. Only
            // "sites" or a GUID in select produce a result; anything else returns null.
            var thisId = id.ToLower();
            AttachmentExtensionModel attachments = null;
            var sharepoint = "SharePointAttachments".ToLower();
            if (thisId == sharepoint)
            {
                if (@select == "sites")
                {
                    //Use current account context name as filter if exists
                    var filter = AccountContext.Current?.Title?.Split(' ').LastOrDefault();
                    // A title of "North Region" gives the filter "Region", and a null context or
                    // title gives a null filter.
                    var sites = SharePointApiHelper.GetSites(filter, null);
                    attachments = new AttachmentExtensionModel { value = sites };
                }
                else if (Guid.TryParse(@select, out var siteId))
                {
                    // A GUID selects one site, and GetSites is called with no name filter.
                    var folders = SharePointApiHelper.GetSites(null, siteId);
                    attachments = new AttachmentExtensionModel { value = folders };
                }
            }

            return attachments;
        }

        public async Task<AttachmentModel> UpdateAsync(AttachmentModel attachment)
        { return await Task.FromResult(Update(attachment)); }

        [LogBefore("update attachment #{attachment.Id}")]
        public AttachmentModel Update(AttachmentModel attachment)
        {
            attachment.Validate();
            var corAtt = Db.Set<CORAttachment>().FirstOrDefault(x => x.Id == attachment.Id);
            if (corAtt == null)
            {
                Log.Error($"No attachment found in the database while updating attachment with Id = {attachment.Id}");
                throw new AttainException($"No attachment found in the database.");
            }
            // There are three paths. With no data and a changed title, only the title is saved.
            // With data present, the content is replaced through the type dispatch. With no data
            // and the same title, nothing is saved and the current row is returned.
            if (string.IsNullOrEmpty(attachment.Data) && !corAtt.Title.Equals(attachment.Title))
            {
                corAtt.Title = attachment.Title;
                Db.SaveChanges();
            }
            else if (!string.IsNullOrEmpty(attachment.Data))
            {
                corAtt = UpdateAttachment(attachment, corAtt);
            }
            return corAtt.ToModel(id => Db.GetIndNameByAccId(id), false, Utility.DocumentStore);            
        }

        public async Task<AttachmentModel> CreateAsync(AttachmentModel attachment)
        { return await Task.FromResult(attachment.ItemType == "ind" ? CreateForIndividual(attachment) : CreateForAchievement(attachment)); }

        [LogBefore("create an attachment for achievement #{attachment.ItemId}")]
        public AttachmentModel CreateForAchievement(AttachmentModel attachment)
        {
            attachment.Validate();            
            var result = CreateAttachment(attachment);

            // The link row is added only after CreateAttachment has saved the attachment, so its
            // id is available.
            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
            {
                AchId = attachment.ItemId,
                AttachmentId = result.Id, // id is set by the CreateAttachment method above
                LinkTypeId = (int)AchieveAttachmentType.Feature
            });
            Db.SaveChanges();

            return result;
        }

        [LogBefore("create an attachment for individual #{attachment.ItemId}")]
        public AttachmentModel CreateForIndividual(AttachmentModel attachment)
        {
            attachment.Validate();
            var result = CreateAttachment(attachment);

            // The individual link uses the same Feature link type as achievement links.
            Db.Set<CORIndToAttachment>().Add(new CORIndToAttachment
            {
                IndId = attachment.ItemId,
                AttachmentId = result.Id, // id is set by the CreateAttachment method above
                LinkTypeId = (int)AchieveAttachmentType.Feature
            });
            Db.SaveChanges();

            return result;
        }

        private CORAttachment UpdateDocumentStoreFile(AttachmentModel attachment, CORAttachment corAtt)
        {
            var data = attachment.Data?.Split(new[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");
            // content is the payload after its first seven characters. The full prefix in data[0]
            // is kept as the row's MimeType, while the store receives it minus five characters, so
            // "data:image/png" becomes "image/png".
            string content = data[1].Remove(0, 7);
            // updated is a detached copy that keeps the row's Id, DataRef and TypeRef, so the
            // store entry is written under the same DataRef key.
            var updated = new CORAttachment
            {
                Id = corAtt.Id,
                DataRef = corAtt.DataRef,
                Link = attachment.Link,
                Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title,
                Size = attachment.Size,
                MimeType = data[0],
                TypeRef = corAtt.TypeRef
            };
            // The store write and the row update are handed over as separate delegates; the
            // tracked row corAtt changes only inside commitToDb.
            DocumentStoreUpload.StoreThenSave(Log, NewUpload("update", updated, attachment, content),
                commitToStore: () =>
                {
                    Utility.DocumentStore.Add(updated.DataRef, new Attachment
                    {
                        Id = updated.DataRef,
                        Title = updated.Title,
                        Content = content,
                        Link = updated.Link,
                        MimeType = data[0].Remove(0, 5),
                        Site = AttainSettings.SiteGuid,
                        Size = updated.Size
                    });
                },
                commitToDb: () =>
                {
                    // Fields are copied from the detached copy into the tracked row so that only
                    // the database step changes it.
                    corAtt.Link = updated.Link;
                    corAtt.Title = updated.Title;
                    corAtt.Size = updated.Size;
                    corAtt.MimeType = updated.MimeType;
                    Db.SaveChanges();
                });
            return corAtt;
        }

        /// <summary>
        /// The upload descriptor carries the operation name, the row, the owning item type and id,
        /// the account and non-proxy account ids (null without a context) and the payload length.
        /// </summary>
        private DocumentStoreUpload.Upload NewUpload(string operation, CORAttachment row, AttachmentModel attachment, string content)
        {
            var actx = AccountContext.Current;
            return new DocumentStoreUpload.Upload(operation, row, attachment.ItemType, attachment.ItemId,
                                                  actx?.Id, actx?.NonProxyAccount?.Id, content.Length);
        }

        public async Task<AttachmentModel> CreateDocumentStoreFileAsync(AttachmentModel attachment)
        { return await Task.FromResult(CreateDocumentStoreFile(attachment)); }

        [LogBefore("upload an attachment to document store")]
        public AttachmentModel CreateDocumentStoreFile(AttachmentModel attachment)
        {
            attachment.Validate();
            var data = attachment.Data?.Split(new[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");
            string content = data[1].Remove(0, 7);
            // A fresh DataRef GUID is the key shared by the database row and its document-store
            // entry.
            var corAtt = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = attachment.Link,
                Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title,
                Size = attachment.Size,
                MimeType = data[0],
                TypeRef = AttachmentType.Document
            };
            DocumentStoreUpload.StoreThenSave(Log, NewUpload("create", corAtt, attachment, content),
                commitToStore: () =>
                {
                    Utility.DocumentStore.Add(corAtt.DataRef, new Attachment
                    {
                        Id = corAtt.DataRef,
                        Title = corAtt.Title,
                        Content = content,
                        Link = corAtt.Link,
                        MimeType = data[0].Remove(0, 5),
                        Site = AttainSettings.SiteGuid,
                        Size = corAtt.Size
                    });
                },
                commitToDb: () =>
                {
                    // The row is added only inside commitToDb, so a store write that does not
                    // complete leaves no attachment row from this call.
                    Db.Set<CORAttachment>().Add(corAtt);
                    Db.SaveChanges();
                });
            // The model is built from corAtt after StoreThenSave returns.
            return corAtt.ToModel(id => Db.GetIndNameByAccId(id), false, Utility.DocumentStore);
        }

        [LogBefore("update a SharePoint file attachment #{attachment.Id}")]
        public CORAttachment UpdateSharePointFile(AttachmentModel attachment, CORAttachment corAtt)
        {
            attachment.Validate();
            corAtt.Link = attachment.Link;
            corAtt.Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title;
            corAtt.Size = attachment.Size;
            // SharePoint items keep the whole Data string in MimeType, unsplit.
            corAtt.MimeType = attachment.Data;
            Db.SaveChanges();
            return corAtt;
        }

        [LogBefore("create a SharePoint file attachment")]
        public AttachmentModel CreateSharePointFile(AttachmentModel attachment)
        {
            attachment.Validate();
            var data = attachment.Data?.Split(new[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");
            // As in the update path, MimeType holds the raw Data string and TypeRef is SPO.
            var corAtt = Db.Set<CORAttachment>().Add(new CORAttachment
            {
                DataRef =  Guid.NewGuid(),
                Link = attachment.Link,
                Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title,
                Size = attachment.Size,
                MimeType = attachment.Data,
                TypeRef = AttachmentType.SPO
            });
            Db.SaveChanges();
            return corAtt.Entity.ToModel(id => Db.GetIndNameByAccId(id), false, Utility.DocumentStore);
        }

        private CORAttachment UpdateAttachment(AttachmentModel attachment, CORAttachment corAtt)
        {
            // Any type other than SPO, including unknown values, goes to the document store.
            switch (attachment.Type)
            {
                case AttachmentType.Document:
                    return UpdateDocumentStoreFile(attachment, corAtt);
                case AttachmentType.SPO:
                    return UpdateSharePointFile(attachment, corAtt);
                default:
                    return UpdateDocumentStoreFile(attachment, corAtt);
            }
        }

        /// <summary>
        /// Both dispatchers share the same rule, so an attachment created as one type is updated
        /// through the same branch.
        /// </summary>
        private AttachmentModel CreateAttachment(AttachmentModel attachment)
        {
            switch (attachment.Type)
            {
                case AttachmentType.Document:
                    return CreateDocumentStoreFile(attachment);
                case AttachmentType.SPO:
                    return CreateSharePointFile(attachment);
                default:
                    return CreateDocumentStoreFile(attachment);
            }
        }

        public IList<AchAttachmentListItemModel> GetForAchievements(int[] achIds)
        {
            // Split the input id list down to distinct positive ints capped at 100 entries
            var ids = (achIds ?? System.Array.Empty<int>()).Where(id => id > 0).Distinct().Take(100).ToArray();
            if (ids.Length == 0)
            {
                return new List<AchAttachmentListItemModel>();
            }

            // Widen the visibility filter through FilterUtility cache value objects so
            // IndividualStatusAccess clicks on the client match what the backend returns
            var filter = new FilterModel
            {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = Utility.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = ids
            };

            // Check which of those ids the caller can actually see right now
            var accessibleAchs = Utility.Security.AchListQuery(out _, filter, 0, int.MaxValue).ToList();
            // When none of the requested achievements is visible, the result is empty before any
            // attachment query runs.
            if (accessibleAchs.Count == 0)
            {
                return new List<AchAttachmentListItemModel>();
            }

            // Skip the per achievement lookup for ids the caller cannot see
            var titlesByAchId = accessibleAchs.ToDictionary(a => a.Id, a => a.Title);
            var accessibleIds = titlesByAchId.Keys.ToArray();
            // Only Document and SPO attachments are listed, so hyperlinks are excluded. An
            // attachment linked to two visible achievements appears once per link, and sorting by
            // achievement title and then attachment title runs in memory after ToList.
            var result = Db.Set<CORAchToAttachment>().AsNoTracking()
                                                     .Where(x => accessibleIds.Contains(x.AchId)
                                                                 && (x.Attachment.TypeRef == AttachmentType.Document
                                                                     || x.Attachment.TypeRef == AttachmentType.SPO))
                                                     .Include(x => x.Attachment)
                                                     .ToList()
                                                     .Select(x => new AchAttachmentListItemModel
                                                     {
                                                         Id = x.Attachment.Id,
                                                         Title = x.Attachment.Title,
                                                         Link = x.Attachment.Link,
                                                         AchId = x.AchId,
                                                         AchTitle = titlesByAchId.GetValueOrDefault(x.AchId)
                                                     })
                                                     .OrderBy(x => x.AchTitle)
                                                     .ThenBy(x => x.Title)
                                                     .ToList();
            return result;
        }

        [LogBefore("get achievement attachments batch")]
        public async Task<IReadOnlyDictionary<int, AttachmentsPageResultModel>> GetAchievementAttachmentsBatchAsync(int[] achIds, int takePerAchievement, int skipPerAchievement)
        {
            var result = new Dictionary<int, AttachmentsPageResultModel>();
            // Unlike GetForAchievements, there is no cap on the number of ids here.
            var ids = (achIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            if (ids.Length == 0) return result;
            // Out-of-range paging is clamped: skip -3 becomes 0 and take 0 becomes 1.
            if (skipPerAchievement < 0) skipPerAchievement = 0;
            if (takePerAchievement < 1) takePerAchievement = 1;

            // Without the feature, each requested id still gets an entry, marked Enabled false
            // with no items.
            if (!AccountContext.Service.HasFeature((int)BuiltInFeat.AchAttachments))
            {
                Log.Warning("Account does not have access to the Achievement Attachments feature in AttachmentsUtilityService.GetAchievementAttachmentsBatchAsync.");
                foreach (var id in ids) result[id] = new AttachmentsPageResultModel { Enabled = false };
                return result;
            }

            var db = Db;
            // Manual join on AttachmentId rather than an EF Include so the translated SQL is
            // predictably selective. The caller can already see each achievement there,
            // so visibility filtering is skipped.
            var listedTypes = new[] { AttachmentType.Document, AttachmentType.SPO, AttachmentType.Link };
            // Hyperlinks are listed here along with documents and SharePoint items.
            var joined = await db.Set<CORAchToAttachment>().AsNoTracking()
                .Join(db.Set<CORAttachment>().AsNoTracking(),
                      link => link.AttachmentId,
                      att => att.Id,
                      (link, att) => new { link, att })
                .Where(x => ids.Contains(x.link.AchId) && listedTypes.Contains(x.att.TypeRef))
                .Select(x => new
                {
                    x.link.AchId,
                    Id = x.att.Id,
                    Title = x.att.Title,
                    Link = x.att.Link,
                    Size = x.att.Size,
                    TypeRef = x.att.TypeRef,
                    CreatedBy = x.att.CreatedBy,
                    CreatedAt = x.att.CreatedAt
                })
                .ToListAsync();

            // With no matching rows, every requested id gets an enabled, empty page with Total 0.
            if (joined.Count == 0)
            {
                foreach (var id in ids) result[id] = new AttachmentsPageResultModel { Enabled = true, Total = 0, Items = new List<AttachmentInfoItemModel>() };
                return result;
            }

            // Cache the modifying account name per account id so multiple attachments owned
            // by the same account do not re-hit the DB
            var listOfIds = joined.Select(j => j.CreatedBy).Distinct().ToList();
            var uploaderNames = new Dictionary<int, string?>();
            if (listOfIds.Count > 0)
            {
                var accounts = await db.Set<CORAccount>()
                    .AsNoTracking()
                    .Include(a => a.Ind)
                    .Where(a => listOfIds.Contains(a.Id))
                    .ToListAsync();
                // The uploader name falls back to the account's Login when it has no linked
                // individual.
                uploaderNames = accounts.ToDictionary(a => a.Id, a => a.Ind?.GetIndTitle() ?? a.Login);
            }

            // Group per achievement so each id reads an indexed slice rather than the full join
            var grouped = joined.ToLookup(j => j.AchId);
            foreach (var id in ids)
            {
                // Dedupe by attachment so the per achievement total matches the visible page length
                var sorted = grouped[id]
                    .DistinctBy(j => j.Id)
                    .OrderByDescending(j => j.CreatedAt)
                    .ThenByDescending(j => j.Id)
                    .ToList();
                // Total is counted before paging: seven attachments with skip 5 and take 5 give
                // Total 7 and two items. Type is "link", "sharepoint" or "file". SizeBytes is null
                // for links and non-positive sizes, Url is set only for links, and a missing
                // uploader shows as "Unknown".
                result[id] = new AttachmentsPageResultModel
                {
                    Enabled = true,
                    Total = sorted.Count,
                    Items = sorted.Skip(skipPerAchievement).Take(takePerAchievement)
                        .Select(j => new AttachmentInfoItemModel
                        {
                            Id = j.Id,
                            Title = j.Title,
                            Type = j.TypeRef == AttachmentType.Link ? "link"
                                 : j.TypeRef == AttachmentType.SPO ? "sharepoint"
                                 : "file",
                            FileType = j.TypeRef == AttachmentType.Document ? GetFileType(j.Link) : null,
                            SizeBytes = j.TypeRef == AttachmentType.Link || j.Size <= 0
                                ? (long?)null
                                : j.Size,
                            Url = j.TypeRef == AttachmentType.Link ? j.Link : null,
                            UploadedBy = uploaderNames.GetValueOrDefault(j.CreatedBy) ?? "Unknown",
                            UploadedAt = j.CreatedAt,
                            Source = "achievement"
                        })
                        .ToList()
                };
            }
            return result;
        }

        [LogBefore("get individual attachments batch")]
        public async Task<IReadOnlyDictionary<int, AttachmentsPageResultModel>> GetIndividualAttachmentsBatchAsync(int[] indIds, int takePerIndividual, int skipPerIndividual)
        {
            var result = new Dictionary<int, AttachmentsPageResultModel>();
            var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
            // The same id filtering and clamping as the achievement batch applies here.
            if (ids.Length == 0) return result;
            if (skipPerIndividual < 0) skipPerIndividual = 0;
            if (takePerIndividual < 1) takePerIndividual = 1;

            // Without the individual attachments feature, each id gets a disabled entry.
            if (!AccountContext.Service.HasFeature((int)BuiltInFeat.IndAttachments))
            {
                Log.Warning("Account does not have access to the Individual Attachments feature in AttachmentsUtilityService.GetIndividualAttachmentsBatchAsync.");
                foreach (var id in ids) result[id] = new AttachmentsPageResultModel { Enabled = false };
                return result;
            }

            var db = Db;
            // Manual join shape mirrors GetAchievementAttachmentsBatchAsync but on Ind to Attachment
            var listedTypes = new[] { AttachmentType.Document, AttachmentType.SPO, AttachmentType.Link };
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

            // Cache the modifying account name per account id so multiple attachments owned
            // by the same account do not re-hit the DB
            var uploaderNames = new Dictionary<int, string>();
            // Names are loaded only when rows exist; an empty join still gives each id an enabled
            // empty page through the loop below.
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
                // The mapping matches the achievement batch except that Source is not set.
                result[id] = new AttachmentsPageResultModel
                {
                    Enabled = true,
                    Total = sorted.Count,
                    Items = sorted.Skip(skipPerIndividual).Take(takePerIndividual)
                        .Select(j => new AttachmentInfoItemModel
                        {
                            Id = j.Id,
                            Title = j.Title,
                            Type = j.TypeRef == AttachmentType.Link ? "link"
                                 : j.TypeRef == AttachmentType.SPO ? "sharepoint"
                                 : "file",
                            FileType = j.TypeRef == AttachmentType.Document ? GetFileType(j.Link) : null,
                            SizeBytes = j.TypeRef == AttachmentType.Link || j.Size <= 0
                                ? (long?)null
                                : j.Size,
                            Url = j.TypeRef == AttachmentType.Link ? j.Link : null,
                            UploadedBy = uploaderNames.GetValueOrDefault(j.CreatedBy) ?? "Unknown",
                            UploadedAt = j.CreatedAt
                        })
                        .ToList()
                };
            }
            return result;
        }

        /// <summary>
        /// "Report.PDF" gives "pdf", and a name with no extension gives null.
        /// </summary>
        private static string GetFileType(string fileName)
        {
            var extension = System.IO.Path.GetExtension(fileName);
            if (!string.IsNullOrEmpty(extension)) return extension.TrimStart('.').ToLowerInvariant();
            return null;
        }

        public IList<AttachmentModel> GetForGrounding(int[] attachmentIds)
        {
            // Distinct positive ids only, and hard-capped at 5 entries per call
            var requestedIds = (attachmentIds ?? System.Array.Empty<int>()).Where(id => id > 0).Distinct().Take(5).ToArray();
            if (requestedIds.Length == 0)
            {
                return new List<AttachmentModel>();
            }

            // Rows that link the requested attachments to any achievement
            var links = Db.Set<CORAchToAttachment>().AsNoTracking()
                          .Where(x => requestedIds.Contains(x.AttachmentId))
                          .Include(x => x.Attachment)
                          .ToList();
            if (links.Count == 0)
            {
                return new List<AttachmentModel>();
            }

            // Widen the filter through FilterUtility cache value objects so
            // IndividualStatusAccess clicks on the client match what the backend returns
            var filter = new FilterModel
            {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = Utility.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = links.Select(x => x.AchId).Distinct().ToArray()
            };
            // An attachment is kept when at least one achievement linking to it is visible to the
            // caller.
            var accessibleAchIds = Utility.Security.AchListQuery(out _, filter, 0, int.MaxValue).Select(a => a.Id).ToHashSet();

            // One model per attachment, however many accessible achievements link to it
            var result = new List<AttachmentModel>();
            foreach (var attachment in links.Where(x => accessibleAchIds.Contains(x.AchId) && x.Attachment != null)
                                            .Select(x => x.Attachment!)
                                            .DistinctBy(a => a.Id))
            {
                try
                {
                    // The name resolver returns null. A DocumentStoreException leaves that
                    // attachment out and the rest are still returned; other exceptions propagate.
                    result.Add(attachment.ToModel(_ => null, useStore: true, Utility.DocumentStore));
                }
                catch (DocumentStoreException ex)
                {
                    Log.Warning(ex, $"Attachment #{attachment.Id} left out of chat grounding : the document store is unavailable.");
                }
            }
            return result;
        }
    }
}
