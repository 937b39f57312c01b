/*
 * Authorized, versioned endpoints for support tickets, each handing its arguments to Core.Support
 * and returning that result. Create also raises a ticket-created event and passes it to the rules
 * engine, so it makes three Core calls in a fixed order.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class SupportController : AttainController
    {
        public SupportController(ExportFactory<ICoreServices> coreServices, Core.CoreDependencies coreDependencies)
            : base(coreServices, coreDependencies) { }

        [HttpPost("create")]
        [LogException("Error trying to create a new support ticket.")]
        public async Task<SupportTicketItemModel> Create(SupportTicketItemModel ticket)
        {
            var result = await Core.Support.CreateAsync(ticket);

            // The event needs the Id assigned by CreateAsync, so it must come after the create. If
            // the event or rule check throws, the ticket is already stored.
            var rule = await Core.Events.SupportTicketCreatedAsync(result.Id);
            await Core.Rules.CheckEventAsync(rule, null);

            return result;
        }

        /// <summary>
        /// Being a POST with a complex parameter, the paging request binds from the body; only its
        /// Skip and Take reach the core call.
        /// </summary>
        [HttpPost("list")]
        [LogException("Error trying to get support tickets.")]
        public async Task<ICollection<SupportTicketItemModel>> List(PageableRequestModel<object> request)
        {
            return await Core.Support.GetTicketListForCurrentUserAsync(request.Skip, request.Take);
        }

        [HttpGet("get")]
        [LogException("Error trying to get a support ticket.")]
        public async Task<SupportTicketItemModel> Get(int id)
        {
            return await Core.Support.GetTicketAsync(id);
        }

        [HttpGet("default")]
        [LogException("Error trying to get a default support ticket.")]
        public async Task<SupportTicketItemModel> Default()
        {
            return await Core.Support.DefaultTicketAsync();
        }

        [HttpGet("categories")]
        [LogException("Error trying to get support categories list.")]
        public async Task<ICollection<SupportCategoryModel>> Categories()
        {
            return await Core.Support.GetCategoriesAsync();
        }

        [HttpPost("update")]
        [LogException("Error trying to update a support ticket.")]
        public async Task<SupportTicketItemModel> Update(SupportTicketItemModel ticket)
        {
            return await Core.Support.UpdateAsync(ticket);
        }

        /// <summary>
        /// Both routes reach this action, taking id from the query string or the path; checksum
        /// always comes from the query string.
        /// </summary>
        [HttpGet("delete")]
        [HttpGet("delete/{id}")]
        [LogException("Error trying to delete a support ticket.")]
        public async Task<bool> Delete(int id, string checksum)
        {
            return await Core.Support.DeleteAsync(id, checksum);
        }
    }
}
