/*
 * Projects stored attachment rows into four view models: the full attachment model, the list item,
 * and two hyperlink shapes. Every projection marks a row as Created when CreatedAt equals
 * ModifiedAt, shows ModifiedAt as the timestamp, and resolves ModifiedBy through the getName
 * callback. Only the full model can carry file content, taken either from a data URI held in
 * MimeType or from a document store.
 */
using Attain.Contract.Models;
using System;
using Attain.Core.Contract.Utility;
using Attain.Storage.RaptorDb.Views;

namespace Attain.Storage.Entities
{
    public static class CORAttachmentExtensions
    {
        /// <summary>
        /// Downloadable is true whenever MimeType holds non-whitespace text; content and the parsed
        /// MimeType are filled only when withData is set.
        /// </summary>
        public static AttachmentModel ToModel(this CORAttachment corAtt, Func<int, string> getName, bool withData = false, IDocumentStoreUtilityService documentStore = null)
        {
            var attm = new AttachmentModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Link = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName.Invoke(corAtt.ModifiedBy),
                Size = corAtt.Size,
                SizeLabel = E2M.SizeToLabelWithUnits(corAtt.Size),
                Downloadable = !string.IsNullOrWhiteSpace(corAtt.MimeType),
                Type = corAtt.TypeRef,
            };
            if (withData && !string.IsNullOrWhiteSpace(corAtt.MimeType))
            {
                // MimeType is expected to hold a data URI such as "data:image/png;base64,AAAA".
                // Splitting on the first ';' into at most two parts gives "data:image/png" and
                // "base64,AAAA", and cutting the prefixes yields MimeType "image/png" and Data
                // "AAAA".
                var eq = corAtt.MimeType.Split(new[] { ";" }, 2, StringSplitOptions.None);

                // The first part must be at least as long as "data:", or Remove throws
                // ArgumentOutOfRangeException.
                attm.MimeType = eq[0].Remove(0, "data:".Length);

                // When nothing follows the ';', the content is looked up in the document store by
                // DataRef instead. Without a store, Data stays unset; a missing document gives
                // null.
                if (eq.Length > 1 && !string.IsNullOrEmpty(eq[1]))
                {
                    attm.Data = eq[1].Remove(0, "base64,".Length);
                }
                else if (documentStore != null)
                {
                    //Try to get from document store
                    var file = documentStore.Get<Attachment>(corAtt.DataRef);
                    attm.Data = file?.Content;
                }
            }
            return attm;
        }

        public static AttachmentItemModel ToItemModel(this CORAttachment corAtt, Func<int, string> getName)
        {
            return new AttachmentItemModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Link = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName.Invoke(corAtt.ModifiedBy),
                SizeLabel = E2M.SizeToLabelWithUnits(corAtt.Size),
                Type = corAtt.TypeRef,
            };
        }

        /// <summary>
        /// Both hyperlink projections carry the same fields, use Link as the Url and always set
        /// Type to Url.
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
                CreatedBy = getName.Invoke(corAtt.ModifiedBy),
                Type = Attain.Contract.Enums.AttachmentType.Url,
            };
        }

        public static HyperlinkModel ToHyperlinkModel(this CORAttachment corAtt, Func<int, string> getName)
        {
            return new HyperlinkModel
            {
                Id = corAtt.Id,
                Title = corAtt.Title,
                Url = corAtt.Link,
                Created = corAtt.CreatedAt == corAtt.ModifiedAt,
                CreatedAt = corAtt.ModifiedAt,
                CreatedBy = getName.Invoke(corAtt.ModifiedBy),
                Type = Attain.Contract.Enums.AttachmentType.Url,
            };
        }
    }
}
