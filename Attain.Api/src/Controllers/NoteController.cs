/*
 * Handles notes and their attachments through Core.Notes and Core.Attachments over authenticated
 * version 7 routes under api/v7/Note. Most actions pass their input to one service call; the data
 * variants combine a note with an attachment, and update reports only effective changes.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace Attain.Api.Controllers;

[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class NoteController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpGet("default")]
    [LogException("get a default note")]
    public async Task<NoteModel> GetDefault()
    {
        return await Core.Notes.GetDefaultAsync();
    }

    [HttpGet("defaultwithdata")]
    [HttpGet("default/data")]
    [LogException("get a default note with default attachments values")]
    public async Task<NoteWithAttachmentModel> GetDefaultWithData()
    {
        // Builds the combined model by copying the default note's values onto it and then setting
        // Attachment to the default attachment, so one response carries both sets of defaults.
        var note = new NoteWithAttachmentModel();
        note.CopyProperties(await Core.Notes.GetDefaultAsync());
        note.Attachment = await Core.Attachments.GetDefaultAsync();
        return note;
    }

    [HttpGet("get/{id}")]
    [LogException("get note #{id} details")]
    public async Task<NoteModel> Get(int id)
    {
        return await Core.Notes.GetAsync(id);
    }

    [HttpPost("create")]
    [LogException("create a new note for achievement ${note.AchId}")]
    public async Task<NoteItemModel> Create(NoteModel note)
    {
        return await Core.Notes.CreateNoteAsync(note.AchId, note);
    }

    [HttpPost("createwithdata")]
    [HttpPost("create/data")]
    [LogException("create a new note with data for achievement ${note.AchId}")]
    public async Task<bool> CreateWithData(NoteWithAttachmentModel note)
    {
        // The service's result is not used; true is returned whenever the call completes without
        // throwing.
        await Core.Notes.CreateWithDataAsync(note);
        return true;
    }

    [HttpPost("update")]
    [LogException("update note #{note.Id}")]
    public async Task<NoteItemModel> Update(NoteModel note)
    {
        var update = await Core.Notes.UpdateNoteAsync(note);
        // Item is returned only if Changes holds entries; a null update, null Changes or an empty
        // Changes list all make the lifted comparison false, so an update that changes nothing
        // answers null.
        return update?.Changes?.Count > 0 ? update?.Item : null;
    }

    [HttpGet("delete/{id}")]
    [HttpDelete("delete/{id}")]
    public async Task<bool> Delete(int id, int achId, int? indicatorId, string checksum)
    {
        return await Core.Notes.DeleteAsync(id, achId, indicatorId, checksum);
    }
}
