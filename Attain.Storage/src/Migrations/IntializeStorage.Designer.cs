using System;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Attain.Storage.Migrations
{
    [DbContext(typeof(AttainDbContext))]
    [Migration("20260520135754_IntializeStorage")]
    partial class IntializeStorage
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "4.2.237.37018");

            modelBuilder.Ignore<Attain.Contract.Schedule.Schedule>();
            modelBuilder.Ignore<Attain.Contract.Schedule.SchedulePhase>();
            modelBuilder.Ignore<Attain.Contract.Schedule.ContentType>();
            modelBuilder.Ignore<Attain.Contract.Schedule.ContentAdditionType>();
            modelBuilder.Ignore<Attain.Contract.Schedule.Content>();

            modelBuilder.Entity("Attain.Storage.Models.DatabaseSchedule", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<DateTime?>("Date")
                        .HasColumnType("datetime2");

                    b.Property<int?>("DayOfTheWeek")
                        .HasColumnType("int");

                    b.Property<int?>("Day_Interval")
                        .HasColumnType("int");

                    b.Property<bool>("IsForever")
                        .HasColumnType("bit");

                    b.Property<bool>("IsWeb")
                        .HasColumnType("bit");

                    b.Property<int?>("Month")
                        .HasColumnType("int");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("NthWeek")
                        .HasColumnType("int");

                    b.Property<int?>("Week_Interval")
                        .HasColumnType("int");

                    b.Property<DateTime?>("When")
                        .HasColumnType("datetime(6)");

                    b.HasKey("Id");

                    b.ToTable("Schedule");
                });

            modelBuilder.Entity("Attain.Storage.Models.DatabaseSchedulePhase", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"), 1L, 1);

                    b.Property<int?>("DayOfTheWeek")
                        .HasColumnType("int");

                    b.Property<int?>("Day_Interval")
                        .HasColumnType("int");

                    b.Property<bool>("IsWeb")
                        .HasColumnType("bit");

                    b.Property<int?>("Month")
                        .HasColumnType("int");

                    b.Property<int?>("NthWeek")
                        .HasColumnType("int");

                    b.Property<int?>("ScheduleId")
                        .HasColumnType("int");

                    b.Property<int?>("Week_Interval")
                        .HasColumnType("int");

                    b.Property<DateTime?>("When")
                        .HasColumnType("datetime(6)");

                    b.HasKey("Id");

                    b.HasIndex("ScheduleId");

                    b.ToTable("SchedulePhase");
                });

            modelBuilder.Entity("Attain.Storage.Models.DatabaseSchedulePhase", b =>
                {
                    b.HasOne("Attain.Storage.Models.DatabaseSchedule", null)
                        .WithMany("Phases")
                        .HasForeignKey("ScheduleId");
                });
#pragma warning restore 612, 618
        }
    }
}
