/*
 * Handles the "CORNote" action target by creating or updating note records from a dictionary of
 * property names and values. Both paths match keys to writable public properties by reflection,
 * convert each value through the base class, and skip values that convert to null. A record is
 * written only if at least one property was set, and creation can also link the new note to an
 * achievement in the same save. Failures are logged and the exception message is returned as
 * output.
 */
using System;
using Attain.Module.Hub.Configuration;
using System.Collections.Generic;
using Attain.Storage.Entities;
using System.Linq;
using Attain.Module.Hub.Storage;

namespace Attain.Module.Hub.Core.ActionTargets;

[HubActionTargetExport("CORNote")]
public class CORNoteHubActionTargetHandler : HubActionTargetHandlerBase, IHubActionTargetHandler
{
    public CORNoteHubActionTargetHandler(HubCoreDependencies coreDependencies, Lazy<HubDbContext> lazyDb)
        : base(coreDependencies, lazyDb) { }

    protected override bool Create(int? parentId, Dictionary<string, object>? targetValues, string? field, string? value, out string output)
    {
        try
        {
            var success = false;
            output = string.Empty;

            if (targetValues?.Count > 0)
            {
                // Defaults fill fields the dictionary may not supply; the creator and modifier IDs
                // start at 1 and are overwritten by matching keys.
                var note = new CORNote
                {
                    Title = string.Empty,
                    CreatedAt = DateTime.UtcNow,
                    ModifiedAt = DateTime.UtcNow,
                    CreatedBy = 1,
                    ModifiedBy = 1
                };

                // Map properties
                foreach (var kvp in targetValues)
                {
                    var prop = note.GetType().GetProperties().FirstOrDefault(x => x.Name == kvp.Key);
                    if (prop != null && prop.CanWrite)
                    {
                        var convertedValue = ConvertValueToPropertyType(kvp.Value, prop.PropertyType, field, value);
                        // A null conversion leaves the default in place and does not count as
                        // success.
                        if (convertedValue != null)
                        {
                            prop.SetValue(note, convertedValue);
                            success = true;
                        }
                    }
                }

                // If nothing was set, no note is added and output stays empty, even though values
                // were supplied.
                if (success)
                {
                    Db.Set<CORNote>().Add(note);
                    
                    // The link references the note object rather than an ID, because the new note
                    // has no stored ID before the save.
                    if (parentId.HasValue)
                    {
                        var achToNote = new CORAchToNote
                        {
                            AchId = parentId.Value,
                            Note = note,
                            CreatedBy = note.CreatedBy,
                            ModifiedBy = note.ModifiedBy,
                            CreatedAt = DateTime.UtcNow,
                            ModifiedAt = DateTime.UtcNow
                        };
                        Db.Set<CORAchToNote>().Add(achToNote);
                    }

                    // One save writes the note and any link together.
                    Db.SaveChanges();

                    // Reads the ID filled in by the save.
                    output = $"Note created with ID {note.Id}";
                }
            }
            else
            {
                output = "No target values provided for note creation";
            }

            return success;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error handling integration systems create note action");
            output = $"Error: {e.Message}";
            return false;
        }
    }

    protected override bool Update(int? id, Dictionary<string, object>? targetValues, string? field, string? value, out string output)
    {
        try
        {
            var success = false;
            output = string.Empty;

            // Both values and an id are required; otherwise the output reports invalid parameters.
            if (targetValues?.Count > 0 && id.HasValue)
            {
                var note = Db.Set<CORNote>().FirstOrDefault(x => x.Id == id);
                if (note != null)
                {
                    foreach (var kvp in targetValues)
                    {
                        var prop = note.GetType().GetProperties().FirstOrDefault(x => x.Name == kvp.Key);
                        if (prop != null && prop.CanWrite)
                        {
                            var convertedValue = ConvertValueToPropertyType(kvp.Value, prop.PropertyType, field, value);
                            if (convertedValue != null)
                            {
                                prop.SetValue(note, convertedValue);
                                success = true;
                            }
                        }
                    }

                    if (success)
                    {
                        // ModifiedAt is stamped after mapping, so a supplied ModifiedAt key is
                        // overwritten.
                        note.ModifiedAt = DateTime.UtcNow;
                        Db.Set<CORNote>().Update(note);
                        Db.SaveChanges();

                        // Output is built from the submitted values and the saved note.
                        output = GenerateOutput(targetValues, (int)id, note, "note");
                    }
                }
                else
                {
                    // A missing note gives false with a not-found message.
                    output = $"Note with ID {id} not found";
                }
            }
            else
            {
                output = "Invalid parameters for update";
            }

            return success;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error handling integration systems update note action");
            output = $"Error: {e.Message}";
            return false;
        }
    }
}
