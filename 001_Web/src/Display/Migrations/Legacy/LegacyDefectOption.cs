/*
 * One entry of the DefectOption collection, which LegacyData.Load returns sorted by Id.
 */
namespace Display.Migrations.Legacy
{
    internal class LegacyDefectOption
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ConfirmationText { get; set; }
        public bool AllowCommentAtScreen { get; set; }
        public string Email { get; set; }
    }
}
