/*
 * Builds and saves the view model for one individual. GetInd maps the stored record and, inside
 * Task.Run, fills the linked account: licences, default achievement favourite, layout modes, peer
 * view access and identity. GetIndInfoAsync calls GetInd and then adds lookup lists, file
 * hyperlinks, links to other individuals and departments, timing each section into a log string
 * that ends up in the model's Z data. The array overload of GetLinkedAchievements and
 * GetDepartmentsForListAsync query many ids in one round trip. UpdateInd writes an edited model
 * back through the shared Db context and then passes it to AddInd.
 */
using Attain.Contract.Constants;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Contract.Models.Base;
using Attain.Contract.Models.Filter;
using Attain.Contract.Models.Search;
using Attain.Contract.Response.Base;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.Infrastructure;
using Attain.Module.AI.Contract;
using Attain.Module.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Entities.Base;
using Attain.Storage.Logging;
using Attain.Storage.Sql;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Data;
using System.Diagnostics;

namespace Attain.Core.Utility
{
    /// <summary>
    /// The ServiceExport attribute registers this class under both interfaces. The primary
    /// constructor hands the provider, mapper and context to UtilityService, which supplies the Db
    /// and ObjectMapper members used below.
    /// </summary>
    [ServiceExport(typeof(IIndividualsUtilityService), typeof(IUtilityService))]
    public class IndividualsUtilityService(
                IServiceProvider serviceProvider,
                IMapper mapper,
                AttainDbContext db)
                : UtilityService(serviceProvider, mapper, db), IIndividualsUtilityService
    {
        /// <summary>
        /// Gets the individual by id, maps it and, when the row exists, attaches account data. The
        /// stopwatch and log string only gather timings; they do not change the result.
        /// </summary>
        public async Task<IndModel> GetInd(int id)
        {
            // Create a Stopwatch to collect cumulative time for this block of execution
            Stopwatch swInternal = new Stopwatch();
            // LogString is built from a plain string literal, so timings can be appended with +=.
            LogString internalLogs = "";
            swInternal.Start();

            // SingleOrDefaultAsync returns null when no row matches and throws if more than one
            // row has this id.
            CORInd ind = await Db.Set<CORInd>().SingleOrDefaultAsync(i => i.Id == id);

            internalLogs += $"GetInd[IndEntity]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            // Mapping runs before the null check, so for a missing row the caller gets whatever
            // the mapper produces for a null source.
            IndModel indModel = ObjectMapper.Map<IndModel>(ind);

            if (ind == null)
            {
                return indModel;
            }

            // The account section runs synchronous EF queries on a thread-pool thread. It is
            // awaited before returning, so every field it sets is in place when the caller
            // receives the model.
            await Task.Run(() =>
            {
                #region Get Ind Account    

                // The parameters shadow the outer stopwatch and log string, so the local function
                // works on the values passed in.
                void getIndAccount(Stopwatch swInternal, LogString internalLogs)
                {
                    // Null here means the individual has no account, which selects the else branch
                    // that builds a placeholder account.
                    CORAccount indAcc = Db.Set<CORAccount>().SingleByIndId(ind.Id);

                    internalLogs += $"GetInd[IndAcc]: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    var recentAddedLic = Db.Set<REFLicense>().FirstOrDefault(l => l.InternalRef == "20"); // Get recent added AGI license
                    // Null when no licence has that internal ref. The item serves as the fallback
                    // licence list for accounts without licences and for individuals without an
                    // account.
                    LicenseItemModel? recentlyAddedLic = recentAddedLic?.ToItemModel(Db);

                    // Default fav will be referred to license
                    var fav = Db.Set<REFFavorite>().FirstOrDefault(f => f.Default == true && f.Category.Equals("Achievements"));

                    // When no Achievements favourite is flagged Default, the one with the lowest
                    // Order is used. It stays null if the category is empty.
                    if (fav == null)
                    {
                        fav = Db.Set<REFFavorite>().OrderBy(x => x.Order).FirstOrDefault(f => f.Category.Equals("Achievements"));
                    }

                    if (indAcc != null)
                    {

                        indModel.HasLinkedAccount = true;

                        // LiveDate keeps its ticks but is re-tagged as DateTimeKind.Utc, so later
                        // serialisation treats it as UTC. A null LiveDate stays null.
                        indModel.LinkedAccount = new AccountModel
                        {
                            AccId = indAcc.Id,
                            AccName = indAcc.Login,
                            Active = indAcc.Active,
                            PasswordTemporary = indAcc.PasswordTemporary,
                            IgnoreEtl = indAcc.IgnoreEtl,
                            ManualLockTime = indAcc.ManualLockTime,
                            LiveDate = indAcc.LiveDate != null ? new DateTime(indAcc.LiveDate.Value.Ticks, DateTimeKind.Utc) : indAcc.LiveDate,
                            LiveDateRequiresApproval = indAcc.LiveDateRequiresApproval
                        };

                        // Licence ids come from the account-to-licence join table. The next query
                        // turns Contains into an IN list.
                        var licensesIds = Db.Set<CORAccountToLicense>().Where(l => l.AccountId == indAcc.Id).Select(x => x.LicenseId).ToList();

                        #region Get Licenses

                        var getLicenses = Db.Set<REFLicense>().Where(x => licensesIds.Contains(x.Id)).ToList();

                        if (getLicenses.Count > 0)
                        {
                            // Licences found for the account replace the fallback. Each entity is
                            // converted with ToItemModel using the same context.
                            indModel.LinkedAccount.Licenses = getLicenses.Select(l => l.ToItemModel(Db)).ToList();
                        }
                        else
                        {
                            indModel.LinkedAccount.Licenses = new List<LicenseItemModel>() { recentlyAddedLic! };
                        }

                        // Ids are read from the model's list, so they come from the fallback
                        // licence when the account has no licences of its own.
                        List<int> licenseIds = indModel.LinkedAccount.Licenses.Select(lic => lic.LicenseId).ToList();

                        #endregion

                        // True when some licence-to-feature row ties a feature with InternalRef 29
                        // to one of these licences. Only then can an account setting override the
                        // default favourite.
                        bool hasAgiLicense = Db.Set<REFLicenseToFeature>().FirstOrDefault(l => l.Feature.InternalRef == 29 && licenseIds.Any(x => x == l.License.Id)) != null;

                        if (indAcc != null && hasAgiLicense)
                        {
                            // The setting's Value is matched against a favourite's InternalRef. If
                            // the setting exists but no favourite matches, fav becomes null and so
                            // does DefaultAchFavorite.
                            var accSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == indAcc.Id);
                            if (accSetting != null)
                            {
                                fav = Db.Set<REFFavorite>().FirstOrDefault(f => f.InternalRef == accSetting.Value);
                            }
                        }

                        indModel.DefaultAchFavorite = fav?.ToFilterFavoriteModel();

                        // Nested Layout Mode
                        if (indAcc != null)
                        {
                            // The stored setting value is looked up by InternalId among
                            // GetNestedLayoutModes(). A missing setting or an unknown value leaves
                            // NestedLayoutMode as the mapper set it.
                            var nmAccSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == indAcc.Id);

                            if (nmAccSetting != null)
                            {
                                var nmViewMode = GetNestedLayoutModes().FirstOrDefault(x => x.InternalId == nmAccSetting.Value);
                                if (nmViewMode != null)
                                {
                                    indModel.NestedLayoutMode = nmViewMode;
                                }
                            }
                        }

                        // Rehabgraph Layout Mode
                        if (indAcc != null)
                        {
                            // Same lookup as the nested mode, but against GetRgraphLayoutModes().
                            // Unknown values are ignored.
                            var rm = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == indAcc.Id);

                            if (rm != null)
                            {
                                var viewMode = GetRgraphLayoutModes().FirstOrDefault(x => x.InternalId == rm.Value);
                                if (viewMode != null)
                                {
                                    indModel.RgraphLayoutMode = viewMode;
                                }
                            }
                        }

                        //Ind security peer view access
                        if (indAcc != null)
                        {
                            // Peer view access is rebuilt only when the main setting exists.
                            // Otherwise PeerViewAccess keeps its mapped value.
                            var peerViewAccessAccSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access" && s.AccountId == indAcc.Id);

                            AccountSetting peerViewAccessInclAccSetting;
                            AccountSetting peerViewAccessExclAccSetting;

                            if (peerViewAccessAccSetting != null)
                            {
                                peerViewAccessInclAccSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-includes" && s.AccountId == indAcc.Id);
                                peerViewAccessExclAccSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "security*peer-view-access-excludes" && s.AccountId == indAcc.Id);
                                // On is true only for the exact string "1"; any other value, such
                                // as "0" or "true", gives false. Includes and Excludes are passed
                                // on as raw strings and are null when their settings are missing.
                                indModel.PeerViewAccess = new PeerViewAccessModel
                                {
                                    On = peerViewAccessAccSetting.Value == "1",
                                    Includes = peerViewAccessInclAccSetting?.Value,
                                    Excludes = peerViewAccessExclAccSetting?.Value
                                };
                            }
                        }

                        // Identity data is read only when the model allows identity linking. The
                        // first identity row for the account is used.
                        if (indModel.CanLinkIdentities)
                        {
                            AccountIdentity accIdentity = Db.Set<AccountIdentity>()
                                .FirstOrDefault(x => x.AccountId == indAcc.Id);

                            if (accIdentity != null)
                            {
                                // HasLinkedIdentity is true when the identity is active or
                                // exclusive. For example, Active false and Exclusive true still
                                // counts as linked.
                                indModel.HasLinkedIdentity = accIdentity.Active || accIdentity.Exclusive;
                                indModel.LinkedAccount.Identity = accIdentity.Identity;
                                indModel.LinkedAccount.IdentityActive = accIdentity.Active;
                                indModel.LinkedAccount.IdentityExclusive = accIdentity.Exclusive;
                            }
                        }
                    }
                    else
                    {
                        // With no account, the model gets a placeholder account holding only the
                        // fallback licence. It also gets the default favourite, with no
                        // per-account override, and an empty PeerViewAccessModel.
                        indModel.LinkedAccount = new AccountModel() { Licenses = new List<LicenseItemModel>() { recentlyAddedLic! } };
                        indModel.DefaultAchFavorite = fav?.ToFilterFavoriteModel();
                        indModel.PeerViewAccess = new PeerViewAccessModel();
                    }

                    internalLogs += $"GetInd[AccountModel]: {swInternal.ElapsedMilliseconds} ms; ";
                }

