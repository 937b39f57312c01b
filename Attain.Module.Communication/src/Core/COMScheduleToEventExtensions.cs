/*
 * Builds a ScheduledEventModel from one schedule-to-event link row by looking up the linked
 * schedule and event in the given context. Handled is always copied from the link. Schedule or
 * Event is filled only when its row is found, so a missing row leaves that part unset rather than
 * failing.
 */
using Attain.Contract.Models;
using Attain.Module.Communication.Storage;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Communication.Core;

public static class COMScheduleToEventExtensions
{


    public static ScheduledEventModel ToScheduledEventModel(this COMScheduleToEvent comScheduleToEvent, CommunicationDbContext Db)
    {
        var model = new ScheduledEventModel { Handled = comScheduleToEvent.Handled };

        var existingSchedule = Db.Set<COMSchedule>().FirstOrDefault(x => x.Id == comScheduleToEvent.ScheduleId);
        // EventType is loaded eagerly here because its InternalRef is copied into EventTypeRef
        // below.
        var existingEvent = Db.Set<SYSEvent>().Include(x => x.EventType).FirstOrDefault(x => x.Id == comScheduleToEvent.EventId);

        if (existingSchedule != null)
        {
            var scheduleModel = new ScheduleModel { Id = existingSchedule.Id, Title = existingSchedule.Title, Cron = existingSchedule.Cron };
            model.Schedule = scheduleModel;
        }

        if (existingEvent != null)
        {
            var eventModel = new SystemEvent
            {
                Id = existingEvent.Id,
                TriggeredAt = existingEvent.TriggeredAt,
                EventData = existingEvent.EventData,
                EventTypeRef = existingEvent.EventType.InternalRef,
                ProxyId = existingEvent.ProxyId,
                TriggeredBy = existingEvent.TriggeredBy
            };

            model.Event = eventModel;
        }

        return model;
    }

}
