/*
 * Maps a stored item type onto its list model. The subject fields need the Subject navigation
 * loaded; without it they stay empty. The default link type is the type's own auto-link type, else
 * the auto-link setting (AchToIndAutoLinkSignedInUser) when a context is given, else Owner (8);
 * AutoLink tells whether that setting is on. The light form leaves out the flags that lists don't
 * show.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFTypeExtensions
    {
        public static TypItemModel ToItemModel(this REFType typ, AttainDbContext db = null)
        {
            var autoLinkSignedIn = db?.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser);

            return new TypItemModel
            {
                Id = typ.Id,
                InternalId = typ.InternalRef,
                Title = typ.Title,
                BuiltIn = typ.BuiltIn,
                Active = typ.Active,
                Default = typ.Default,
                Order = typ.Order,
                Version = typ.Version,
                Type = typ.Subject?.Title?.Substring(0, 3).ToLower(),
                SubjectId = typ.SubjectId,
                SubjectTitle = typ.Subject?.Title,
                SubjectInternalRef = typ.Subject?.InternalRef,
                AutoLink = autoLinkSignedIn > 0,
                DefaultLinkTypeId = DefaultLinkTypeId(typ, autoLinkSignedIn),
                ReqAgreeNote = typ.ReqAgreeNote,
                TypeMask = typ.Mask,
                DeliverablesAccessMode = (AddItemAccessMode)typ.DeliverableOption,
                IndicatorsAccessMode = (AddItemAccessMode)typ.IndicatorOption,
                TargetsAccessMode = (AddItemAccessMode)typ.TargetOption,
            };
        }

        public static TypItemModel ToItemModelLight(this REFType typ, AttainDbContext db)
        {
            var autoLinkSignedIn = db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser);

            return new TypItemModel
            {
                Id = typ.Id,
                InternalId = typ.InternalRef,
                Title = typ.Title,
                Active = typ.Active,
                AutoLink = autoLinkSignedIn > 0,
                Type = typ.Subject?.Title?.Substring(0, 3).ToLower(),
                SubjectInternalRef = typ.Subject?.InternalRef,
                DefaultLinkTypeId = DefaultLinkTypeId(typ, autoLinkSignedIn),
                DeliverablesAccessMode = (AddItemAccessMode)typ.DeliverableOption,
                IndicatorsAccessMode = (AddItemAccessMode)typ.IndicatorOption,
                TargetsAccessMode = (AddItemAccessMode)typ.TargetOption,
                ReqAgreeNote = typ.ReqAgreeNote,
            };
        }

        private static int DefaultLinkTypeId(REFType typ, int? autoLinkSignedIn)
        {
            return typ.AutoLinkTypeId > 0
                ? typ.AutoLinkTypeId
                : (autoLinkSignedIn.HasValue && autoLinkSignedIn.Value > 0 ? autoLinkSignedIn.Value : ApiConst.LinkType.Owner);
        }
    }
}
