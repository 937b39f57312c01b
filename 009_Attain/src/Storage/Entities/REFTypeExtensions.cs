/*
 * Maps a stored item type onto its list model. The subject fields need the Subject navigation
 * loaded; without it they stay empty. The default link type is the type's own auto-link type, or
 * Owner (8) when the type names none.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class REFTypeExtensions
    {
        public static TypItemModel ToItemModel(this REFType typ)
        {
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
                AutoLink = typ.AutoLinkTypeId > 0,
                DefaultLinkTypeId = typ.AutoLinkTypeId > 0 ? typ.AutoLinkTypeId : 8,
                ReqAgreeNote = typ.ReqAgreeNote,
                TypeMask = typ.Mask,
                DeliverablesAccessMode = (AddItemAccessMode)typ.DeliverableOption,
                IndicatorsAccessMode = (AddItemAccessMode)typ.IndicatorOption,
                TargetsAccessMode = (AddItemAccessMode)typ.TargetOption,
            };
        }
    }
}
