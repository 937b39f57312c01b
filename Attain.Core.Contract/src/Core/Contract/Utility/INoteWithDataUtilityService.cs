/*
 * Declares one method that takes a NoteModel and returns a NoteModel.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Utility;

public interface INoteWithDataUtilityService : IUtilityService, IServiceWithCache
{
    NoteModel GetData(NoteModel note);
}
