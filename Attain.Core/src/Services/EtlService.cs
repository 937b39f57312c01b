/*
 * Runs the ETL import through Utility.Etl, reads its latest log, and defines the CsvHelper mapping
 * and validation for imported person records. EtlRecordMap binds ten named CSV headers to
 * EtlRecord properties and attaches length checks. EtlRecordMemberMapExtensions supplies the
 * required and optional checks, plus error messages that report the failing field's index.
 */
using Newtonsoft.Json;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
  [ServiceFilter, ServiceExport(typeof(IEtlService), typeof(ICoreService), DependencyScope.Scoped)]
  public class EtlService : CoreService, IEtlService
  {
    public EtlService(CoreDependencies coreDependencies) : base(coreDependencies) { }

    /// <summary>
    /// Forwards the raw bytes, uri and extract source unchanged and returns the utility's integer
    /// result.
    /// </summary>
    public async Task<int> PerformETLAsync(byte[] data, string uri, Attain.Contract.Enums.ExtractSource source)
    {
      return await Utility.Etl.PerformETLAsync(data, uri, source);
    }

    public async Task<ICollection<EtlLogModel>> GetLatestLogAsync()
    {
      return await Utility.Etl.GetLatestLogAsync();
    }
  }

  public class EtlRecordMap : ClassMap<EtlRecord>
  {
    public const string FIELD_ASSOCIATEID = "associate_id";
    public const string FIELD_DISPLAYNAME = "display_name";
    public const string FIELD_EMAIL = "email_address";
    public const string FIELD_FIRSTNAME = "first_name";
    public const string FIELD_LASTNAME = "last_name";
    public const string FIELD_LOGIN = "login";
    public const string FIELD_MANAGERID = "manager_id";
    public const string FIELD_PREFIX = "name_prefix";
    public const string FIELD_SUFFIX = "name_suffix";
    public const string FIELD_VISIBLE = "visible";

    /// <summary>
    /// Every mapped column is limited to 4000 characters, so a 4001-character value fails
    /// validation.
    /// </summary>
    public const int MAXFIELDSIZE = 4000;

    /// <summary>
    /// Collects all ten header names in one array, in the same order as the constants above.
    /// </summary>
    public static readonly string[] VALID_FIELDS =
    {
        FIELD_ASSOCIATEID,
        FIELD_DISPLAYNAME,
        FIELD_EMAIL,
        FIELD_FIRSTNAME,
        FIELD_LASTNAME,
        FIELD_LOGIN,
        FIELD_MANAGERID,
        FIELD_PREFIX,
        FIELD_SUFFIX,
        FIELD_VISIBLE
    };

    /// <summary>
    /// Five columns (associate_id, email_address, first_name, last_name, login) must be present and
    /// non-empty. display_name, name_prefix, name_suffix and visible may be absent from the header.
    /// manager_id is not marked Optional, so the column must exist, but its value may be empty.
    /// </summary>
    public EtlRecordMap()
    {
      Map(m => m.AssociateId)
        .Name(FIELD_ASSOCIATEID)
        .ValidateMaxLength(MAXFIELDSIZE);

      Map(m => m.DisplayName)
        .Name(FIELD_DISPLAYNAME)
        .Optional()
        .ValidateMaxLengthOptional(MAXFIELDSIZE);

      Map(m => m.EmailAddress)
        .Name(FIELD_EMAIL)
        .ValidateMaxLength(MAXFIELDSIZE);

      Map(m => m.FirstName)
        .Name(FIELD_FIRSTNAME)
        .ValidateMaxLength(MAXFIELDSIZE);

      Map(m => m.LastName)
        .Name(FIELD_LASTNAME)
        .ValidateMaxLength(MAXFIELDSIZE);

      Map(m => m.Login)
        .Name(FIELD_LOGIN)
        .ValidateMaxLength(MAXFIELDSIZE);

      Map(m => m.ManagerId)
        .Name(FIELD_MANAGERID)
        .ValidateMaxLengthOptional(MAXFIELDSIZE);

      Map(m => m.NamePrefix)
        .Name(FIELD_PREFIX)
        .Optional()
        .ValidateMaxLengthOptional(MAXFIELDSIZE);

      Map(m => m.NameSuffix)
        .Name(FIELD_SUFFIX)
        .Optional()
        .ValidateMaxLengthOptional(MAXFIELDSIZE);

      // visible falls back to "1" through Default when no value is supplied.
      Map(m => m.Visible)
        .Name(FIELD_VISIBLE)
        .Default("1")
        .Optional()
        .ValidateMaxLengthOptional(MAXFIELDSIZE);
    }
  }

  public static class EtlRecordMemberMapExtensions
  {
    public static MemberMap<EtlRecord, string> ValidateMaxLength(this MemberMap<EtlRecord, string> source, int maxLength)
    {
      // Both checks share one predicate, so the message function decides which one failed: an
      // empty field gets the required message, and a 4001-character field gets the too-long
      // message.
      return source.Validate(a => RequiredValidator(a) && MaxLengthValidator(a, maxLength),
          a => !RequiredValidator(a) ? RequiredInvalidMessage(a) : MaxLengthInvalidMessage(a, maxLength));
    }
    public static MemberMap<EtlRecord, string> ValidateMaxLengthOptional(this MemberMap<EtlRecord, string> source, int maxLength)
    {
      return source.Validate(a => OptionalMaxLengthValidator(a, maxLength), a => MaxLengthInvalidMessage(a, maxLength));
    }

    public static bool RequiredValidator(ValidateArgs args)
    {
      return !string.IsNullOrEmpty(args.Field);
    }
    public static string RequiredInvalidMessage(ValidateArgs args)
    {
      return $"A field at index [{args.Row.CurrentIndex}] is required, but empty string found.";
    }
    public static bool MaxLengthValidator(ValidateArgs args, int maxLength)
    {
      // For a null field, the lifted comparison null <= maxLength is false, so null fails this
      // check.
      return args.Field?.Length <= maxLength;
    }
    public static bool OptionalMaxLengthValidator(ValidateArgs args, int maxLength)
    {
      // Empty or null passes, so only the length of a value that is present is limited.
      return string.IsNullOrEmpty(args.Field) || args.Field.Length <= maxLength;
    }
    public static string MaxLengthInvalidMessage(ValidateArgs args, int maxLength)
    {
      return $"A field at index [{args.Row.CurrentIndex}] is too long. Maximum allowed length is {maxLength}.";
    }
  }
}
