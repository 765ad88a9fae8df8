/*
 * Adds the first-run checks to the account fields. Both passwords and a data source are required,
 * the activation code is required only under multi-tenancy, and the licence box must be ticked.
 */
using System.Collections.Generic;
using SyreTor;
using SyreTor.Localization;
using RoomMate.Web.Domain;
using RoomMate.Web.Validation;

namespace RoomMate.Web.Models
{
    // First-run setup (Setup/Index -> Account/Create): the administrator account and the data source.
    public class CreateAccountViewModel : AccountViewModel
    {
        [RequiredLocalized]
        public override string Password { get; set; }

        [RequiredLocalized]
        public override string RepeatPassword { get; set; }

        [RequiredLocalized]
        public string DataSource { get; set; }

        [RequiredInMultiTenancy]
        [TenantActivationCodeValidator]
        public string ActivationCode { get; set; }

        [MustBeTrue]
        public bool EULA { get; set; }

        /// <summary>
        /// Read from DataSourceFunctions on each access, for the data source choice.
        /// </summary>
        public IEnumerable<string> DataSourceNames => DataSourceFunctions.GetDataSourceNames();

        public bool IsMultiTenant => Constants.IsMultiTenant;
    }
}
