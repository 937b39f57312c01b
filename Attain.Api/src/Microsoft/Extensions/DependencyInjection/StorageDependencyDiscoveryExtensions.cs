/*
 * Registers the Attain EF Core contexts and brings their databases up to date at startup.
 * AutoRegisterStorageContexts adds each context, mostly as scoped factories on SQL Server; every
 * connection string set here, except the help context's, is taken from the AttainDbContext
 * setting. CreateDbIfNotExists then walks the contexts in a fixed order inside one service scope
 * and runs InitializeDbContext to migrate and seed each one. Just before AttainDbContext it calls
 * BridgeLegacyEf6MigrationHistory, so a legacy EF6 database gets an __EFMigrationsHistory table
 * holding baseline ids before EF Core counts pending migrations. Only a failed bridge stops
 * startup; other errors are logged.
 */
using Attain.Api.Configuration;
using Attain.Api.Configuration.Storage;
using Attain.Contract;
using Attain.Core;
using Attain.Module.AI.Storage;
using Attain.Module.Communication.Storage;
using Attain.Module.Help.Storage;
using Attain.Module.Hub.Storage;
using Attain.Module.Messaging.Storage;
using Attain.Module.Sources.Storage;
using Attain.Module.Scim.Storage;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class StorageDependencyDiscoveryExtensions
    {
        /// <summary>
        /// Terminal EF6 migration that a legacy database must have applied before it can be bridged onto EF Core.
        /// </summary>
        private const string Ef6TerminalMigrationId = "202603241428347_SeedPasswordResetRules";

        /// <summary>
        /// Auto-registers all storage contexts found in core and module assemblies.
        /// </summary>
        public static WebApplicationBuilder AutoRegisterStorageContexts(this WebApplicationBuilder builder)
        {
            // One provider instance is registered as a singleton and is also captured by every
            // options lambda below; the lambdas call GetConnectionString only when a context's
            // options are built, not here.
            StorageConnectionProvider connectionStringProvider = new(builder);
            builder.Services.AddSingleton(connectionStringProvider);
            // ServiceLifetime.Scoped makes the factory and its options scoped instead of the
            // default singleton.
            builder.Services.AddDbContextFactory<AttainDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));
            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(AttainDbContext).FullName}'.");

            // Added without options here; AddDbContext registers the context as scoped by default.
            builder.Services.AddDbContext<LogsDbContext>();

            WriteConsole.Info($"Registered storage instance '{typeof(LogsDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<HelpDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(HelpDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(HelpDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<CommunicationDbContext>(options =>
            {
                // Communication uses the AttainDbContext connection string rather than one of its
                // own, so it shares the core database; the messaging, hub, AI and sources contexts
                // below do the same.
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(CommunicationDbContext).FullName}'.");

            builder.Services.AddDbContext<CommunicationMigrationsDbContext>();

            WriteConsole.Info($"Registered storage instance '{typeof(CommunicationMigrationsDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<MessagingDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(MessagingDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<HubDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(HubDbContext).FullName}'.");

            builder.Services.AddDbContext<HubMigrationsDbContext>();

            WriteConsole.Info($"Registered storage instance '{typeof(HubMigrationsDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<AiAttainDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(AiAttainDbContext).FullName}'.");

            builder.Services.AddDbContext<AiAttainMigrationsDbContext>();

            WriteConsole.Info($"Registered storage instance '{typeof(AiAttainMigrationsDbContext).FullName}'.");

            builder.Services.AddDbContextFactory<SourcesDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(SourcesDbContext).FullName}'.");

            // The sources migrations context is registered as a factory, unlike the hub, AI,
            // communication and SCIM migrations contexts, which use AddDbContext.
            builder.Services.AddDbContextFactory<SourcesMigrationsDbContext>(options =>
            {
                options.UseSqlServer(connectionStringProvider.GetConnectionString(nameof(AttainDbContext)));

            }, ServiceLifetime.Scoped);

            WriteConsole.Info($"Registered storage instance '{typeof(SourcesMigrationsDbContext).FullName}'.");

            builder.Services.AddDbContext<ScimMigrationsDbContext>();

            WriteConsole.Info($"Registered storage instance '{typeof(ScimMigrationsDbContext).FullName}'.");

            return builder;

        }

        /// <summary>
        /// Applies EF migrations (when needed) and seeds via the supplied initializer.
        /// The pending-migration count is read once with Enumerable.Count.
        /// </summary>
        private static void InitializeDbContext<TDbContext>(
            IServiceProvider services,
            Action<TDbContext>? onInitialize,
            bool full = true,
            bool seed = true,
            Func<TDbContext, bool>? isBaselineMissing = null)
            where TDbContext : StorageContext
        {
            // Times the whole call, failures included; the finally block prints the elapsed time
            // for each context.
            Stopwatch stopWatch = Stopwatch.StartNew();
            try
            {
                WriteConsole.Info($"Resolving storage instance '{typeof(TDbContext).FullName}'...");
                // Resolved from the provider passed in; CreateDbIfNotExists passes its scope, so
                // the context is disposed with that scope, not here.
                TDbContext context = services.GetRequiredService<TDbContext>();
                bool migrationsApplied = false;
                // When full is false, pending migrations are neither counted nor applied, so
                // migrationsApplied stays false and only the seed rules below decide.
                if (full)
                {
                    WriteConsole.Info($"Initializing storage...");

                    int pendingMigrationCount = context.Database.GetPendingMigrations().Count();
                    WriteConsole.Info($"Detected {pendingMigrationCount} pending migrations...");

                    // Migrate runs only when at least one migration is pending; with zero, the
                    // schema is left as is and migrationsApplied stays false.
                    if (0 < pendingMigrationCount)
                    {
                        context.Database.Migrate();
                        migrationsApplied = true;
                    }
                }

                // A reseed is forced only when nothing was migrated, seeding is switched off, an
                // initializer and a baseline check were both given, and that check returns true.
                // Because && stops at the first false term, the check queries the database only
                // when all earlier terms hold. Example: AttainDbContext with no pending
                // migrations, SeedAtBoot false and no account with RoleId 1 gives true. The same
                // case with SeedAtBoot true gives false, and only the seed flag is passed on.
                bool reseedBecauseBaselineMissing =
                    !migrationsApplied &&
                    !seed &&
                    onInitialize is not null &&
                    isBaselineMissing is not null &&
                    isBaselineMissing(context);

                if (reseedBecauseBaselineMissing)
                {
                    WriteConsole.Info($"Baseline data missing; seeding although no migrations were applied...");
                }

                // StorageBootPolicy decides from the three flags; a null initializer skips seeding
                // whatever that decision is.
                if (StorageBootPolicy.ShouldSeed(migrationsApplied, seed, reseedBecauseBaselineMissing) && onInitialize is not null)
                {
                    WriteConsole.Info($"Seeding storage...");
                    onInitialize(context);
                }
            }
            catch (Exception ex)
            {
                // Each failure is written to the console and logged, then swallowed, so
                // CreateDbIfNotExists carries on with the next context.
                WriteConsole.Error($"while creating the DB<{typeof(TDbContext).Name}>: {ex.Message}");
                ILogger<LogsDbContext> logger = services.GetRequiredService<ILogger<LogsDbContext>>();
                logger.LogError(ex, $"An error occurred while creating the DB for {typeof(TDbContext).Name}.");
            }
            finally
            {
                stopWatch.Stop();
                WriteConsole.Time($"storage initialization time {stopWatch.Elapsed}");
            }
        }

        /// <summary>
        /// Bridges an upgraded EF6 database (which still carries <c>__MigrationHistory</c>) onto the new EF Core migration workflow without modifying any application table.
        /// <para>
        /// EF Core (Microsoft.EntityFrameworkCore.Migrations) stores applied migration ids in <c>__EFMigrationsHistory</c>. A legacy EF6 database keeps its log in <c>__MigrationHistory</c>, so a bare upgrade leads EF Core to believe every migration is pending and to recreate tables that already exist. To resolve the whole migration toolchain onto the new backbone without doing further DB migrations an additional detection will take place for 8.0 EF's <c>__EFMigrationsHistory</c>.  
        /// </para>
        /// <para>
        /// The bridge only reconstructs history that already exists in the legacy log:
        /// <list type="number">
        /// <item><description>If <c>__EFMigrationsHistory</c> already exists, or no <c>__MigrationHistory</c> exists (a genuinely fresh database), it is a no-op.</description></item>
        /// <item><description>A legacy <c>__MigrationHistory</c> must be fully up to date, i.e. it must contain the terminal EF6 migration <c>202603241428347_SeedPasswordResetRules</c>, otherwise the upgrade is refused.</description></item>
        /// <item><description>Each module's first EF Core migration is back-filled into <c>__EFMigrationsHistory</c>, but only when that module's tables already exist — i.e. it were part of the 7.5 legacy base.</description></item>
        /// <item><description><c>__EFMigrationsHistory</c> is created and filled in a single transaction. Remaining migrations are applied afterwards by the normal <c>Database.Migrate()</c> run.</description></item>
        /// </list>
        /// </para>
        /// </summary>
        private static void BridgeLegacyEf6MigrationHistory(IServiceProvider services)
        {
            AttainDbContext context = services.GetRequiredService<AttainDbContext>();
            if (!context.Database.CanConnect())
            {
                WriteConsole.Info("Database does not exist yet; skipping EF6 history bridge (it will be created from the EF Core baseline).");
                return;
            }

            // The bridge reuses the context's own connection. It is opened only if closed, and
            // through openedHere it is closed in finally only if it was opened here, so a
            // connection the context already held open stays open.
            DbConnection connection = context.Database.GetDbConnection();
            bool openedHere = false;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                openedHere = true;
            }

            try
            {
                // Order matters: an existing EF Core history is checked first, so a database
                // already bridged or created by EF Core is never touched again, even if an old
                // __MigrationHistory table is still present.
                if (TableExists(connection, "__EFMigrationsHistory"))
                {
                    WriteConsole.Info("EF Core migration history already present; no EF6 bridge required.");
                    return;
                }

                if (!TableExists(connection, "__MigrationHistory"))
                {
                    WriteConsole.Info("No EF6 or EF Core migration history found; skipping bridge.");
                    return;
                }

                // The upgrade is refused with MigrationBridgeException, which CreateDbIfNotExists
                // logs as critical and rethrows to stop startup.
                if (!Ef6MigrationApplied(connection, Ef6TerminalMigrationId))
                {
                    throw new MigrationBridgeException(
                        $"Legacy EF6 database is not at the required terminal migration '{Ef6TerminalMigrationId}'. " +
                        "Bring the database fully up to date with the .NET Framework application before upgrading to .NET 8.");
                }

                // The core backbone always ships the first 8.0 migration.
                List<string> baselines = new()
                {
                    RequireBaseline(context),
                };

                // Each module's own migration history may only be reconstructed when its tables already exist in the 7.5 legacy database. For a fresh install (or a module that did not exist in 7.5) the migration history simply does not exist yet and the migrator will create it as part of the individual module migrations history migration.
                foreach (StorageContext moduleContext in EnumerateModuleMigrationContexts(services))
                {
                    string moduleName = moduleContext.GetType().Name;
                    // One existing table from the module's model is enough to treat the module as
                    // legacy and back-fill its first migration id; with none, the module's
                    // migrations run in full later.
                    if (!ModuleTablesAlreadyExist(connection, moduleContext))
                    {
                        WriteConsole.Info($"{moduleName}: no existing tables found; its migration will run normally (treated as a new module).");
                        continue;
                    }

                    // RequireBaseline throws if the module context has no migrations at all, which
                    // aborts the whole bridge before any table is created.
                    baselines.Add(RequireBaseline(moduleContext));
                }

                // ProductVersion is the EF Core assembly version cut to three parts
                // (major.minor.build); the literal is used only if the assembly reports no
                // version.
                string productVersion = typeof(DbContext).Assembly.GetName().Version?.ToString(3) ?? "8.0.0";
                // History is written only after every baseline id is known, so a failure while
                // collecting ids leaves the database without an __EFMigrationsHistory table.
                BridgeTransform(connection, baselines, productVersion);

                WriteConsole.Info($"Bridged EF6 -> EF Core; baselined {baselines.Count} migration(s): {string.Join(", ", baselines)}.");
            }
            finally
            {
                if (openedHere)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Looks the name up as a dbo user table (OBJECT_ID type 'U'), so a view or a table in
        /// another schema reports false; the bracketed name is passed as a parameter.
        /// </summary>
        private static bool TableExists(DbConnection connection, string table)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT CASE WHEN OBJECT_ID(@name, N'U') IS NULL THEN 0 ELSE 1 END";
            AddParam(command, "@name", $"[dbo].[{table}]");
            return Convert.ToInt32(command.ExecuteScalar()) == 1;
        }

        /// <summary>
        /// True only when the legacy history holds a row with exactly this MigrationId; callers
        /// must first confirm that __MigrationHistory exists, because the query names that table
        /// directly.
        /// </summary>
        private static bool Ef6MigrationApplied(DbConnection connection, string migrationId)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT CASE WHEN EXISTS (SELECT 1 FROM [dbo].[__MigrationHistory] WHERE [MigrationId] = @id) THEN 1 ELSE 0 END";
            AddParam(command, "@id", migrationId);
            return Convert.ToInt32(command.ExecuteScalar()) == 1;
        }

        /// <summary>
        /// Lazily yields the five module migration contexts in a fixed order, resolving each one
        /// only when the caller's loop reaches it; this order sets the order of the baselines after
        /// the core id.
        /// </summary>
        private static IEnumerable<StorageContext> EnumerateModuleMigrationContexts(IServiceProvider services)
        {
            yield return services.GetRequiredService<SourcesMigrationsDbContext>();
            yield return services.GetRequiredService<HubMigrationsDbContext>();
            yield return services.GetRequiredService<AiAttainMigrationsDbContext>();
            yield return services.GetRequiredService<CommunicationMigrationsDbContext>();
            yield return services.GetRequiredService<ScimMigrationsDbContext>();
        }

        /// <summary>
        /// Takes the first id from GetMigrations, which lists the migrations known to the context's
        /// assembly whether applied or not, and throws if there are none.
        /// </summary>
        private static string RequireBaseline(StorageContext context)
        {
            return
                context.Database.GetMigrations().FirstOrDefault() ??
                throw new MigrationBridgeException($"No EF Core migrations found for {context.GetType().Name}; cannot establish a baseline.");
        }

        /// <summary>
        /// Collects the distinct mapped table names from the model, skipping entity types with no
        /// table name, and stops at the first one that exists, running one query per name checked.
        /// </summary>
        private static bool ModuleTablesAlreadyExist(DbConnection connection, DbContext context)
        {
            IEnumerable<string> tables =
                context.Model
                    .GetEntityTypes()
                    .Select(e => e.GetTableName())
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Distinct();

            return tables.Any(t => TableExists(connection, t!));
        }


        private static void BridgeTransform(DbConnection connection, IReadOnlyList<string> baselineMigrationIds, string productVersion)
        {
            using DbCommand command = connection.CreateCommand();
            AddParam(command, "@productVersion", productVersion);
            
            List<string> values = new(baselineMigrationIds.Count);
            for (int index = 0; index < baselineMigrationIds.Count; index++)
            {
                values.Add($"(@m{index}, @productVersion)");
                AddParam(command, $"@m{index}", baselineMigrationIds[index]);
            }

            // Table creation and inserts commit together. A failing insert, such as a duplicate id
            // hitting the primary key, also rolls back the new table, and THROW makes
            // ExecuteNonQuery raise the error.
            command.CommandText =
                $@"
BEGIN TRANSACTION;
BEGIN TRY
    CREATE TABLE [dbo].[__EFMigrationsHistory] (
        [MigrationId] nvarchar(150) NOT NULL,
        [ProductVersion] nvarchar(32) NOT NULL,
        CONSTRAINT [PK___EFMigrationsHistory] PRIMARY KEY ([MigrationId])
    );

    INSERT INTO [dbo].[__EFMigrationsHistory] ([MigrationId], [ProductVersion])
    VALUES {string.Join(", ", values)};

    COMMIT TRANSACTION;
END TRY
BEGIN CATCH
    IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;
    THROW;
END CATCH";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the provider-neutral DbParameter with no explicit type, leaving the provider to
        /// infer the type from the value.
        /// </summary>
        private static void AddParam(DbCommand cmd, string name, object value)
        {
            DbParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Create the database from the ground up based on the model from the ORM.
        /// </summary>
        public static IApplicationBuilder CreateDbIfNotExists(this IApplicationBuilder builder, Action<IServiceProvider, LogsDbContext> onInitializeLogs)
        {
            ArgumentNullException.ThrowIfNull(builder, nameof(builder));

            // The builder must also be an IHost so a service scope can be created from
            // host.Services; anything else is rejected.
            if (builder is not IHost host)
            {
                throw new ArgumentException($"Provided builder is not an instance of {typeof(IHost).FullName}.", nameof(host));
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            using IServiceScope serviceScope = host.Services.CreateScope();
            // Every context and seeder below comes from this one scope, which is disposed when the
            // method returns.
            IServiceProvider services = serviceScope.ServiceProvider;
            try
            {
                AttainSettings appSettings = builder.ApplicationServices.GetRequiredService<AttainSettings>();
                // Missing Storage settings fall back to migrating and seeding at boot, but not to
                // initializing the help database; the logs context ignores these flags and uses
                // the defaults, with full and seed both true.
                bool initialize = (appSettings.Storage?.InitAtBoot ?? true);
                bool seed = (appSettings.Storage?.SeedAtBoot ?? true);
                bool help = (appSettings.Storage?.HelpAtBoot ?? false);

                // Ensure database for 'AttainLogs'
                InitializeDbContext<LogsDbContext>(
                    services,
                    (db) => onInitializeLogs(services, db));

                // Ensure database for 'HelpDbContext'
                HelpDbSeeder helpSeeder = services.GetRequiredService<HelpDbSeeder>();
                // Help migrations are applied only when HelpAtBoot is true, because that flag is
                // passed as full.
                InitializeDbContext<HelpDbContext>(
                    services,
                    (db) => helpSeeder.Seed(db),
                    help, seed, null);

                // Bridge a 7.5 EF6 database onto the EF Core migration workflow (no-ops for fresh installs), BEFORE the first EF Core migration is initialized in AttainDbContext.
                BridgeLegacyEf6MigrationHistory(services);

                // Ensure database for 'AttainContext'
                AttainDbSeeder attainSeeder = services.GetRequiredService<AttainDbSeeder>();
                // AttainDbContext runs after the bridge, so ids back-filled there count as applied
                // and are not migrated again; its baseline check treats a database with no account
                // of RoleId 1 as needing seed data.
                InitializeDbContext<AttainDbContext>(
                    services,
                    (db) => attainSeeder.Seed(db),
                    initialize, seed, isBaselineMissing: (db) => db.Set<CORAccount>().Any(x => x.RoleId == 1) == false);

                // Ensure database for 'CommunicationDbContext'
                CommunicationDbSeeder communicationSeeder = services.GetRequiredService<CommunicationDbSeeder>();
                // Most modules are migrated through their migrations contexts rather than the
                // runtime contexts registered beside them.
                InitializeDbContext<CommunicationMigrationsDbContext>(
                    services,
                    (db) => communicationSeeder.Seed(db),
                    initialize, seed, null);

                // Ensure database for 'MessagingDbContext'
#pragma warning disable ASPDEPR006
                InitializeDbContext<MessagingDbContext>(
                    services,
                    null,
                    initialize, seed, null);
#pragma warning restore ASPDEPR006

                // Ensure database for 'HubDbContext'
                HubDbSeeder hubSeeder = services.GetRequiredService<HubDbSeeder>();
                InitializeDbContext<HubMigrationsDbContext>(
                    services,
                    (db) => hubSeeder.Seed(db),
                    initialize, seed, null);

                // Ensure database for 'AiAttainContext'
                AiAttainDbSeeder aiSeeder = services.GetRequiredService<AiAttainDbSeeder>();
                InitializeDbContext<AiAttainMigrationsDbContext>(
                    services,
                    (db) => aiSeeder.Seed(db),
                    initialize, seed, null);

                // Ensure database for 'SourcesDbContext'
                SourcesDbSeeder sourcesDbSeeder = services.GetRequiredService<SourcesDbSeeder>();
                InitializeDbContext<SourcesMigrationsDbContext>(
                    services,
                    (db) => sourcesDbSeeder.Seed(db),
                    initialize, seed, null);

                // Ensure database for 'ScimMigrationsDbContext'
                InitializeDbContext<ScimMigrationsDbContext>(
                services,
                null,
                initialize, seed, null);

                // Reached only if the steps above did not throw; reads the AI module setting and
                // the first organisation to print a summary, and a null organisation prints as
                // empty text.
                AttainDbContext attainCtx = services.GetRequiredService<AttainDbContext>();
                string supported = attainCtx.Set<REFSetting>().GetSetting<string>(x => x.AiModuleEnabled);
                COROrg self = attainCtx.Set<COROrg>().AsEnumerable().FirstOrDefault();
                WriteConsole.Info($"Database for '{self}' is up, and supported by {supported}");
                WriteConsole.Info($"Done.");
            }
            catch (MigrationBridgeException bridgeEx)
            {
                // A failed bridge is the only error rethrown here, after a critical log entry, so
                // the exception leaves this method and startup goes no further.
                WriteConsole.Error($"FATAL — cannot bridge database to EF Core: {bridgeEx.Message}");
                ILogger<LogsDbContext> logger = services.GetRequiredService<ILogger<LogsDbContext>>();
                logger.LogCritical(bridgeEx, "Startup aborted: the database could not be bridged from EF6 to EF Core.");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and swallowed, and the builder is returned as if
                // initialization had finished.
                WriteConsole.Error($"while creating the DB: {ex.Message}");
                ILogger<LogsDbContext> logger = services.GetRequiredService<ILogger<LogsDbContext>>();
                logger.LogError(ex, $"An error occurred while creating the DB.");
            }
            finally
            {
                stopWatch.Stop();
                WriteConsole.Time($"storage initialization time {stopWatch.Elapsed}");
            }

            return builder;

        }

        /// <summary>
        /// Thrown when the existing database cannot be safely bridged from EF6 onto EF Core.
        /// </summary>
        public sealed class MigrationBridgeException : Exception
        {
            /// <summary>
            /// A separate type so the catch in CreateDbIfNotExists can tell bridge failures apart
            /// from other errors and rethrow them.
            /// </summary>
            public MigrationBridgeException(string message) : base(message) { }
        }
    }
}
