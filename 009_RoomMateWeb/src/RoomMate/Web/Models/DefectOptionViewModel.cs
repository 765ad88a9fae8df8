/*
 * Backs the admin form for creating or editing a defect-reporting option. Data annotations enforce
 * required fields and length limits, and the second constructor fills the form from an existing
 * DefectOption.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using SyreTor.Localization;
using SyreTor.ViewData;
using RoomMate.Web.Domain;

namespace RoomMate.Web.Models
{
    public class DefectOptionViewModel : IAdminViewData
    {
        /// <summary>
        /// Stays null with the parameterless constructor and is set from the stored option by the
        /// copying constructor.
        /// </summary>
        public int? Id { get; set; }

        [RequiredLocalized]
        [StringLength(100, ErrorMessage = "The name listed on display cannot exceed 100 characters. ")]
        [DisplayName("Name of equipment")]
        public string Name { get; set; }

        /// <summary>
        /// The text shown on the screen has a 15-character limit, against 100 for Name.
        /// </summary>
        [RequiredLocalized]
        [StringLength(15, ErrorMessage = "The name listed on display cannot exceed 15 characters. ")]
        [DisplayName("Name listed on display (max 15 characters)")]
        public string DisplayName { get; set; }

        [DisplayName("Confirmation text")]
        public string ConfirmationText { get; set; }

        [DisplayName("Allow comments on screen")]
        public bool AllowCommentAtScreen { get; set; }

        [RequiredLocalized]
        [DisplayName("Error report e-mail recipient")]
        public string Email { get; set; }

        /// <summary>
        /// Starts as an empty list so views can enumerate it without a null check. The copying
        /// constructor does not fill it.
        /// </summary>
        public IEnumerable<DefectOption> DefectOptions = new List<DefectOption>();


        public DefectOptionViewModel()
        {
        }

        public DefectOptionViewModel(DefectOption defectOption)
        {
            Id = defectOption.Id;
            AllowCommentAtScreen = defectOption.AllowCommentAtScreen;
            ConfirmationText = defectOption.ConfirmationText;
            DisplayName = defectOption.DisplayName;
            Email = defectOption.Email;
            Name = defectOption.Name;
        }

        public string Caption => "Defect reporting";
        public Tab SelectedTab => Tab.Settings;
    }
}
