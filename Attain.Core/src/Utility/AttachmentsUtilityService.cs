using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Attain.Storage.RaptorDb.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ImageMagick;

namespace Attain.Core.Utility
{

    [ServiceExportAttribute(typeof(IAttachmentsUtilityService), typeof(IUtilityService))]
    public partial class AttachmentsUtilityService : UtilityService, IAttachmentsUtilityService
    {
        private ExportFactory<IAttainSettingsProvider> _attainSettingsProviderFactory;
        private AttainSettings AttainSettings => _attainSettingsProviderFactory.Value.Get();
        public AttachmentsUtilityService(CoreDependencies coreDependencies, ExportFactory<IAttainSettingsProvider> attainSettingsProviderFactory) : base(coreDependencies)
        {
            _attainSettingsProviderFactory = attainSettingsProviderFactory;
        }

        /// <summary>
        /// Add a hyperlink item to an achievement.
        /// </summary>
        /// <param name="parentAch">The achievement.</param>
        /// <param name="link">The hyperlink item model.</param>
        /// <returns>The updated hyperlink item model.</returns>
        public HyperlinkItemModel AddHyperlinkItem(CORAch parentAch, HyperlinkItemModel link)
        {
            return CreateHyperlinkItem(parentAch, null, link, false);
        }

        /// <summary>
        /// Create a hyperlink item.
        /// </summary>
        /// <param name="parentAch">A parent achievement, if available.</param>
        /// <param name="parentAchId">An achievement identifier, if available. If no <paramref name="parentAch"/> is set, this value will be replace with the matching <see cref="CORAch"/> object.</param>
        /// <param name="link">The hyperlink model input.</param>
        /// <param name="autoSave">Indicates if the database changes should be saved.</param>
        /// <returns>The new hyperlink model.</returns>
        [LogBefore("create a hyperlink for #{parentAch.Id}{parentAchId}")]
        public HyperlinkItemModel CreateHyperlinkItem(CORAch parentAch, int? parentAchId, HyperlinkItemModel link, bool autoSave = true)
        {
            // security check
            AccountContext.Service.ValidateFeature((int)FeatureType.HyperlinksAddEnabled);
            if (parentAchId.HasValue && parentAchId.Value != 0 && !Utility.Security.GetSecuritySettings(parentAchId.Value, "ach").CanEditAchievement)
            {
                throw new AttainException("Missing permission to update this achievement.");
            }

            link.Validate();
            var corAtt = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = link.Url,
                Title = string.IsNullOrEmpty(link.Title) ? link.Url : link.Title,
                Size = 0,
                MimeType = string.Empty,
                TypeRef = AttachmentType.Uri
            };

            Db.Set<CORAttachment>().Add(corAtt);

            var newAchAtt = new CORAchToAttachment
            {
                AchId = parentAchId == null ? 0 : parentAchId.Value,
                Ach = parentAch,
                Attachment = corAtt,
                LinkTypeId = 1
            };
            Db.Set<CORAchToAttachment>().Add(newAchAtt);
            if (autoSave)
            {
                Db.SaveChanges();
            }
            var output = corAtt.ToHyperlinkModel((modifiedBy) => Db.GetIndNameByAccId(modifiedBy));
            link.CreatedAt = output.CreatedAt;
            if (parentAchId != null)
            {
                output.ItemId = (int)parentAchId;
            }
            return output;
        }

        /// <summary>
        /// Update a hyperlink item.
        /// </summary>
        /// <param name="link">The hyperlink to update.</param>
        /// <param name="autoSave">Indicates if the changes need to be saved.</param>
        /// <returns>The updated hyperlink item model.</returns>
        [LogBefore("update hyperlink #{link.Id}")]
        public HyperlinkItemModel UpdateHyperlinkItem(HyperlinkItemModel link, bool autoSave = true)
        {
            var oldLink = Db.Set<CORAttachment>().SingleOrDefault(l => l.Id == link.Id)
                ?? throw new AttainException($"Hyperlink #{link.Id} not found.");
            if (oldLink != null)
            {
                oldLink.Title = link.Title;
                oldLink.Link = link.Url;
                Db.Set<CORAttachment>().Update(oldLink);
                if (autoSave)
                {
                    Db.SaveChanges();
                }
            }
            return oldLink.ToHyperlinkItemModel(modifiedBy => Db.GetIndNameByAccId(modifiedBy));
        }

