/*
 * Boot-time switches for initializing, seeding and help content, plus optional seed admin and
 * organization names.
 */
namespace Attain.Contract
{
    public class StorageSettings
    {
        public bool InitAtBoot { get; set; }
        public bool SeedAtBoot { get; set; }
        public bool HelpAtBoot { get; set; }
        public string? SeedAdmin { get; set; }
        public string? SeedOrganization { get; set; }
    }
}
