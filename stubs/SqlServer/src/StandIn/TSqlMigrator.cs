// Part of the SQL Server stand-in: Database.Migrate() on SQLite. The migrations of the code are
// written in T-SQL for SQL Server and are not run here. Instead the tables of the context's model
// that the database file lacks are created from the model (several contexts share one catalog, so
// tables that exist are left alone), text columns compare case-insensitively as under SQL Server's
// default collation, rowversion columns admit NULL (SQLite generates no value), index names are made unique in the file, and the context's migrations are recorded as applied in __EFMigrationsHistory.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace SqlServer.StandIn;

public class TSqlMigrator : IMigrator
{
    readonly IMigrationsAssembly _migrationsAssembly;
    readonly IHistoryRepository _historyRepository;
    readonly IRelationalDatabaseCreator _databaseCreator;
    readonly IMigrationsModelDiffer _modelDiffer;
    readonly IMigrationsSqlGenerator _sqlGenerator;
    readonly IMigrationCommandExecutor _executor;
    readonly IRelationalConnection _connection;
    readonly IRawSqlCommandBuilder _rawSqlCommandBuilder;
    readonly ICurrentDbContext _currentContext;
    readonly IRelationalCommandDiagnosticsLogger _commandLogger;
    readonly IDiagnosticsLogger<DbLoggerCategory.Migrations> _logger;

    public TSqlMigrator(
        IMigrationsAssembly migrationsAssembly,
        IHistoryRepository historyRepository,
        IRelationalDatabaseCreator databaseCreator,
        IMigrationsModelDiffer modelDiffer,
        IMigrationsSqlGenerator sqlGenerator,
        IMigrationCommandExecutor executor,
        IRelationalConnection connection,
        IRawSqlCommandBuilder rawSqlCommandBuilder,
        ICurrentDbContext currentContext,
        IRelationalCommandDiagnosticsLogger commandLogger,
        IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
    {
        _migrationsAssembly = migrationsAssembly;
        _historyRepository = historyRepository;
        _databaseCreator = databaseCreator;
        _modelDiffer = modelDiffer;
        _sqlGenerator = sqlGenerator;
        _executor = executor;
        _connection = connection;
        _rawSqlCommandBuilder = rawSqlCommandBuilder;
        _currentContext = currentContext;
        _commandLogger = commandLogger;
        _logger = logger;
    }

    /// <summary>
    /// Unlike EF Core's migrator, this builds the whole current model whatever targetMigration is.
    /// A target older than the applied migrations also removes nothing: EF Core would run their
    /// Down steps, while here history rows are only ever added.
    /// </summary>
    public void Migrate(string? targetMigration = null)
    {
        if (!_databaseCreator.Exists())
        {
            _databaseCreator.Create();
        }

        var commands = new List<MigrationCommand>();
        if (!_historyRepository.Exists())
        {
            commands.Add(Command(_historyRepository.GetCreateScript()));
        }

        IModel model = _currentContext.Context.GetService<IDesignTimeModel>().Model;
        (HashSet<string> existing, HashSet<string> indexNames) = ExistingTablesAndIndexes();
        List<MigrationOperation> operations = _modelDiffer.GetDifferences(null, model.GetRelationalModel())
            .Where(operation => operation switch
            {
                CreateTableOperation table => !existing.Contains(table.Name),
                CreateIndexOperation index => !existing.Contains(index.Table),
                _ => true,
            })
            .ToList();
        foreach (AddColumnOperation column in operations.OfType<CreateTableOperation>().SelectMany(t => t.Columns))
        {
            if (column.ClrType == typeof(string) && column.Collation is null)
            {
                column.Collation = "NOCASE";
            }
            // SQLite generates no rowversion, so such a column stays NULL on insert.
            if (column.IsRowVersion)
            {
                column.IsNullable = true;
            }
        }
        // An index name is unique per table on SQL Server but per database on SQLite.
        foreach (CreateIndexOperation index in operations.OfType<CreateIndexOperation>())
        {
            if (!indexNames.Add(index.Name))
            {
                index.Name = index.Table + "_" + index.Name;
                indexNames.Add(index.Name);
            }
        }
        commands.AddRange(_sqlGenerator.Generate(operations, model));

        HashSet<string> applied = _historyRepository.Exists()
            ? _historyRepository.GetAppliedMigrations().Select(row => row.MigrationId).ToHashSet(StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);
        string? target = targetMigration is null ? null : _migrationsAssembly.FindMigrationId(targetMigration) ?? targetMigration;
        var recorded = new List<string>();
        foreach (string id in _migrationsAssembly.Migrations.Keys.Order(StringComparer.Ordinal))
        {
            if (target is not null && string.CompareOrdinal(id, target) > 0)
            {
                break;
            }
            if (!applied.Contains(id))
            {
                commands.Add(Command(_historyRepository.GetInsertScript(new HistoryRow(id, ProductInfo.GetVersion()))));
                recorded.Add(id);
            }
        }

        _executor.ExecuteNonQuery(commands, _connection);

        _logger.Logger.LogInformation(
            "SQL Server stand-in: created {TableCount} table(s) of {Context} from its model; recorded {Migrations} as applied without running their T-SQL.",
            operations.OfType<CreateTableOperation>().Count(),
            _currentContext.Context.GetType().Name,
            recorded.Count == 0 ? "no migration" : string.Join(", ", recorded));
    }

    /// <summary>
    /// Runs synchronously, and the token is checked once before the work starts rather than passed
    /// into it, unlike EF Core's asynchronous migration.
    /// </summary>
    public Task MigrateAsync(string? targetMigration = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Migrate(targetMigration);
        return Task.CompletedTask;
    }

    public string GenerateScript(string? fromMigration = null, string? toMigration = null, MigrationsSqlGenerationOptions options = MigrationsSqlGenerationOptions.Default)
        => throw new NotSupportedException("The SQL Server stand-in does not script migrations; their T-SQL is for a real SQL Server.");

    /// <summary>
    /// EF Core compares the model with the migrations' snapshot and returns whether they differ;
    /// here the call always throws.
    /// </summary>
    public bool HasPendingModelChanges()
        => throw new NotSupportedException("The SQL Server stand-in builds the schema from the model and keeps no snapshot to compare.");

    MigrationCommand Command(string sql)
        => new(_rawSqlCommandBuilder.Build(sql), _currentContext.Context, _commandLogger);

    (HashSet<string> Tables, HashSet<string> Indexes) ExistingTablesAndIndexes()
    {
        var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var indexes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        _connection.Open();
        try
        {
            using var command = _connection.DbConnection.CreateCommand();
            command.CommandText = "SELECT type, name FROM sqlite_master WHERE type IN ('table', 'index')";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                (reader.GetString(0) == "table" ? tables : indexes).Add(reader.GetString(1));
            }
        }
        finally
        {
            _connection.Close();
        }
        return (tables, indexes);
    }
}
