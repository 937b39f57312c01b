/*
 * Maps a signal entity to a flat item model. The subject comes from the signal's first achievement
 * link, or else its first source link. Each evidence record is copied together with its type, and
 * the signal's type and status become small item models. The links, evidence list, types, status
 * and linked achievement are all null-checked, so when one is absent the model gets null instead
 * of an error.
 */
using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Storage.Entities
{
    public static class CORSignalExtensions
    {
        public static SignalItemModel ToItemModel(this CORSignal signal)
        {
            var corAchToSignal = signal.AchievementLinks?.FirstOrDefault();
            var corSignalToSource = signal.SourceLinks?.FirstOrDefault();

            string? subject = null;
            int? refItemId = null;
            string? refItemTitle = null;

            // An achievement link wins over a source link. With both present, the subject is
            // "ach". A source link alone gives "sou" with an id but no title. With neither link,
            // subject and reference stay null.
            if (corAchToSignal != null)
            {
                subject = "ach";
                refItemId = corAchToSignal.AchId;
                refItemTitle = corAchToSignal.Ach?.Title;
            }
            else if (corSignalToSource != null)
            {
                subject = "sou";
                refItemId = corSignalToSource.SourceId;
            }

            var evidenceItems = signal.Evidence?.Select(e => new SignalEvidenceItemModel
            {
                Id = e.Id,
                RefTable = e.RefTable,
                RefId = e.RefId,
                Reason = e.Reason,
                EvidenceType = e.Type == null ? null : new EvidenceTypeItemModel
                {
                    Id = e.Type.Id,
                    InternalRef = e.Type.InternalRef,
                    Title = e.Type.Title
                }
            }).ToList();

            // A missing evidence collection becomes an empty list, so consumers always receive a
            // list.
            if (evidenceItems == null)
                evidenceItems = new List<SignalEvidenceItemModel>();

            // The status's Open flag is exposed as Active.
            return new SignalItemModel
            {
                Id = signal.Id,
                DetectedAt = signal.DetectedAt,
                ResolvedAt = signal.ResolvedAt,
                Type = signal.Type == null ? null : new SignalTypeItemModel
                {
                    Id = signal.Type.Id,
                    InternalRef = signal.Type.InternalRef,
                    Title = signal.Type.Title
                },
                Explanation = signal.Explanation,
                SmartExplanation = signal.SmartExplanation,
                SmartContext = signal.SmartContext,
                Status = signal.Status == null ? null : new StaItemModel
                {
                    Id = signal.Status.Id,
                    InternalRef = signal.Status.InternalRef,
                    Title = signal.Status.Title,
                    Color = signal.Status.Color,
                    Active = signal.Status.Open
                },
                Subject = subject,
                RefItemId = refItemId,
                RefItemTitle = refItemTitle,
                EvidenceItems = evidenceItems
            };
        }
    }
}
