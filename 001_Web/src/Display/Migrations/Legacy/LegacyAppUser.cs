/*
 * Holds one AppUser record; LegacyData.Load keeps only the first one read.
 */
namespace Display.Migrations.Legacy
{
    internal class LegacyAppUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowHelp { get; set; }
    }
}
