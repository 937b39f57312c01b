/*
 * EF Core model snapshot of the hub migrations context that describes two SQL Server tables,
 * ITGActToAtt and ITGActToAtt_History. EF Core migration tooling compares this snapshot with the
 * current model to work out what the next migration has to change, so it has to stay in step with
 * the mappings. Besides the two link ids, both tables carry audit, proxy, row-version and version
 * columns that are not declared on the entity classes themselves and so come from their base
 * types. The history table adds its own HistoryId key, a change type and a hidden flag.
 */
#pragma warning disable 1591

using System;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.Hub.Storage.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::Attain.Module.Hub.Storage.HubMigrationsDbContext))]
    partial class HubMigrationsDbContextModelSnapshot : global::Microsoft.EntityFrameworkCore.Infrastructure.ModelSnapshot
    {
        protected override void BuildModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // 128 is the SQL Server limit on identifier length.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes identity columns the default way to generate integer keys in this model.
            global::Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Attain.Module.Hub.Storage.Entities.ITGActToAtt", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    // The link key is an identity column, so the database assigns Id on insert.
                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                    b.Property<int>("ActionId")
                        .HasColumnType("int");

                    b.Property<int>("AttachmentId")
                        .HasColumnType("int");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("CreatedBy")
                        .HasColumnType("int");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("ModifiedBy")
                        .HasColumnType("int");

                    b.Property<int?>("ProxyId")
                        .HasColumnType("int");

                    // EF Core expects the database to supply this value on every insert and update
                    // and reads it back after saving.
                    b.Property<byte[]>("RowVersion")
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("varbinary(max)");

                    b.Property<int>("Version")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    // Same unique index as the one in the ITGActToAtt mapping.
                    b.HasIndex("ActionId", "AttachmentId")
                        .IsUnique()
                        .HasDatabaseName("IX_ActToAttLink");

                    // A null schema means the table is created in the database's default schema.
                    b.ToTable("ITGActToAtt", (string)null);
                });

            modelBuilder.Entity("Attain.Module.Hub.Storage.Entities.ITGActToAttHistory", b =>
                {
                    // The history table has its own identity key, separate from the link's Id.
                    b.Property<int>("HistoryId")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    global::Microsoft.EntityFrameworkCore.SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("HistoryId"));

                    b.Property<int>("ActionId")
                        .HasColumnType("int");

                    b.Property<int>("AttachmentId")
                        .HasColumnType("int");

                    b.Property<int>("ChangeType")
                        .HasColumnType("int");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("CreatedBy")
                        .HasColumnType("int");

                    b.Property<bool>("Hidden")
                        .HasColumnType("bit");

                    // Stores the Id of the link the history row belongs to. It is a plain column
                    // here, not a key or an identity, so one link can have many history rows.
                    b.Property<int>("Id")
                        .HasColumnType("int")
                        .HasColumnName("Id");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("datetime2");

                    b.Property<int>("ModifiedBy")
                        .HasColumnType("int");

                    b.Property<int?>("ProxyId")
                        .HasColumnType("int");

                    b.Property<byte[]>("RowVersion")
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("varbinary(max)");

                    b.Property<int>("Version")
                        .HasColumnType("int");

                    // HistoryId is the only key, and no index is defined on this table.
                    b.HasKey("HistoryId");

                    b.ToTable("ITGActToAtt_History", (string)null);
                });
#pragma warning restore 612, 618
        }
    }
}
