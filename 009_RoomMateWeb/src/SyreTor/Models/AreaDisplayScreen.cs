/*
 * An area screen covering several rooms. Its booking and rescheduling switches are its own two
 * flags, its PIN code comes from the tenant's display-solution setting, and its detail carries
 * only the logo.
 */
namespace SyreTor.Models
{
    public class AreaDisplayScreen : MultiRoomDisplayScreen
    {
        public sealed override DisplayScreenType Type => DisplayScreenType.Area;

        /// <summary>
        /// Each read builds a new instance, so edits made to the returned object are lost; set
        /// BookingEnabled or ReschedulingEnabled instead.
        /// </summary>
        public override RoomInteractionFeatures ConfiguredInteractionFeatures => new RoomInteractionFeatures { BookingEnabled = BookingEnabled, ReschedulingEnabled = ReschedulingEnabled };

        public bool BookingEnabled { get; set; }

        public bool ReschedulingEnabled { get; set; }

        protected override ScreenSecurity GetScreenSecurity() => new ScreenSecurity { PinCode = Tenant.GetConfigurationValue(cfg => cfg.DisplaySolutionPinCode) };

        protected override ScreenDetail GetDetail() => new ScreenDetail() { Logo = Logo };
    }
}
