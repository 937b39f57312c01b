/*
 * Builds attachment and hyperlink view models from a stored attachment record, with a
 * caller-supplied getName function turning the modifier's id into a display name. All four mappers
 * fill CreatedAt and CreatedBy from the modification fields, so they show the latest change. The
 * full model can optionally carry content: MimeType holds a data-URI-style header that may embed
 * the payload itself. When it does not, the content is fetched from the document store by DataRef.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.RaptorDb.Views;
using System;
using System.Collections.Generic;

namespace Attain.Storage.Entities
{
    public static class CORAttachmentExtensions
    {
        public static AttachmentModel ToModel(
            this CORAttachment corAtt,
            Func<int, string> getName,
            bool withData = false,
            IDocumentStoreUtilityService documentStore = null)
        {
            // Created is true only while CreatedAt equals ModifiedAt. Downloadable depends solely
            // on MimeType being non-blank.
            var result = new AttachmentModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Link = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName(corAtt.ModifiedBy),
                Size = corAtt.Size,
                SizeLabel = E2M.SizeToLabelWithUnits(corAtt.Size),
                Downloadable = !string.IsNullOrWhiteSpace(corAtt.MimeType),
                Type = corAtt.TypeRef,
            };

            // Data is filled only when requested and when a MimeType exists. Otherwise MimeType
            // and Data stay unset.
            if (withData && !string.IsNullOrWhiteSpace(corAtt.MimeType))
            {
                // Splits at the first ';' only, so later semicolons stay in the second part. For
                // "data:image/png;base64,AAAA" the parts are "data:image/png" and "base64,AAAA".
                var mimeParts = corAtt.MimeType.Split(new[] { ";" }, 2, StringSplitOptions.None);
                result.MimeType = mimeParts[0].Remove(0, 5); // removes data: prefix
                // Remove(0, 7) drops the seven-character "base64," marker, leaving "AAAA". A
                // header with nothing after the ';' falls through to the document store.
                if (mimeParts.Length > 1 && !string.IsNullOrEmpty(mimeParts[1]))
                    result.Data = mimeParts[1].Remove(0, 7);
                else if (documentStore != null)
                {
                    // When the store returns no document, the null-conditional access leaves Data
                    // null.
                    var attView = documentStore.Get<Attachment>(corAtt.DataRef);
                    result.Data = attView?.Content;
                }
            }

            return result;
        }

        /// <summary>
        /// List variant that carries the size label but neither the raw size, MimeType nor data.
        /// </summary>
        public static AttachmentItemModel ToItemModel(this CORAttachment corAtt, Func<int, string> getName)
        {
            return new AttachmentItemModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Link = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName(corAtt.ModifiedBy),
                SizeLabel = E2M.SizeToLabelWithUnits(corAtt.Size),
                Type = corAtt.TypeRef
            };
        }

        /// <summary>
        /// Both hyperlink mappers expose Link as Url and always set Type to Hyperlink, whatever
        /// TypeRef holds.
        /// </summary>
        public static HyperlinkItemModel ToHyperlinkItemModel(this CORAttachment corAtt, Func<int, string> getName)
        {
            return new HyperlinkItemModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Url = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName(corAtt.ModifiedBy),
                Type = Attain.Contract.Enums.AttachmentType.Uri
            };
        }

        /// <summary>
        /// Same field mapping as ToHyperlinkItemModel, but into the full HyperlinkModel.
        /// </summary>
        public static HyperlinkModel ToHyperlinkModel(this CORAttachment corAtt, Func<int, string> getName)
        {
            return new HyperlinkModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Url = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName(corAtt.ModifiedBy),
                Type = Attain.Contract.Enums.AttachmentType.Uri
            };
        }
    }
}
