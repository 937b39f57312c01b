/*
 * Maps a stored status onto its list model. Active on the model is the status being open, Enabled
 * the status row being active. The light form leaves out the default flag and the subject; the
 * nullable form hands a missing status on as null.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFStatusExtensions
    {
        public static StaItemModel ToItemModel(this REFStatus sta)
        {
            return new StaItemModel
            {
                Id = sta.Id,
                InternalRef = sta.InternalRef,
                Title = sta.Title,
                Color = sta.Color,
                Active = sta.Open,
                Enabled = sta.Active,
                Order = sta.Order,
                Default = sta.Default,
                SubjectId = sta.SubjectId,
                SubjectTitle = sta.Subject?.Title,
                SubjectInternalRef = sta.Subject?.InternalRef,
                ReqAgreeNote = sta.ReqAgreeNote,
                Requires = sta.Requires,
                Achieved = sta.Achieved,
            };
        }

        public static StaItemModel ToItemModelLight(this REFStatus sta)
        {
            return new StaItemModel
            {
                Id = sta.Id,
                InternalRef = sta.InternalRef,
                Title = sta.Title,
                Color = sta.Color,
                Active = sta.Open,
                Enabled = sta.Active,
                ReqAgreeNote = sta.ReqAgreeNote,
                Achieved = sta.Achieved,
                Order = sta.Order,
                Requires = sta.Requires,
            };
        }

        public static StaItemModel? ToItemModelLightNullable(this REFStatus? sta)
        {
            return sta == null ? null : sta.ToItemModelLight();
        }
    }
}
