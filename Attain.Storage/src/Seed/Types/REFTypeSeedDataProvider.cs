/*
 * Seeds 24 REFType rows that classify records by subject: Organization and Individual types,
 * twelve Achievement types told apart by TypeMask, three types under "Achievement Deliverable
 * Target", and seven Note types. Each entry is keyed by a short string InternalRef, not an Id.
 * Subject ids come from a RoleConfigurator that RC resolves lazily when GetEntities first reads
 * it. Achievement types point at link types through AutoLinkTypeId, which matches Ids 8 and 9
 * seeded by REFLinkTypeSeedDataProvider. UpdateDefaults actions follow the three target entries
 * and the Chat note, each changing a single field.
 */
using System;
using System.Collections.Generic;

using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed.Types
{
    /// <summary>
    /// Of the three providers here, only this one has AttainDbSeederPriority, with the Types value.
    /// No entry sets Id, and RequiresIdentityInsert is not overridden.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Types)]
    public class REFTypeSeedDataProvider : SeedDataProviderBase<REFType>
    {
        /// <summary>
        /// InternalRef is the key selector here as well, but here it is a string code such as "org"
        /// or "out". Every code in this list is distinct, and the UpdateDefaults calls name entries
        /// by these same codes.
        /// </summary>
        public REFTypeSeedDataProvider(Lazy<RoleConfigurator> lazyRoleConfigurator)
            : base(e => e.InternalRef)
        {
            _lazyRoleConfigurator = lazyRoleConfigurator;
        }

        private Lazy<RoleConfigurator> _lazyRoleConfigurator;
        /// <summary>
        /// Same lazy pattern as in the link type provider: the configurator is created on the first
        /// RC read inside GetEntities, not when this provider is constructed.
        /// </summary>
        private RoleConfigurator RC { get => _lazyRoleConfigurator.Value; }

        /// <summary>
        /// Calls RC.GetSubject once per entry, 24 calls in all, for "Organization", "Individual",
        /// "Achievement", "Achievement Deliverable Target" and "Note". If any lookup throws,
        /// GetEntities returns no list.
        /// </summary>
        public override IList<SeedItem<REFType>> GetEntities()
        {
            // Every Achievement entry sets DeliverableOption to Optional and gives an
            // AutoLinkTypeId: 11 use 8 and only "hos" uses 9. Among them only "out" is active and
            // marked Default. "rpe" also sets ReqAgreeNote, and "pdv" sets ManagersHidden,
            // PeersHidden and Unlinkable. The Organization, Individual, target and Note entries
            // set neither Mask nor AutoLinkTypeId.
            return new List<SeedItem<REFType>>()
            .New(new REFType
            {
                InternalRef = "org",
                Title = "Organization",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Organization").Id,
                Default = true
            })
            .New(new REFType
            {
                InternalRef = "ind",
                Title = "Employee",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Individual").Id,
                Default = true,
            })
            .New(new REFType
            {
                InternalRef = "out",
                Title = "Outcome",
                Mask = TypeMask.Outcome,
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
                Default = true,
            })
            .New(new REFType
            {
                InternalRef = "tsk",
                Title = "Task",
                Mask = TypeMask.Task,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
            })
            .New(new REFType
            {
                InternalRef = "evt",
                Title = "Event",
                Mask = TypeMask.Event,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,

            })
            .New(new REFType
            {
                InternalRef = "hos",
                Title = "Hoshin Outcome",
                Mask = TypeMask.HoshinOutcome,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 9,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,

            })
            .New(new REFType
            {
                InternalRef = "stg",
                Title = "Strategic",
                Mask = TypeMask.Strategic,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
            })
            .New(new REFType
            {
                InternalRef = "rpe",
                Title = "Role Performance",
                Mask = TypeMask.RolePerformance,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
                ReqAgreeNote = true
            })
            .New(new REFType
            {
                InternalRef = "pdv",
                Title = "Professional Development",
                Mask = TypeMask.ProfessionalDevelopment,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
                ManagersHidden = true,
                PeersHidden = true,
                Unlinkable = true
            })
            .New(new REFType
            {
                InternalRef = "sgl",
                Title = "Strategic Goal",
                Mask = TypeMask.StrategicGoal,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
            })
            .New(new REFType
            {
                InternalRef = "obj",
                Title = "Objective",
                Mask = TypeMask.Objective,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,

            })
            .New(new REFType
            {
                InternalRef = "str",
                Title = "Strategy",
                Mask = TypeMask.Strategy,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,

            })
            .New(new REFType
            {
                InternalRef = "cnv",
                Title = "Canvas",
                Mask = TypeMask.Canvas,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,

            })
            .New(new REFType
            {
                InternalRef = "tct",
                Title = "Tactic",
                Mask = TypeMask.Tactic,
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement").Id,
                AutoLinkTypeId = 8,
                DeliverableOption = StrategyActivityDeliverableOption.Optional,
            })
            .New(new REFType
            {
                InternalRef = "nmr",
                Title = "Numeric",
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement Deliverable Target").Id,

            })
            .UpdateDefaults("nmr", d =>
            {
                // New seeds "nmr" with Active false, but this action sets Active to true, so any
                // entity the action reaches ends up active. "fin" and "pct" follow the same
                // pattern.
                d.Active = true;
            })
            .New(new REFType
            {
                InternalRef = "fin",
                Title = "Financial",
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement Deliverable Target").Id,
                Default = true,

            })
            .UpdateDefaults("fin", d =>
            {
                // Works as for "nmr"; "fin" is also the only target type with Default = true.
                d.Active = true;
            })
            .New(new REFType
            {
                InternalRef = "pct",
                Title = "Percentage",
                BuiltIn = true,
                Active = false,
                SubjectId = RC.GetSubject("Achievement Deliverable Target").Id
            })
            .UpdateDefaults("pct", d =>
            {
                // Works as for "nmr" and "fin", and is the last of the three target entries.
                d.Active = true;
            })
            .New(new REFType
            {
                InternalRef = "nch",
                Title = "Achievement Note",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
                Default = true,
            })
            .New(new REFType
            {
                InternalRef = "npr",
                Title = "Approval Note",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            })
            .New(new REFType
            {
                InternalRef = "ndc",
                Title = "Indicator Note",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            })
            .New(new REFType
            {
                InternalRef = "nml",
                Title = "Email",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            })
            .New(new REFType
            {
                InternalRef = "nct",
                Title = "Chat",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            })
            .UpdateDefaults("nct", a =>
            {
                // This action changes Title instead of Active, so an entity it is applied to ends
                // up with a title other than the "Chat" given in New. No other Note entry has an
                // UpdateDefaults action.
                a.Title = "Teams Chat";
            })
            .New(new REFType
            {
                InternalRef = "nst",
                Title = "Status Note",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            })
            .New(new REFType
            {
                InternalRef = "nrv",
                Title = "Review Note",
                BuiltIn = true,
                Active = true,
                SubjectId = RC.GetSubject("Note").Id,
            });
        }
    }
}
