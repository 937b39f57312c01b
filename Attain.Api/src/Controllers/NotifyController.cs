/*
 * Manages notifications and device registrations for the current individual through
 * Core.Notifications over authenticated version 7 routes under api/v7/Notify. Listing and clearing
 * act on the current individual with no input, the tile actions post a NotificationTileModel and
 * return the service's bool, and the device actions register or revoke a push token.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Api.Controllers;

[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class NotifyController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpGet("list")]
    [LogException("get all notifications for current individual")]
    public async Task<ICollection<NotificationTileModel>> List()
    {
        return await Core.Notifications.GetListForCurrentIndividualAsync();
    }

    [HttpGet("device")]
    [HttpPost("device")]
    [LogException("register a device token for notifications")]
    public async Task<bool> Device([FromBody] DeviceRegistrationModel body = null, [FromQuery] string token = null)
    {
        // A token in the body wins over one in the query string; the endpoint accepts both GET and
        // POST so either source can be used.
        var deviceToken = body?.Token ?? token;
        // Every registration is recorded as Android whatever the caller's device.
        var type = DeviceType.Android;
        // With no token from either source a fixed string built from Guid.Empty is registered, so
        // the service never receives null.
        await Core.Notifications.RegisterDeviceAsync(deviceToken ?? Guid.Empty.ToString("B"), type);
        return true;
    }

    [HttpPost("device/revoke")]
    [LogException("revoke a device token for notifications")]
    public async Task<bool> RevokeDevice([FromBody] DeviceRegistrationModel body)
    {
        // A missing body or blank token returns false without calling the service; otherwise the
        // token is revoked and true returned.
        if (string.IsNullOrWhiteSpace(body?.Token))
        {
            return false;
        }
        await Core.Notifications.RevokeDeviceAsync(body.Token);
        return true;
    }

    [HttpGet("clearall")]
    [LogException("clear all notifications for current individual")]
    public async Task<int> ClearAll()
    {
        var cleared = await Core.Notifications.ClearAllNotificationsAsync();
        return cleared;
    }

    [HttpPost("dismiss")]
    [LogException("mark notification #{notification.Id} as dismissed for current individual")]
    public async Task<bool> Dismiss(NotificationTileModel notification)
    {
        return await Core.Notifications.SetDismissedAsync(notification);
    }

    [HttpPost("read")]
    [LogException("mark notification #{notification.Id} as read for current individual")]
    public async Task<bool> Read(NotificationTileModel notification)
    {
        return await Core.Notifications.SetReadAsync(notification);
    }

    [HttpPost("flag")]
    [LogException("mark notification #{notification.Id} as flagged for current individual")]
    public async Task<bool> Flag(NotificationTileModel notification)
    {
        return await Core.Notifications.SetFlaggedAsync(notification);
    }
}