                getIndAccount(swInternal, internalLogs);
                #endregion
            });

            return indModel;
        }
        #region Get Ind Info
        /// <summary>
        /// Assembles the full individual view in a fixed order: GetInd, extended lookups,
        /// hyperlinks, links, then departments. The stopwatch restarts after each section so each
        /// log entry holds that section's own time.
        /// </summary>
        public async Task<IndModel> GetIndInfoAsync(int id)
        {
            // Create a Stopwatch to collect cumulative time for this block of execution
            Stopwatch sw = new Stopwatch();
            LogString logs = "";
            sw.Start();

            // Returns the mapped individual with account data already filled. The links section
            // below depends on PeerViewAccess, which is set there.
            IndModel ind = await GetInd(id);

            logs += $"GetInd: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();
            #region Get Ind Extended

            // Loads the area and county lookup lists, each ordered by Title and reduced to Code
            // and Title pairs. It does this only when the individual's row still exists.
            void getExtended(Stopwatch swInternal, LogString internalLogs)
            {
                var corInd = Db.Set<CORInd>().FirstOrDefault(x => x.Id == id);

                if (corInd != null)
                {
                    internalLogs += $"Ind/indPools: {swInternal.ElapsedMilliseconds} ms; ";
                    swInternal.Restart();

                    var areas = GetTypedLookupTables<CORJobTitle>().OrderBy(s => s.Title).Select(x => new FilterLookupModel { Code = x.Code, Title = x.Title });
                    ind.Areas = areas.ToList();

                    var counties = GetTypedLookupTables<CORLocation>().OrderBy(c => c.Title).Select(x => new FilterLookupModel { Code = x.Code, Title = x.Title });
                    ind.Counties = counties.ToList();
                }
            }

            // When the model is both linked and a specialist and the row exists, the method
            // returns at once with a status code in Z data. Hyperlinks, links, departments and the
            // timing log are then skipped. If the row is missing, execution continues without
            // extended lookups.
            if (ind.HasLinked && ind.IsSpecialist)
            {
                var corInd = Db.Set<CORInd>().FirstOrDefault(x => x.Id == id);
                if (corInd != null)
                {
                    // Callers read "status-code" from the model's Z data to detect this early
                    // return.
                    ind.Z.SetData("status-code", StatusCode.SpecialistConnection);
                    return ind;
                }
            }
            else
            {
                getExtended(sw, logs);
            }
            #endregion

            logs += $"GetInd[Extended]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();
            #region Hyperlinks

            // Hyperlinks are loaded on a thread-pool thread and awaited before the links section
            // starts, so the two sections never use Db at the same time.
            await Task.Run(() =>
            {
                void getHyperlinks(Stopwatch swInternal, LogString internalLogs)
                {
                    // This local id shadows the method parameter and takes the model's Id.
                    int id = ind.Id;
                    // Only attachments of file type are kept. Include loads each Attachment so the
                    // projection below can read it after ToList.
                    var models = Db.Set<CORIndToAttachment>().Where(x => x.IndId == id && x.Attachment.TypeRef == CORAttachment.Types.File).Include(x => x.Attachment).ToList();
                    // Each attachment becomes a hyperlink item. The converter gets a name resolver
                    // built on E2M.GetIndNameByAccId with this context, which it can use to turn
                    // account ids into names.
                    ind.Hyperlinks = models.Select(l => l.Attachment.ToHyperlinkItemModel(x => E2M.GetIndNameByAccId(Db, x))).ToList();

                    internalLogs += $"GetInd[Hyperlinks]: {swInternal.ElapsedMilliseconds} ms; ";
                }

                getHyperlinks(sw, logs);
            });
            #endregion

            logs += $"GetInd[Hyperlinks]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();
            #region Links

            // Builds the list of links between this individual and others, in both directions,
            // using one combined query and an in-memory lookup of link-type titles.
            await Task.Run(() =>
            {
                void getLinks(Stopwatch swInternal, LogString internalLogs)
                {
                    int indId = ind.Id;

                    // REFLinkType
                    Dictionary<int, (string AppliedTitle1, string LinkedTitle1, string AppliedTitle2, string LinkedTitle2, string Title)> linkTypes = Db.Set<REFLinkType>()
                        .Select(l => new KeyValuePair<int, (string, string, string, string, string)>(l.Id, new(l.AppliedTitle1, l.LinkedTitle1, l.AppliedTitle2, l.LinkedTitle2, l.Title))).ToDictionary(x => x.Key, x => x.Value);

                    // Single ind pass using joins
                    var link1 = Db.Set<CORIndToInd>()
                        .Join(
                            Db.Set<CORInd>(),
                            l => l.ParentId,
                            c1 => c1.Id,
                            (l, c1) => new { l, c1 }
                        );

                    // The second join adds the child individual. Each row then carries the link,
                    // its parent P, its child C and the link type Lat. Nothing runs in the
                    // database until ToList below.
                    var link = link1
                        .Join(
                            Db.Set<CORInd>(),
                            ltc => ltc.l.ChildId,
                            c2 => c2.Id,
                            (ltc, c2) => new
                            {
                                l     = ltc.l,
                                ltc,
                                P     = ltc.c1,       // parent ind
                                C     = c2,           // child ind
                                Lat   = ltc.l.LinkType
                            }
                        );

                    // Rows where this individual is the child are tagged Child, and rows where it
                    // is the parent are tagged Parent. Union drops rows that are identical in both
                    // halves. A self-link, with parent and child both equal to indId, appears
                    // twice because its Role differs.
                    var results = link
                        .Where(r => r.C.Id == indId)
                        .Select(lt => new
                        {
                            IndLinkType = lt,
                            Role        = RoleCodes.Child
                        })
                        .Union(
                            link
                                .Where(r => r.P.Id == indId)
                                .Select(lt => new
                                {
                                    IndLinkType = lt,
                                    Role        = RoleCodes.Parent
                                }
                        )
                    )
                    .ToList();

                    internalLogs += $"GetInd[Links.Query]: {swInternal.ElapsedMilliseconds} ms; ";

                    // Each row becomes one link item. The list is then sorted: items with a null
                    // Id first, then by IsDirectLink, then items for which BypassExcludedLinks
                    // returns true, and finally by ascending GetLinkedPriority. Null ids are
                    // passed to the peer-view checks as 0.
                    ind.Links = results.Select(l =>
                    {
                        // A link type missing from the dictionary gives the default tuple, so
                        // every title is null.
                        var table = linkTypes.TryGetValue(l.IndLinkType.Lat.Id, out var t) ? t : default;
                        // When this individual is the child, the title is AppliedTitle1. When it
                        // is the parent, the title becomes LinkedTitle2 at the branch below. For
                        // example, if individual 7 is the parent of 9, the item names 9 and uses
                        // LinkedTitle2.
                        var appliedTitle = l.Role == RoleCodes.Child ? table.AppliedTitle1 : table.AppliedTitle2;
                        var linkedTitle = l.Role == RoleCodes.Child ? table.LinkedTitle1 : table.LinkedTitle2;
                        // Full names are produced by GetFullName on a throwaway IndModel, using
                        // the linked individual's first and last names.
                        var getIndName = (CORInd i) => new IndModel().GetFullName(i.FirstName, i.LastName);
                        string title = appliedTitle;
                        string linkName;
                        int linkIndId;

                        // The item always describes the other end of the link: the child when this
                        // individual is the parent, and the parent otherwise.
                        if (l.Role == RoleCodes.Parent)
                        {
                            title = linkedTitle;
                            linkName = getIndName(l.IndLinkType.C);
                            linkIndId = l.IndLinkType.C.Id;
                        }
                        else
                        {
                            linkName = getIndName(l.IndLinkType.P);
                            linkIndId = l.IndLinkType.P.Id;
                        }

                        // Every item built here is marked as direct, so the IsDirectLink sort key
                        // is the same for all of them.
                        var isADirectLink = true;

                        // Each link entity is stamped onto the individual's Z data.
                        ind.Z.Stamp(l.IndLinkType.l);

                        // The link's Group and a snapshot of the link entity travel with the item.
                        // Ind and LinkedIndName hold the same name, and Id and LinkedIndId hold
                        // the same id.
                        return new IndItemLinkedModel
                        {
                            Type = title,
                            Ind = linkName,
                            Id = linkIndId,
                            IsDirectLink = isADirectLink,
                            LinkedIndName = linkName,
                            LinkedIndId = linkIndId,
                            Group = l.IndLinkType.l.Group,
                            Z = DataExtensions.Snap(l.IndLinkType.l)
                        };

                    }).OrderByDescending(l => l.Id == null)
                    .ThenBy(l => l.IsDirectLink)
                    .ThenBy(l => !ind.PeerViewAccess.BypassExcludedLinks(l.Id ?? 0))
                    .ThenBy(l => ind.PeerViewAccess.GetLinkedPriority(l.Id ?? 0))
                    .ToList();

                    internalLogs += $"GetInd[Links.Result]: {swInternal.ElapsedMilliseconds} ms; ";
                }
                getLinks(sw, logs);
            });

            #endregion

            logs += $"GetInd[Links]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();

            #region Agency Departments

            // Collects the departments the individual belongs to, with no repeats, sorted by
            // title.
            void getDepartments(Stopwatch swInternal, LogString internalLogs)
            {
                // Selecting the Department navigation makes EF load department rows directly, so
                // the Include adds nothing to the result.
                var c = Db.Set<CORIndToDepartment>()
                    .Where(d => d.IndId == ind.Id)
                    .Include(d => d.Department)
                    .Select(d => d.Department)
                    .ToList();

                // DistinctBy keeps one entry per department id when the individual is linked to
                // the same department more than once.
                ind.Departments = c.DistinctBy(d => d.Id)
                    .OrderBy(d => d.Title)
                    .Select(d => new FilterModel
                    {
                        FilterId = d.Id,
                        Title = d.Title
                    })
                    .ToList();
            }

            getDepartments(sw, logs);

            #endregion

            logs += $"GetInd[Departments]: {sw.ElapsedMilliseconds} ms; ";
            sw.Restart();
            sw.Stop();

            sw.Restart();
            // Any log already stored under "sw-logs" is appended after this method's timings. The
            // combined text is then written to the debug logger.
            var data = ind.Z.GetData<string>("sw-logs");
            ind.Z.SetData("sw-logs", logs + data);
            SimpleLogger.Debug(Strings.Logs.Header.DbContext, ind.Z.GetData<string>("sw-logs"));

            return ind;
        }
        #endregion

        #region Get Linked Achievements

        public async Task<List<IndLinkedAchievementItemModel>> GetLinkedAchievements(int id)
        {
            var results = new List<IndLinkedAchievementItemModel>();
            var ids = new int[] { id };

            // Grab all direct relationships + types in one query
            var links = await Db.Set<CORInd>()
                .SelectMany(i => i.Children,
                    (i, child) => new
                    {
                        ParentId = i.Id,
                        AchId    = child.Child.Id,
                        LinkTypeId = child.LinkType.Id,
                    }
                )
                .Where(l => ids.Contains(l.ParentId))
                .Union(
                    Db.Set<CORInd>()
                        .SelectMany(i => i.Parents,
                            (i, parent) => new
                            {
                                ParentId   = parent.Child.Id,
                                AchId      = i.Id,
                                LinkTypeId = parent.LinkType.Id,
                            })
                        .Where(l => ids.Contains(l.AchId))
                )
                .ToListAsync();

            // Pull link-types & storage locations in bulk
            var linkTypes = Db.Set<REFLinkType>()
                .Select(l => new
                {
                    l.Id,
                    l.AppliedTitle1, 
                    l.LinkedTitle1,
                    l.AppliedTitle2, 
                    l.LinkedTitle2,
                    l.Title
                })
                .ToDictionary(x => x.Id,
                     x => (x.AppliedTitle1, x.LinkedTitle1, x.AppliedTitle2, x.LinkedTitle2, x.Title));

            return results;
        }

        /// <summary>
        /// Links for a set of individual ids are read in both directions in one query. Each link
        /// becomes an item naming the individual at the other end.
        /// </summary>
        public async Task<List<IndLinkedAchievementItemModel>> GetLinkedAchievements(int[] ids)
        {
            var results = new List<IndLinkedAchievementItemModel>();

            // Grab all direct relationships + types in one query
            var links = await Db.Set<CORInd>()
                .SelectMany(i => i.Children,
                    (i, child) => new
                    {
                        ParentId      = i.Id,             // Ind
                        ParentLastName = i.LastName,
                        ParentFirstName = i.FirstName,
                        ChildId       = child.Child.Id,   // Ach
                        ChildLastName = child.Child.LastName,
                        ChildFirstName = child.Child.FirstName,
                        LinkTypeId    = child.LinkType.Id
                    })
                .Where(l => ids.Contains(l.ParentId))
                .Union(
                    Db.Set<CORInd>()
                        .SelectMany(i => i.Parents,
                            (i, parent) => new
                            {
                                ParentId    = parent.Parent.Id, // Ach
                                ParentLastName = parent.Parent.LastName,
                                ParentFirstName = parent.Parent.FirstName,
                                ChildId     = i.Id,            // Ind
                                ChildLastName = i.LastName,
                                ChildFirstName = i.FirstName,
                                LinkTypeId  = parent.LinkType.Id
                            })
                        .Where(l => ids.Contains(l.ChildId))
                )
                .ToListAsync();

            // Pull link-types & storage locations in bulk
            var linkTypes = Db.Set<REFLinkType>()
                .Select(l => new
                {
                    l.Id, l.LinkedTitle1, l.LinkedTitle2, l.Title
                })
                .ToDictionary(x => x.Id);

            // Build DTOs
            var dtos = links.Where(l => ids.Contains(l.ParentId)).Select(l => (l.ParentId, l.ChildId, l.LinkTypeId, linkTypes.TryGetValue(l.LinkTypeId, out var t) ? t.LinkedTitle1 : null))
            .Concat(links.Where(l => ids.Contains(l.ChildId)).Select(l => (l.ChildId, l.ParentId, l.LinkTypeId, linkTypes.TryGetValue(l.LinkTypeId, out var t) ? t.LinkedTitle2 : null))) // Parent
                    .Select(l => new IndLinkedAchievementItemModel
                    {
                        AchId = l.Item2,
                        Group = l.Item4,
                        LinkType = linkTypes.TryGetValue(l.Item3, out var t) ? t.Title : null
                    })
                    ;

            return dtos.ToList();
        }
        #endregion

        #region Get departments

        /// <summary>
        /// Returns each requested id's departments with one database query. The rows are then
        /// grouped in memory.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, IReadOnlyList<IndDepartmentItemModel>>> GetDepartmentsForListAsync(int[] ids)
        {
            // One row per individual-department link, holding the department id, title and active
            // flag.
            var raw = await Db.Set<CORInd>()
                .Where(i => ids.Contains(i.Id))
                .SelectMany(i => i.Departments, (ind, dep) => new
                {
                    IndId = ind.Id,
                    dep.DepartmentId,
                    dep.Department.Title,
                    dep.Department.Active
                })
            .ToListAsync();

            // A lookup returns an empty sequence for an id with no rows. This means every
            // requested id gets an entry, possibly an empty list.
            var byInd = raw.ToLookup(x => x.IndId);

            // The dictionary is keyed by the input ids. A duplicate id in ids makes ToDictionary
            // throw an ArgumentException.
            return ids.ToDictionary(
                id => id,
                id => (IReadOnlyList<IndDepartmentItemModel>)byInd[id]
                    .DistinctBy(d => d.DepartmentId)
                    .OrderBy(d => d.Title)
                    .Select(d => new IndDepartmentItemModel {
                        DepartmentId = d.DepartmentId,
                        Title = d.Title,
                        Active = d.Active
                    })
                    .ToList());
        }
        #endregion

        #region Update Ind
        /// <summary>
        /// Applies an edited model in stages: link changes, requested department, licence removal
        /// for a selected account, and linked-account updates. It then creates a new account or
        /// calls AddInd. Changes are tracked on Db until a save.
        /// </summary>
        public async Task<IndItemModel> UpdateInd(IndModel ind, bool indActive = true, bool recalcSecurity = false)
        {
            var corInd = await Db.Set<CORInd>().SingleByIdAsync(ind.Id);

            #region Link Ind

            // Only the first link with a non-empty individual name is processed. The others are
            // ignored.
            var linkedIndModel = ind.Links.Where(i => !string.IsNullOrEmpty(i.Ind)).FirstOrDefault();

            if (linkedIndModel != null)
            {
                int? indId = linkedIndModel.LinkedIndId;
                // This path runs only for a link that is not direct and names a target id.
                if (linkedIndModel.IsDirectLink != true && linkedIndModel.LinkedIndId != null)
                {
                    // Checks for a ConflictsOfInterest link whose Child1 is the target and whose
                    // Child2 is this individual. If one exists, the matching CORIndToInd entry is
                    // removed before new links are created.
                    var hasExAuthPath = Db.Set<IndLink>()
                        .Where(x => x.LinkType != null && x.Child1 != null)
                        .Any(x => x.Child1.Id == (int)indId && x.Child2.Id == ind.Id && x.LinkType.Id == LinkType.ConflictsOfInterest);

                    if (hasExAuthPath)
                    {
                        Db.Set<CORIndToInd>().Remove(Db.Set<CORIndToInd>()
                            .Where(x => x.LinkType != null && x.Child1 != null)
                            .FirstOrDefault(x => x.Child1.Id == (int)indId && x.Child2.Id == ind.Id && x.LinkType.Id == LinkType.ConflictsOfInterest)!);
                    }

                    // Create appropriate links
                    if (!string.IsNullOrEmpty(linkedIndModel.Type))
                    {
                        // AuthenticatorLinker creates links of the model's Type between this
                        // individual and the target, on the same context.
                        new AuthenticatorLinker().CreateLinks(Db, ind.Id, (int)indId, linkedIndModel.Type);
                    }
                }
            }

            #endregion

            #region Request ind departments

            // A value of zero or less means no department was requested, so existing department
            // links stay untouched.
            int requestedDepartmentId = ind.GetIndModel().RequestedDepartment;
            if (requestedDepartmentId > 0 && corInd != null)
            {
                var currCORIndToDepartments = Db.Set<CORIndToDepartment>().Where(l => l.IndId == corInd.Id).ToList();
                // Every department link except the requested one is removed, and the requested one
                // is added only if absent. For current {4, 6} and request 6, 4 is removed. For
                // current {4} and request 6, 4 is removed and 6 is added.
                currCORIndToDepartments.Where(l => l.DepartmentId != requestedDepartmentId)
                    .ToList()
                    .ForEach(l => Db.Set<CORIndToDepartment>().Remove(l));

                var newCORIndToDepartment = new CORIndToDepartment()
                {
                    IndId = corInd.Id,
                    DepartmentId = requestedDepartmentId,
                };
                if (!currCORIndToDepartments.Any(l => l.DepartmentId == requestedDepartmentId))
                {
                    Db.Set<CORIndToDepartment>().Add(newCORIndToDepartment);
                }
            }

            #endregion

            // When both a licence and an account are selected, account-licence rows that match the
            // view's rows for this individual and account are removed. Rows are paired by licence
            // id and account id. A null result from IntersectWith removes nothing.
            if (ind.SelectedIndLicense != 0 && ind.SelectedAccount != 0)
            {
                // Delete account licences
                Db.Set<CORAccountToLicense>().IntersectWith(Db.Set<ViewCORIndLicense>().Where(x => x.CORIndId == ind.Id && x.CORAccountId == ind.SelectedAccount),
                    (slave, master) => slave.LicenseId == master.LicenseId && slave.AccountId == master.CORAccountId)
                    ?.ToList()?.ForEach(l => Db.Set<CORAccountToLicense>().Remove(l));
            }

            // Update licenses
            if (corInd!.HasLinkedAccount)
            {
                // Becomes true when any licence is removed below. It triggers the link cleanup and
                // security update further down.
                var mergeLinks = false;
                // The account chosen is the linked account whose IndId equals the model's id.
                var corAcc = corInd.LinkedAccounts!.FirstOrDefault(x => x.IndId == ind.Id);
                if (ind.LinkedAccount != null)
                {
                    corAcc.LiveDate = ind.LinkedAccount.LiveDate;
                    corAcc.LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval;

                    // An empty licence list gets the AchievementGenericInput licence, when that
                    // licence exists, so the account is not left without one.
                    if (!ind.LinkedAccount.Licenses.HasItems())
                    {
                        // get newly created licenses instead
                        var recentlyAddedLic = Db.Set<REFLicense>().FirstOrDefault(l => l.InternalRef == RefModel.InternalRefConstants.AchievementGenericInput);
                        if (recentlyAddedLic != null) ind.LinkedAccount.Licenses.Add(recentlyAddedLic.ToItemModel(Db));
                    }
                    // Stored licences missing from this list are deleted. Licences in the list
                    // that the account lacks are then added.
                    List<int> newLicIds = ind.LinkedAccount.Licenses.Select(lic => lic.LicenseId).ToList();

                    // Delete existing licenses
                    Db.Set<CORAccountToLicense>()
                        .Where(l => l.AccountId == corAcc.Id && !newLicIds.Contains(l.LicenseId))
                        .ToList().ForEach(l =>
                        {
                            Db.Set<CORAccountToLicense>().Remove(l);
                            mergeLinks = true;
                        });

                    // A null licence collection is treated as empty, so every requested licence
                    // counts as new.
                    List<int> existingLicIds = corAcc.Licenses?.Select(l => l.LicenseId).ToList()!;
                    if (existingLicIds == null)
                    {
                        existingLicIds = new List<int>();
                    }

                    ind.LinkedAccount.Licenses
                        .Where(lic => !existingLicIds.Contains(lic.LicenseId))
                        .ToList()
                        .ForEach(lic => corAcc.Licenses!.Add(lic.GetLicModel()));
                }

                // Update Authenticator - Identities
                if (ind.LinkedAccount != null && ind.CanLinkIdentities)
                {
                    var accIdentity = Db.Set<AccountIdentity>().FirstOrDefault(x => x.AccountId == corAcc.Id);
                    // The identity is updated only when the Active or Exclusive flag differs from
                    // the stored row. A change to the Identity value alone does not trigger an
                    // update.
                    if (accIdentity != null && (accIdentity.Active != ind.LinkedAccount.IdentityActive || accIdentity.Exclusive != ind.LinkedAccount.IdentityExclusive))
                    {
                        IndividualAccountIdentityModel identity = new IndividualAccountIdentityModel()
                        {
                            Identity = ind.LinkedAccount.Identity,
                            IdentityActive = ind.LinkedAccount.IdentityActive,
                            IdentityExclusive = ind.LinkedAccount.IdentityExclusive,
                            AccountId = corAcc.Id,
                            ModifiedBy = CurrentAccountId,
                            ModifiedOn = DateTime.UtcNow
                        };

                        await UpdateAccountIdentity(identity);
                    }
                }

                // A password reset sends a token request for the account's UniqueId to the token
                // service. The outcome is only logged, and a failure does not stop the rest of the
                // update.
                if (ind.LinkedAccount != null && ind.LinkedAccount.PasswordResetRequested)
                {
                    // Find user and reset password
                    if (!string.IsNullOrEmpty(corAcc.UniqueId.ToString()))
                    {
                        var tokenRequestModel = new AddTokenModel
                        {
                            Service = "ATTAIN-TOKEN-SVC",
                            Value = corAcc.UniqueId.ToString(),
                            UniqueMachId = ind.LinkedAccount.UniqueMachId,
                            TokenType = ind.LinkedAccount.TokenType,
                            Date = ind.LinkedAccount.PassResetDate,
                            Details = ind.LinkedAccount.PassResetDetails
                        };

                        SimpleLogger.Info($"Add token request: {tokenRequestModel.Service}, {tokenRequestModel.TokenType}");

                        // .Result blocks this thread until the token service replies.
                        var response = AttainUtility.AddTokenViaService(tokenRequestModel).Result;
                        if (response.IsSuccess)
                        {
                            SimpleLogger.Info($"Number of token added = {response.Data}");
                        }
                        else
                        {
                            SimpleLogger.Info($"An error occured while adding token; {response.Message}");
                        }
                    }
                }

                // Runs only when licences were removed. It reloads the individual and gathers the
                // ParentOf links where it is either child or parent.
                if (mergeLinks)
                {
                    // Merge ind to ind - Parent of
                    // Merge inds links (account merge added)
                    var existingIndModel = Db.Set<CORInd>().SingleById(corInd.Id);

                    var models = Db.Set<CORIndToInd>()
                        .Where(x => (x.ChildId == existingIndModel.Id && x.LinkType.InternalRef == LinkType.ParentOfRef) || (x.ParentId == existingIndModel.Id && x.LinkType.InternalRef == LinkType.ParentOfRef))
                        .Include(x => x.Child)
                        .Include(x => x.Parent)
                        .Where(x => x.Child.Id == existingIndModel.Id || x.Parent.Id == existingIndModel.Id).ToList();

                    // ParentOf links are removed only for the listed account-type refs. Other
                    // types keep their links.
                    switch (existingIndModel.RefAccountType.InternalRef)
                    {
                        case 1:
                        case 2:
                        case 5:
                        case 9:
                            models.ForEach(e => Db.Set<CORIndToInd>().Remove(e));
                            break;
                        default:
                            break;
                    }

                    if (corAcc.UniqueId != null)
                    {
                        if (!string.IsNullOrEmpty(corAcc.UniqueId.ToString()))
                        {
                            // The security service is called with fixed values for the account's
                            // UniqueId.
                            new UserETLManagementService(Db).UpdateUserSecurityViaService(new UserSecurityModel
                            {
                                AccountId = corAcc.UniqueId.ToString(),
                                AccountType = "C",
                                LinkType = "P",
                                DateTimeExpire = "2012-12-12",
                                Recalc = "N"
                            });
                        }
                    }
                }

            }

            #region Add New Account

            // A new account is created only when one is requested, account data is supplied, and
            // no account is linked yet.
            if (ind.NewAccount && ind.LinkedAccount != null && corInd.GetLinked<CORAccount>() == null)
            {
                var corAcc = new CORAccount()
                {
                    ModifiedBy = ind.LinkedAccount.AccId,
                    ModifiedOn = ind.LinkedAccount.ModifiedOn,
                    Login = ind.LinkedAccount.AccName,
                    Password = ind.LinkedAccount.Password,
                    Creator = ind.LinkedAccount.Creator,
                    Active = ind.LinkedAccount.Active,
                    LiveDate = ind.LinkedAccount.LiveDate,
                    LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval,
                    Title = ind.LinkedAccount.Title,
                    PasswordTemporary = ind.LinkedAccount.PasswordTemporary,
                    IgnoreEtl = ind.LinkedAccount.IgnoreEtl,
                    IndId = corInd.Id
                };
                Db.Set<CORAccount>().Add(corAcc);
                // This save writes every change tracked so far, including the department and link
                // edits above. It also gives corAcc its generated Id, which the licence link
                // needs.
                await Db.SaveChangesAsync();

                var accs = new List<CORAccountToLicense>();
                //default User license
                var accToLic = new CORAccountToLicense()
                {
                    AccountId = corAcc.Id,
                    LicenseId = int.Parse(REFLicense.InternalRefConstants.User)
                };
                accs.Add(accToLic);
                // The new account's id and its default licence link are passed to AddInd.
                return await AddInd(ind, corAcc.Id, accs);
            }
            #endregion
            // Every other path ends in AddInd with the flag set to true.
            return await AddInd(ind, true);
        }
        #endregion
    }
}