        /// <summary>
        /// Create a hyperlink for an achievement.
        /// </summary>
        /// <param name="achId">An achievement identifier.</param>
        /// <param name="hyperlink">The hyperlink to add.</param>
        /// <returns>The updated hyperlink.</returns>
        public async Task<HyperlinkModel> CreateHyperlinkForAchievementAsync(int achId, HyperlinkModel hyperlink)
        {
            return await Task.FromResult(CreateHyperlinkForAchievement(achId, hyperlink));
        }

        /// <summary>
        /// Create a hyperlink for an achievement.
        /// </summary>
        /// <param name="achId">An achievement identifier.</param>
        /// <param name="hyperlink">The hyperlink to add.</param>
        /// <returns>The updated hyperlink.</returns>
        [LogBefore("create a hyperlink for achievement #{achId}")]
        public HyperlinkModel CreateHyperlinkForAchievement(int achId, HyperlinkModel hyperlink)
        {
            hyperlink.Validate();
            var newHyperlink = SaveHyperlink(hyperlink);
            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
            {
                AchId = achId,
                AttachmentId = newHyperlink.Id,
                LinkTypeId = 1
            });
            Db.SaveChanges();
            return newHyperlink;
        }

        /// <summary>
        /// Create a hyperlink for an individual.
        /// </summary>
        /// <param name="indId">An individual identifier.</param>
        /// <param name="hyperlink">The hyperlink to add.</param>
        /// <returns>The updated hyperlink.</returns>
        public async Task<HyperlinkModel> CreateHyperlinkForIndividualAsync(int indId, HyperlinkModel hyperlink)
        {
            return await Task.FromResult(CreateHyperlinkForIndividual(indId, hyperlink));
        }

        /// <summary>
        /// Create a hyperlink for an individual.
        /// </summary>
        /// <param name="indId">An individual identifier.</param>
        /// <param name="hyperlink">The hyperlink to add.</param>
        /// <returns>The updated hyperlink.</returns>
        [LogBefore("create hyperlink for individual #{indId}")]
        public HyperlinkModel CreateHyperlinkForIndividual(int indId, HyperlinkModel hyperlink)
        {
            hyperlink.Validate();
            var newHyperlink = SaveHyperlink(hyperlink);
            Db.Set<CORIndToAttachment>().Add(new CORIndToAttachment
            {
                IndId = indId,
                AttachmentId = newHyperlink.Id,
                LinkTypeId = 1
            });
            Db.SaveChanges();
            return newHyperlink;
        }

        private HyperlinkModel SaveHyperlink(HyperlinkModel hyperlink)
        {
            var corAtt = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = hyperlink.Url,
                Title = string.IsNullOrEmpty(hyperlink.Title) ? hyperlink.Url : hyperlink.Title,
                Size = 0,
                MimeType = string.Empty,
                TypeRef = AttachmentType.Uri
            };

            Db.Set<CORAttachment>().Add(corAtt);
            Db.SaveChanges();
            return corAtt.ToHyperlinkModel((modifiedBy) => Db.GetIndNameByAccId(modifiedBy));
        }

        /// <summary>
        /// Save an image for an achievement.
        /// </summary>
        /// <param name="achId">Achievement Identifier</param>
        /// <param name="attachment">Input image attachment</param>
        /// <returns>Attachment model of the uploaded image</returns>
        public async Task<AttachmentModel> CreateImageForAchievementAsync(int achId, AttachmentModel attachment)
        {
            return await Task.FromResult(CreateImageForAchievement(achId, attachment));
        }

        /// <summary>
        /// Update an image for an achievement.
        /// </summary>
        /// <param name="achId">Achievement Identifier</param>
        /// <param name="attachment">Input image</param>
        /// <returns>Updated attachment model of the achievement image</returns>
        [LogBefore("upload an image for achievement #{achId}")]
        public AttachmentModel CreateImageForAchievement(int achId, AttachmentModel attachment)
        {
            ArgumentNullException.ThrowIfNull(attachment, nameof(attachment));
            var dataPieces = attachment.Data?.Split(new string[] { ";" }, 2, StringSplitOptions.None)
                ?? throw new AttainException($"The image for achievement #{achId} is missing data.");

            var achievement = Db.Set<CORAch>().Include(a => a.Image).SingleOrDefault(a => a.Id == achId) ?? throw new AttainException($"Achievement #{achId} not found.");

            if (achievement is not null)
            {
                using var ms = new MemoryStream(Convert.FromBase64String(dataPieces[1].Remove(0, 7)));
                using var image = new MagickImage(ms);
                image.Resize(new MagickGeometry(800, 232)); // System.Drawing's Bitmap does not run on Linux: fit inside 800x232, keeping the aspect ratio
                using var m = new MemoryStream();
                image.Write(m, MagickFormat.Jpeg);
                var img = m.ToArray();

                if (achievement.ImageId is not null)
                {
                    var achImage = achievement.Image ?? throw new AttainException($"No achievement image #{achievement.ImageId} for achievement #{achId}.");
                    achImage.Filename = Path.ChangeExtension(attachment.Link, "jpg");
                    achImage.Size = img.Length;
                    achImage.Image = img;
                    achImage.MimeType = "data:image/jpeg";
                }
                else
                {
                    var achImage = new AchImage
                    {
                        Filename = Path.ChangeExtension(attachment.Link, "jpg"),
                        Size = img.Length,
                        Image = img,
                        MimeType = "data:image/jpeg"
                    };
                    achievement.Image = achImage;
                    Db.Set<AchImage>().Add(achImage);
                }
                Db.SaveChanges();
            }

            return attachment;
        }

        /// <summary>
        /// Get the default attachment.
        /// </summary>
        /// <returns>A default attachment model.</returns>
        public async Task<AttachmentModel> GetDefaultAsync()
        {
            return await Task.FromResult(GetDefault());
        }

        /// <summary>
        /// Gets the default attachment.
        /// </summary>
        /// <returns>The default attachment.</returns>
        [LogBefore("get the default attachment")]
        public AttachmentModel GetDefault()
        {
            return new AttachmentModel();
        }

        /// <summary>
        /// Download the attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <returns>The attachment.</returns>
        public async Task<AttachmentModel?> DownloadAsync(int id)
        {
            return await Task.FromResult(Download(id));
        }

        /// <summary>
        /// Download the attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <returns>The attachment.</returns>
        [LogBefore("get the attachment to download")]
        public AttachmentModel? Download(int id)
        {
            var entity = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            return entity is null ? null : entity.ToModel(b => Db.GetIndNameByAccId(b), withData: true, Utility.DocumentStore);
        }

        /// <summary>
        /// Get the attachment metadata.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <returns>The attachment metadata.</returns>
        public async Task<AttachmentModel?> GetAsync(int id)
        {
            return await Task.FromResult(Get(id));
        }

        /// <summary>
        /// Get the attachment metadata.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <returns>The attachment metadata.</returns>
        [LogBefore("get the attachment #{id}")]
        public AttachmentModel? Get(int id)
        {
            var entity = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            return entity is null ? null : entity.ToModel(b => Db.GetIndNameByAccId(b), withData: true, Utility.DocumentStore);
        }

        /// <summary>
        /// Delete the attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <param name="checksum">Client side calculated checksum.</param>
        /// <returns>The deleted attachment.</returns>
        public async Task<AttachmentModel?> DeleteAsync(int id, string checksum)
        {
            return await Task.FromResult(Delete(id, checksum));
        }

        /// <summary>
        /// Delete the attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <param name="checksum">Client side calculated checksum.</param>
        /// <returns>The deleted attachment.</returns>
        [LogBefore("delete the attachment #{id}")]
        public AttachmentModel? Delete(int id, string checksum)
        {
            // Check if the attachment exists.
            var entity = Db.Set<CORAttachment>().FirstOrDefault(a => a.Id == id);
            if (entity is null)
            {
                Log.Error($"No attachment found in the database while deleting attachment with Id = {id}");
                throw new AttainException("No attachment found in the database.");
            }
            var attachment = entity?.ToModel(b => Db.GetIndNameByAccId(b), withData: true, Utility.DocumentStore);

            // Validate checksum.
            var serverChecksum = Crc32.For($"{id}:{attachment?.Title}:{attachment?.CreatedBy}");
            if (serverChecksum == checksum || Crc32.IsReverseValid(serverChecksum, checksum))
            {
                // Remove achievements linked to the attachment.
                Db.Set<CORAchToAttachment>().Where(x => x.AttachmentId == id).ToList().ForEach(x => Db.Entry(x).State = EntityState.Deleted);
                // Remove individuals linked to the attachment.
                Db.Set<CORIndToAttachment>().Where(x => x.AttachmentId == id).ToList().ForEach(x => Db.Entry(x).State = EntityState.Deleted);
                // Remove the attachment.
                Db.Entry(entity).State = EntityState.Deleted;
                Db.SaveChanges();
            }
            else
            {
                throw new ValidationException("The request to delete an attachment is not secured properly.");
            }

            return attachment;
        }

        /// <summary>
        /// Get an extended attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <param name="select">Data to select.</param>
        /// <returns>The extended attachment data.</returns>
        public async Task<AttachmentExtensionModel?> GetExtensionAsync(string id, string select)
        {
            return await Task.FromResult(GetExtension(id, select));
        }

        /// <summary>
        /// Get an extended attachment.
        /// </summary>
        /// <param name="id">The attachment identifier.</param>
        /// <param name="select">Data to select.</param>
        /// <returns>The extended attachment data.</returns>
        [LogBefore("get the attachment extension data #{id}, select: '{select}'")]
        public AttachmentExtensionModel? GetExtension(string id, string select)
        {

            if (id.ToLower() == "SharePointAttachments".ToLower())
            {
                if (select == "sites")
                {
                    var result = SharePointApiHelper.GetSites(AccountContext.Current?.Title?.Split(' ').LastOrDefault(), null);
                    return new AttachmentExtensionModel { value = result };
                }
                else if (Guid.TryParse(select, out var siteId))
                {
                    var result = SharePointApiHelper.GetSites(null, siteId);
                    return new AttachmentExtensionModel { value = result };
                }
            }

            return null;
        }

        /// <summary>
        /// Update the attachment.
        /// </summary>
        /// <param name="attachment">The attachment that tells us what to update.</param>
        /// <returns>The updated attachment.</returns>
        public async Task<AttachmentModel> UpdateAsync(AttachmentModel attachment)
        {
            return await Task.FromResult(Update(attachment));
        }

        /// <summary>
        /// Update the attachment.
        /// </summary>
        /// <param name="attachment">The attachment that tells us what to update.</param>
        /// <returns>The updated attachment.</returns>
        [LogBefore("update attachment #{attachment.Id}")]
        public AttachmentModel Update(AttachmentModel attachment)
        {
            attachment.Validate();
            var corAtt = Db.Set<CORAttachment>().FirstOrDefault(x => x.Id == attachment.Id);
            if (corAtt is null)
            {
                Log.Error($"No attachment found in the database while updating attachment with Id = {attachment.Id}");
                throw new AttainException("No attachment found in the database.");
            }

            // Update title only for hyperlink, announcement or other attachment.
            if (string.IsNullOrEmpty(attachment.Data) && !corAtt.Title.Equals(attachment.Title))
            {
                corAtt.Title = attachment.Title;
                Db.SaveChanges();
            }
            // For downloadable attachments - where attachment is not stored in the database, but in DocumentStore.
            else if (!string.IsNullOrEmpty(attachment.Data))
            {
                corAtt = UpdateAttachment(attachment, corAtt);
            }

            return corAtt.ToModel(id => Db.GetIndNameByAccId(id), withData: false, Utility.DocumentStore);
        }

        /// <summary>
        /// Create a new attachment.
        /// </summary>
        /// <param name="attachment">The to-be attachment.</param>
        /// <returns>The attachment.</returns>
        public async Task<AttachmentModel> CreateAsync(AttachmentModel attachment)
        {
            return await Task.FromResult(attachment.ItemType == "ind" ? CreateForIndividual(attachment) : CreateForAchievement(attachment));
        }

        /// <summary>
        /// Create an attachment for achievement.
        /// </summary>
        /// <param name="attachment">The attachment to create.</param>
        /// <returns>The newly created attachment.</returns>
        [LogBefore("create an attachment for achievement #{attachment.ItemId}")]
        public AttachmentModel CreateForAchievement(AttachmentModel attachment)
        {
            // Basic validations.
            attachment.Validate();

            // Create an attachment.
            var newAchAttModel = CreateAttachment(attachment);

            Db.Set<CORAchToAttachment>().Add(new CORAchToAttachment
            {
                AchId = attachment.ItemId,
                AttachmentId = newAchAttModel.Id,
                LinkTypeId = 1
            });
            Db.SaveChanges();
            return newAchAttModel;
        }

        /// <summary>
        /// Create an attachment for individual.
        /// </summary>
        /// <param name="attachment">The attachment to create.</param>
        /// <returns>The newly created attachment.</returns>
        [LogBefore("create an attachment for individual #{attachment.ItemId}")]
        public AttachmentModel CreateForIndividual(AttachmentModel attachment)
        {
            // Basic validations.
            attachment.Validate();

            // Create an attachment.
            var newIndAttModel = CreateAttachment(attachment);

            Db.Set<CORIndToAttachment>().Add(new CORIndToAttachment
            {
                IndId = attachment.ItemId,
                AttachmentId = newIndAttModel.Id,
                LinkTypeId = 1
            });
            Db.SaveChanges();
            return newIndAttModel;
        }

        /// <summary>
        /// Update a file uploaded from Document Store.
        /// </summary>
        /// <param name="attachment">The attachment to update.</param>
        /// <param name="corAtt">The existing attachment.</param>
        /// <returns>The attachment entity of the updated attachment.</returns>
        private CORAttachment UpdateDocumentStoreFile(AttachmentModel attachment, CORAttachment corAtt)
        {
            // Extract the data such as mime type and content pieces.
            var dataPieces = attachment.Data?.Split(new string[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");

            // Update the attachment.
            corAtt.Link = attachment.Link;
            corAtt.Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title;
            corAtt.Size = attachment.Size;
            corAtt.MimeType = dataPieces[0];
            Db.SaveChanges();

            // Update the document store.
            Utility.DocumentStore.Add(corAtt.DataRef, new Attachment
            {
                Id = corAtt.DataRef,
                Title = corAtt.Title,
                Content = dataPieces[1].Remove(0, 7),
                Link = corAtt.Link,
                MimeType = dataPieces[0].Remove(0, 5),//data:application/pdf
                Site = AttainSettings.SiteGuid,
                Size = corAtt.Size
            });

            return corAtt;
        }

        /// <summary>
        /// Create a new attachment in the database and store the file to document store.
        /// </summary>
        /// <param name="attachment">An attachment to create.</param>
        /// <returns>The wrapper for a new attachment.</returns>
        public async Task<AttachmentModel> CreateDocumentStoreFileAsync(AttachmentModel attachment)
        {
            return await Task.FromResult(CreateDocumentStoreFile(attachment));
        }

        /// <summary>
        /// Create a new attachment in the database and store the file to document store.
        /// </summary>
        /// <param name="attachment">An attachment to create.</param>
        /// <returns>The wrapper for a new attachment.</returns>
        [LogBefore("upload an attachment to document store")]
        public AttachmentModel CreateDocumentStoreFile(AttachmentModel attachment)
        {
            // Basic validations.
            attachment.Validate();

            // Extract the data such as mime type and content pieces.
            var dataPieces = attachment.Data?.Split(new string[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");

            // First add entry in the database.
            var corAtt = new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = attachment.Link,
                Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title,
                Size = attachment.Size,
                MimeType = dataPieces[0],
                TypeRef = AttachmentType.File
            };

            Db.Set<CORAttachment>().Add(corAtt);
            Db.SaveChanges();

            // Then, save the file in document store.
            Utility.DocumentStore.Add(corAtt.DataRef, new Attachment
            {
                Id = corAtt.DataRef,
                Title = corAtt.Title,
                Content = dataPieces[1].Remove(0, 7),
                Link = corAtt.Link,
                MimeType = dataPieces[0].Remove(0, 5),//data:application/pdf
                Site = AttainSettings.SiteGuid,
                Size = corAtt.Size
            });

            return corAtt.ToModel(id => Db.GetIndNameByAccId(id), withData: false, Utility.DocumentStore);
        }

        /// <summary>
        /// Update a SharePoint file attachment.
        /// </summary>
        /// <param name="attachment">The to-be updated link.</param>
        /// <param name="corAtt">The existing attachment.</param>
        /// <returns>The updated link.</returns>
        [LogBefore("update a SharePoint file attachment #{attachment.Id}")]
        public CORAttachment UpdateSharePointFile(AttachmentModel attachment, CORAttachment corAtt)
        {
            // Basic validations.
            attachment.Validate();

            // Update the attachment.
            corAtt.Link = attachment.Link;
            corAtt.Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title;
            corAtt.Size = attachment.Size;
            corAtt.MimeType = attachment.Data;
            Db.SaveChanges();

            return corAtt;
        }

        /// <summary>
        /// Create a new sharepoint file attachment.
        /// </summary>
        /// <param name="attachment">A attachment to create.</param>
        /// <returns>The wrapper for a new attachment.</returns>
        [LogBefore("create a SharePoint file attachment")]
        public AttachmentModel CreateSharePointFile(AttachmentModel attachment)
        {
            // Basic validations.
            attachment.Validate();

            // Extract the data.
            var dataPieces = attachment.Data?.Split(new string[] { ";" }, 2, StringSplitOptions.None) ?? throw new AttainException("Attachment data cannot be null.");

            // First add entry in the database.
            var entity = Db.Set<CORAttachment>().Add(new CORAttachment
            {
                DataRef = Guid.NewGuid(),
                Link = attachment.Link,
                Title = string.IsNullOrEmpty(attachment.Title) ? attachment.Link : attachment.Title,
                Size = attachment.Size,
                MimeType = attachment.Data,
                TypeRef = AttachmentType.Sharepoint
            });
            Db.SaveChanges();

            return entity.Entity.ToModel(id => Db.GetIndNameByAccId(id), withData: false, Utility.DocumentStore);
        }

        /// <summary>
        /// Update the attachment.
        /// </summary>
        /// <param name="attachment">The attachment that tells us what to update.</param>
        /// <param name="corAtt">The existing attachment that tells us what to update.</param>
        /// <returns>The wrapper for the updated attachment.</returns>
        private CORAttachment UpdateAttachment(AttachmentModel attachment, CORAttachment corAtt)
        {
            switch (attachment.Type)
            {
                case AttachmentType.File:
                    return UpdateDocumentStoreFile(attachment, corAtt);
                case AttachmentType.Sharepoint:
                    return UpdateSharePointFile(attachment, corAtt);
                case AttachmentType.Uri:
                case AttachmentType.Communications:
                default:
                    return UpdateDocumentStoreFile(attachment, corAtt);
            }
        }

        /// <summary>
        /// Create the attachment.
        /// </summary>
        /// <param name="attachment">The attachment that tells us what to update.</param>
        /// <returns>The wrapper for the updated attachment.</returns>
        private AttachmentModel CreateAttachment(AttachmentModel attachment)
        {
            switch (attachment.Type)
            {
                case AttachmentType.File:
                    return CreateDocumentStoreFile(attachment);
                case AttachmentType.Sharepoint:
                    return CreateSharePointFile(attachment);
                case AttachmentType.Uri:
                case AttachmentType.Communications:
                default:
                    return CreateDocumentStoreFile(attachment);
            }
        }

        public IList<AchAttachmentListItemModel> GetForAchievements(int[] achIds)
        {
            var output = new List<AchAttachmentListItemModel>();

            int[] requestedIds = (achIds ?? Array.Empty<int>())
                .Where(id => id > 0)
                .Distinct()
                .Take(100)
                .ToArray();

            if (requestedIds.Length == 0)
            {
                return output;
            }

            var filter = new FilterModel
            {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = Utility.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = requestedIds,
            };

            var allAchs = Utility.Security.AchListQuery(out var _, filter).ToList();
            if (allAchs.Count == 0)
            {
                return output; // User has no visible achievements in this context
            }

            var titlesByAchId = allAchs.ToDictionary(a => a.Id, a => a.Title);
            var accessibleIds = titlesByAchId.Keys.ToArray();

            return Db.Set<CORAchToAttachment>()
                .AsNoTracking()
                .Where(x => accessibleIds.Contains(x.AchId) &&
                            (x.Attachment.TypeRef == AttachmentType.File ||
                             x.Attachment.TypeRef == AttachmentType.Sharepoint))
                .Include(x => x.Attachment)
                .ToList()
                .Select(x => new AchAttachmentListItemModel
                {
                    Id = x.Attachment.Id,
                    Title = x.Attachment.Title,
                    Link = x.Attachment.Link,
                    AchId = x.AchId,
                    AchTitle = titlesByAchId.GetValueOrDefault(x.AchId),
                })
                .OrderBy(x => x.AchTitle)
                .ThenBy(x => x.Title)
                .ToList();
        }

        public IList<AttachmentModel> GetForGrounding(int[] attachmentIds)
        {
            int[] requestedIds = (attachmentIds ?? Array.Empty<int>())
                .Where(id => id > 0)
                .Distinct()
                .Take(5)
                .ToArray();

            if (requestedIds.Length == 0)
            {
                return new List<AttachmentModel>();
            }

            var linkedAttachments = Db.Set<CORAchToAttachment>()
                .AsNoTracking()
                .Where(x => requestedIds.Contains(x.AttachmentId))
                .Include(x => x.Attachment)
                .ToList();

            if (linkedAttachments.Count == 0)
            {
                return new List<AttachmentModel>();
            }

            var filter = new FilterModel
            {
                Statuses = Utility.Filters.GetCachedStatuses(),
                RangePoints = Utility.Filters.GetRangePoints(true),
                Deleted = false,
                StartDate = DateTime.MinValue,
                EndDate = DateTime.MaxValue,
                InactiveIndividuals = true,
                LinkedAchievementsIds = linkedAttachments.Select(x => x.AchId).Distinct().ToArray(),
            };

            var accessibleAchIds = Utility.Security.AchListQuery(out _, filter).Select(a => a.Id).ToHashSet();

            return linkedAttachments
                .Where(x => accessibleAchIds.Contains(x.AchId) && x.Attachment is not null)
                .Select(x => x.Attachment)
                .DistinctBy(a => a.Id)
                .Select(a => a.ToModel(_ => null, withData: true, Utility.DocumentStore))
                .ToList();
        }
    }
}
