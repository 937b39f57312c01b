/*
 * Adds CsvHelper field checks to EtlRecord member maps. ValidateMaxLength needs a non-empty field
 * of at most maxLength characters, while ValidateMaxLengthOptional also accepts an empty or
 * missing one. With maxLength 5, "abcdef" fails both checks, and "" fails only the required one.
 */
using CsvHelper;
using CsvHelper.Configuration;

namespace Attain.Contract.Models
{
    public static class EtlRecordMemberMapValidationExtensions
    {
        public static MemberMap<EtlRecord, string> ValidateMaxLength(this MemberMap<EtlRecord, string> source, int maxLength)
        {
            return source.
                Validate(args => RequiredValidator(args) && MaxLengthValidator(args, maxLength));
        }

        public static MemberMap<EtlRecord, string> ValidateMaxLengthOptional(this MemberMap<EtlRecord, string> source, int maxLength)
        {
            return source.Validate(args => OptionalMaxLengthValidator(args, maxLength));
        }

        // - Predicate delegates for validation

        public static bool RequiredValidator(ValidateArgs args)
        {
            return !string.IsNullOrEmpty(args.Field);
        }

        public static bool MaxLengthValidator(ValidateArgs args, int maxLength)
        {
            // A null field makes the lifted comparison false, so it fails.
            return args.Field?.Length <= maxLength;
        }

        public static bool OptionalMaxLengthValidator(ValidateArgs args, int maxLength)
        {
            return string.IsNullOrEmpty(args.Field) || args.Field.Length <= maxLength;
        }
    }
}
