/*
 * Maps a link type to its model, ordering the two subjects from the caller's side.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class REFLinkTypeExtensions
  {
    /// <summary>
    /// If sourceSubjectId equals Subject1's id, the subjects keep their order; otherwise they swap.
    /// For example, with Subject1 id 3 and Subject2 id 8, a source of 8 puts 8's ref first. An id
    /// matching neither subject also swaps.
    /// </summary>
    public static LinkTypeModel ToModel(this REFLinkType refLinkType, int sourceSubjectId)
    {
      return new LinkTypeModel
      {
        Id = refLinkType.Id,
        InternalId = refLinkType.InternalRef,
        Title = refLinkType.Title,
        LinkedTitle1 = refLinkType.LinkedTitle1,
        LinkedTitle2 = refLinkType.LinkedTitle2,
        Default = refLinkType.Default,
        Active = refLinkType.Active,
        Subject1 = sourceSubjectId == refLinkType.Subject1.Id ? refLinkType.Subject1.InternalRef : refLinkType.Subject2.InternalRef,
        Subject2 = sourceSubjectId == refLinkType.Subject1.Id ? refLinkType.Subject2.InternalRef : refLinkType.Subject1.InternalRef
      };
    }
  }
}
