/*
 * Manages configurable review fields and their reusable values through an Entity Framework
 * context, and stores each achievement's review answers as a JSON array of ReviewItemModel in its
 * Review column. Each async method wraps its synchronous counterpart in a completed task. Saving
 * answers also records new List-type values as reusable values of the matching field. Applying one
 * answer takes it out of the JSON and turns it into the achievement's Priority or an attached
 * note. The planning-filter methods read every stored review back and build filter sections and
 * options whose option IDs are CRC-32 hashes of item Id and Value.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    /// <summary>
    /// Exported under both the review-specific and the general utility service interfaces.
    /// </summary>
    [ServiceExport(typeof(IReviewUtilityService), typeof(IUtilityService))]
    public class ReviewUtilityService : UtilityService, IReviewUtilityService
    {
        public ReviewUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) {
        }

        [LogBefore("get a list of review fields.")]
        public async Task<ICollection<ReviewFieldModel>> GetFieldsAsync() {
            // Task.FromResult receives an already computed list, so the database work runs
            // synchronously before the task is returned and awaiting adds no concurrency.
            return await Task.FromResult(GetFields());
        }

        [LogBefore("get a review field ID=#{id}.")]
        public async Task<ReviewFieldModel> GetFieldAsync(int id) {
            return await Task.FromResult(GetField(id));
        }

        [LogBefore("create a review field.")]
        public async Task<ReviewFieldModel> CreateFieldAsync(ReviewFieldModel field) {
            return await Task.FromResult(CreateField(field));
        }

        [LogBefore("update a review field ID=#{field.Id}.")]
        public async Task<bool> UpdateFieldAsync(ReviewFieldModel field) {
            return await Task.FromResult(UpdateField(field));
        }

        [LogBefore("delete a review field ID=#{id}.")]
        public async Task<bool> DeleteFieldAsync(int id) {
            return await Task.FromResult(DeleteField(id));
        }

        [LogBefore("get a list of reusable values for review field ID=#{id}.")]
        public async Task<ICollection<ReviewValueModel>> GetReusableValuesAsync(int id) {
            return await Task.FromResult(GetReusableValues(id));
        }

        [LogBefore("add a reusable value for review field ID=#{id}.")]
        public async Task<ReviewValueModel> AddReusableValueAsync(int id, ReviewValueModel value) {
            return await Task.FromResult(AddReusableValue(id, value));
        }

        [LogBefore("remove a reusable value ID=#{id}.")]
        public async Task<bool> RemoveReusableValueAsync(int id) {
            return await Task.FromResult(RemoveReusableValue(id));
        }

        [LogBefore("save review values for an achievement ID={achId}.")]
        public async Task<ReviewItemModel[]> SaveValuesForAchievementAsync(int achId, ReviewItemModel[] items) {
            return await Task.FromResult(SaveValuesForAchievement(achId, items));
        }

        [LogBefore("set a value for field '{fieldInternalRef}' on achievement ID={achId}.")]
        public async Task<ReviewItemModel[]> ApplyReviewValueToAchievementAsync(int achId, string fieldInternalRef) {
            return await Task.FromResult(ApplyReviewValueToAchievement(achId, fieldInternalRef));
        }

        [LogBefore("get a list of review fields.")]
        public ICollection<ReviewFieldModel> GetFields() {
            // All fields with their values are loaded first; ordering by Order and mapping to
            // models then happen in memory.
            var fields = Db.Set<SYSReviewField>()
                .Include(x => x.Values)
                .ToList()
                .OrderBy(f => f.Order)
                .Select(f => f.ToModel()).ToList();
            // Builds values 1 to max with Id equal to the number, e.g. max 5 gives Ids 1 to 5 with
            // values "1" to "5"; max 0 or below gives an empty array.
            Func<int, ReviewValueModel[]> generateValues = (int max) => {
                var result = new List<ReviewValueModel>();
                for (int i = 1; i <= max; i++) {
                    result.Add(new ReviewValueModel() {
                        Id = i,
                        Value = i.ToString()
                    });
                }
                return result.ToArray();
            };
            // Two entries that are not stored in the database are appended after the sorted stored
            // fields, so they come last whatever Order stored fields have. Their "static-priority"
            // and "static-note" refs are what ApplyReviewValueToAchievement acts on and what the
            // planning sections accept through the "static-" prefix.
            fields.Add(new ReviewFieldModel() {
                Id = 1001,
                InternalRef = "static-priority",
                Title = "Priority",
                Target = "Priority",
                Active = true,
                Reusable = true,
                Type = (int)ReviewFieldType.StarRating,
                Order = 1001,
                Static = true,
                Values = generateValues(Db.Set<REFSetting>().GetSetting<int>(x => x.PriorityFieldMaxValue))
            });
            fields.Add(new ReviewFieldModel() {
                Id = 1002,
                InternalRef = "static-note",
                Title = "Note",
                Target = "CORNote",
                Active = true,
                Reusable = false,
                Type = (int)ReviewFieldType.Note,
                Order = 1002,
                Static = true,
                Values = new ReviewValueModel[0]
            });
            return fields;
        }

        [LogBefore("get a review field ID=#{id}.")]
        public ReviewFieldModel? GetField(int id) {
            // Only stored fields are searched, so the Priority and Note entries built in GetFields
            // are not found by Ids 1001 or 1002 unless a stored field has that Id; a missing Id
            // gives null.
            var field = Db.Set<SYSReviewField>().Include(x => x.Values)
                .FirstOrDefault(f => f.Id == id);
            if (field == null) return null;
            return field.ToModel();
        }

        [LogBefore("create a review field.")]
        public ReviewFieldModel CreateField(ReviewFieldModel field) {
            // The caller's InternalRef is ignored and a fresh GUID in 32-hex-digit form is used,
            // and Active is forced to true; ToModel runs after SaveChanges so any store-generated
            // key is on the entity.
            var entity = new SYSReviewField() {
                InternalRef = Guid.NewGuid().ToString("N"),
                Title = field.Title,
                Active = true,
                Reusable = field.Reusable,
                Target = field.Target,
                Type = field.Type,
                Order = field.Order
            };
            Db.Set<SYSReviewField>().Add(entity);

            Db.SaveChanges();

            return entity.ToModel();
        }

        [LogBefore("update a review field ID=#{field.Id}.")]
        public bool UpdateField(ReviewFieldModel field) {
            if (field == null) throw new ArgumentNullException(nameof(field));

            // InternalRef and the field's values are never copied, so a field's reference stays
            // fixed across updates; when no row matches, nothing is saved and false is returned.
            var dbField = Db.Set<SYSReviewField>().FirstOrDefault(f => f.Id == field.Id);
            if (dbField != null) {
                dbField.Title = field.Title;
                dbField.Active = field.Active;
                dbField.Reusable = field.Reusable;
                dbField.Target = field.Target;
                dbField.Type = field.Type;
                dbField.Order = field.Order;

                Db.SaveChanges();
            }

            return dbField != null;
        }

        [LogBefore("delete a review field ID=#{id}.")]
        public bool DeleteField(int id) {
            // Returns false without saving when no field has this Id.
            var dbField = Db.Set<SYSReviewField>().FirstOrDefault(f => f.Id == id);
            if (dbField != null) {
                Db.Set<SYSReviewField>().Remove(dbField);
                Db.SaveChanges();
            }
            return dbField != null;
        }

        [LogBefore("get a list of reusable values for review field ID=#{id}.")]
        public ICollection<ReviewValueModel> GetReusableValues(int id) {
            // No existence check on the field: an unknown Id yields an empty list.
            return Db.Set<SYSReviewValue>()
                .Where(v => v.FieldId == id)
                .Select(v => v.ToModel())
                .ToList();
        }

        [LogBefore("add a reusable value for review field ID=#{id}.")]
        public ReviewValueModel AddReusableValue(int id, ReviewValueModel value) {
            // Neither the field Id nor duplicate values are checked here, so adding the same text
            // twice stores two rows.
            var entity = new SYSReviewValue() {
                Value = value.Value,
                FieldId = id
            };
            Db.Set<SYSReviewValue>().Add(entity);

            Db.SaveChanges();

            return entity.ToModel();
        }

        [LogBefore("remove a reusable value ID=#{id}.")]
        public bool RemoveReusableValue(int id) {
            // Returns false without saving when no value has this Id.
            var dbField = Db.Set<SYSReviewValue>().FirstOrDefault(f => f.Id == id);
            if (dbField != null) {
                Db.Set<SYSReviewValue>().Remove(dbField);
                Db.SaveChanges();
            }
            return dbField != null;
        }

        [LogBefore("save review values for an achievement ID={achId}.")]
        public ReviewItemModel[] SaveValuesForAchievement(int achId, ReviewItemModel[] items) {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // A missing achievement leaves the database untouched and yields an empty array.
            var dbAch = Db.Set<CORAch>().FirstOrDefault(a => a.Id == achId);
            if (dbAch != null) {
                // Only items whose Type is List feed the reusable value pool; an item whose
                // InternalRef matches no stored field is skipped but still saved in the review
                // JSON.
                foreach (var item in items.Where(i => i.Type == ReviewFieldType.List)) {
                    var dbField = Db.Set<SYSReviewField>().Include(f => f.Values).FirstOrDefault(f => f.InternalRef == item.InternalRef);
                    if (dbField != null) {
                        // Comparison is exact string equality, so with "High" stored, an item
                        // value "high" adds a new reusable value.
                        if (!dbField.Values.ToList().Any(v => v.Value == item.Value)) {
                            Db.Set<SYSReviewValue>().Add(new SYSReviewValue() {
                                FieldId = dbField.Id,
                                Value = item.Value
                            });
                        }
                    }
                }
                // The whole items array replaces any earlier review, and new reusable values and
                // the review are written in the same SaveChanges.
                var assessment = JsonConvert.SerializeObject(items);
                dbAch.Review = assessment;
                Db.Set<CORAch>().Update(dbAch);
                Db.SaveChanges();
            }
            // The result is the stored JSON read back, so the caller sees exactly what was saved.
            return dbAch?.Review == null ? new ReviewItemModel[0] : JsonConvert.DeserializeObject<ReviewItemModel[]>(dbAch.Review);
        }

        [LogBefore("set a value for field '{fieldInternalRef}' on achievement ID={achId}.")]
        public ReviewItemModel[] ApplyReviewValueToAchievement(int achId, string fieldInternalRef) {
            // An empty string is rejected with ArgumentNullException just as null is.
            if (string.IsNullOrEmpty(fieldInternalRef)) throw new ArgumentNullException(nameof(fieldInternalRef));
            var dbAch = Db.Set<CORAch>().FirstOrDefault(a => a.Id == achId);
            // Without an achievement or stored review nothing changes and an empty array is
            // returned.
            if (dbAch != null && dbAch.Review != null) {
                // JSON text "null" gives a null list, so no item is found and nothing is saved.
                var items = JsonConvert.DeserializeObject<ReviewItemModel[]>(dbAch.Review)?.ToList();
                var item = items?.FirstOrDefault(i => i.InternalRef == fieldInternalRef);

                if (item != null) {
                    // Priority changes only when the value parses as an int: "3" sets Priority 3,
                    // while "high" leaves it as it was, yet the item is still removed below.
                    if (item.InternalRef == "static-priority" && int.TryParse(item.Value, out int priority)) {
                        dbAch.Priority = priority;
                    }
                    else if (item.InternalRef == "static-note" && !string.IsNullOrEmpty(item.Value)) {
                        // The feature check runs only for a non-empty note and before anything for
                        // the note is built.
                        AccountContext.Service.ValidateFeature((int)FeatureType.StickyNotesEnabled);
                        // The factory loads types whose subject InternalRef is "not" under the
                        // "note-item-types" key; how long that list is kept is up to Cache.
                        var itemTypes = Cache.Get("note-item-types", () => Db.Set<REFType>()
                                                        .Include(t => t.Subject)
                                                        .Where(t => t.Subject != null && t.Subject.InternalRef == "not")
                                                        .ToList()
                                                        .Select(e => e.ToItemModelLight(Db))
                                                        .ToList());
                        var note = new CORNote() {
                            Title = "",
                            Description = item.Value,
                            CreatedBy = AccountContext.Current.Id,
                        };
                        // Prefers the type with InternalId "nrv" and falls back to "nch"; if the
                        // list holds neither, First throws InvalidOperationException, and a null
                        // list leaves TypeId null.
                        note.TypeId = itemTypes?.FirstOrDefault(t => t.InternalId == "nrv")?.Id ?? itemTypes?.First(t => t.InternalId == "nch").Id;
                        Db.Set<CORNote>().Add(note);
                        // The link references the new, unsaved note by navigation, so both rows
                        // are inserted by the single SaveChanges below.
                        Db.Set<CORAchToNote>().Add(new CORAchToNote() {
                            AchId = dbAch.Id,
                            Ach = dbAch,
                            Note = note,
                        });
                    }

                    // Any found item is removed, whether or not it changed the achievement;
                    // applying a ref other than the two static ones just drops that answer.
                    items?.Remove(item);
                    var review = JsonConvert.SerializeObject(items);
                    dbAch.Review = review;
                    Db.Set<CORAch>().Update(dbAch);
                    Db.SaveChanges();
                }
            }
            // Returns the answers that remain in the review after removal.
            return dbAch?.Review == null ? new ReviewItemModel[0] : JsonConvert.DeserializeObject<ReviewItemModel[]>(dbAch.Review);
        }

        [LogBefore("set a new '{field}' field value for Status #{id}.")]
        public void SetField(int id, string field, string value) {
            // The feature check runs before the field name is read.
            AccountContext.Service.ValidateFeature((int)FeatureType.SiteSettingsEnabled);
            // The name is lower-cased, so "Order" and "ORDER" both match; unknown names do
            // nothing, and a value that fails to parse saves nothing and evicts nothing.
            if (field.ToLower() == "order") {
                var item = Db.Set<REFStatus>().FirstOrDefault(s => s.Id == id);
                if (item != null) {
                    var validOrder = 0;
                    if (int.TryParse(value, out validOrder)) {
                        item.Order = validOrder;
                        Db.SaveChanges();
                        // Eviction follows the save so the next read of the cached status list
                        // reflects the new order.
                        Cache.Evict("coreitem-statuses");
                    }
                }
            }
            if (field.ToLower() == "requires") {
                var item = Db.Set<REFStatus>().FirstOrDefault(s => s.Id == id);
                if (item != null) {
                    StatusRequires validRequires = StatusRequires.Nothing;
                    // Enum.TryParse accepts member names case-sensitively and also numeric
                    // strings, including numbers that match no defined member.
                    if (Enum.TryParse(value, out validRequires)) {
                        item.Requires = validRequires;
                        Db.SaveChanges();
                        Cache.Evict("coreitem-statuses");
                    }
                }
            }
        }

        [LogBefore("get planning filter section models.")]
        public ICollection<FilterSecondarySectionModel> GetPlanningFiltersSectionModels() {
            // Passed by ref so sections are numbered 1, 2, 3 in the order their groups appear.
            var order = 1;
            var fields = Db.Set<SYSReviewField>()
                .Select(rf => new { rf.InternalRef, rf.Title })
                .ToList();
            var fieldRefs = fields.Select(rf => rf.InternalRef).ToList();
            // Uses the field's current stored title; static refs find none and the section falls
            // back to the item's own title.
            Func<IGrouping<string, ReviewItemModel>, string?> fieldTitle = (items) => {
                    return fields.FirstOrDefault(f => f.InternalRef == items.First().InternalRef)?.Title;
                };

            // Every stored review is loaded into memory and its items are grouped by InternalRef.
            // Groups are kept only when a stored field still has that ref or it starts with
            // "static-", so answers for deleted fields produce no section.
            return Db.Set<CORAch>()
                .Where(ach => ach.Review != null)
                .Select(ach => ach.Review)
                .ToList()
                .Select(data => JsonConvert.DeserializeObject<ReviewItemModel[]>(data))
                .SelectMany(items => items)
                .GroupBy(item => item.InternalRef)
                .Where(items => fieldRefs.Contains(items.First().InternalRef) || items.First().InternalRef.StartsWith("static-"))
                .Select(items => ReviewItemGroupingToFilterSecondarySectionModel(items, fieldTitle(items), ref order))
                .ToList();
        }

        [LogBefore("get planning filter option models.")]
        public ICollection<FilterSecondaryOptionModel> GetPlanningFiltersOptionModels() {
            var order = 1;
            // Options from all reviews are deduplicated by the Id and Value pair, keeping the
            // first occurrence, and numbered from 1 across the whole list.
            return Db.Set<CORAch>()
                .Where(ach => ach.Review != null)
                .Select(ach => ach.Review)
                .ToList()
                .Select(data => JsonConvert.DeserializeObject<ReviewItemModel[]>(data))
                .SelectMany(items => items)
                .DistinctBy(item => $"{item.Id};{item.Value}")
                .Select(item => ReviewItemToFilterSecondaryOptionModel(item, ref order))
                .ToList();
        }

        [LogBefore("get planning filter options for selected IDs.")]
        public ICollection<FilterSecondaryOptionModel> GetPlanningFilterOptionsFor(int[] selectedPlanningFilterOptionIds) {
            // All options are rebuilt on each call and matched by their hash IDs; IDs with no
            // matching option are ignored.
            return GetPlanningFiltersOptionModels()
                .Where(opt => selectedPlanningFilterOptionIds.Contains(opt.Id))
                .ToList();
        }

        /// <summary>
        /// The section takes its Id from the first item; its options are deduplicated by Value
        /// alone and numbered from 1 with a counter local to this section.
        /// </summary>
        private FilterSecondarySectionModel ReviewItemGroupingToFilterSecondarySectionModel(IGrouping<string, ReviewItemModel> items, string? title, ref int order) {
            var ord = 1;
            return new() {
                Id = items.First().Id,
                Title = title ?? items.First().Title,
                Expanded = true,
                ShowAll = false,
                Order = order++,
                Options = items.DistinctBy(item => item.Value).Select(item => ReviewItemToFilterSecondaryOptionModel(item, ref ord)).ToList()
            };
        }

        private FilterSecondaryOptionModel ReviewItemToFilterSecondaryOptionModel(ReviewItemModel item, ref int order) {
            // Encoding.ASCII turns non-ASCII characters into '?', so values that differ only in
            // such characters get the same hash. The uint is cast to int without a check, so
            // hashes above int.MaxValue wrap to negative IDs. Because sections and the flat option
            // list use this same formula, the same Id and Value give the same option Id in both.
            var hashKey = Encoding.ASCII.GetBytes($"{item.Id};{item.Value}");
            return new() {
                Id = (int)System.IO.Hashing.Crc32.HashToUInt32(hashKey),
                Title = item.Value,
                Order = order++,
                Section = item.Id
            };
        }
    }
}
