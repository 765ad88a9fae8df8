/*
 * A display screen bound to exactly one room, reached through a ForeignKey holder keyed by RoomId
 * and given LoadRoom. It overrides the base screen's hooks so that display items, interaction
 * features, defect options, commands and details all refer to that one room. Display items come
 * from the room. A recoverable Exchange failure becomes a data-unavailable item. The first item is
 * then replaced by a merged today item, and each item is stamped with the combined interaction
 * features. IsEnabled doubles as the association state that Associate and Deassociate toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Exchange.WebServices.Data;

using Tallerel.Utils;
using RoomMate.Web.Domain;
using RoomMate.Web.Models;

namespace SyreTor.Models
{
    public class RoomDisplayScreen : DisplayScreen
    {
        /// <summary>
        /// RoomId and RoomAtDisplay both read and write this same holder.
        /// </summary>
        private readonly ForeignKey<RoomAtDisplay> _roomForeignKey;

        public sealed override DisplayScreenType Type => DisplayScreenType.Room;

        public RoomDisplayScreen() : base()
        {
            _roomForeignKey = new ForeignKey<RoomAtDisplay>(LoadRoom);
            IsEnabled = true;
            ConfirmationEnabled = false;
            // Default confirmation window limits; confirmation itself starts disabled.
            ConfirmationDeadlineLimit = 15;
            ConfirmationInAdvanceLimit = 5;
            PinCodeRequired = false;
            BookingEnabled = true;
            ReschedulingEnabled = true;

            // Starts with empty lists, so GetDefectOptions can enumerate without a null check
            // unless the list is replaced.
            RoomDefectOptions = new List<RoomDefectOption>();
            Tags = new List<Tag>();
        }

        public override bool IsActive => IsEnabled;

        public bool IsEnabled { get; set; }

        public int RoomId
        {
            get => _roomForeignKey.Key;
            set => _roomForeignKey.Key = value;
        }
        public RoomAtDisplay RoomAtDisplay
        {
            get => _roomForeignKey.Value;
            set => _roomForeignKey.Value = value;
        }
        public List<RoomDefectOption> RoomDefectOptions { get; set; }
        public List<Tag> Tags { get; set; }

        public bool ShowRoomImage { get; set; }

        public bool ShowMeetinglistButton { get; set; }

        /// <summary>
        /// Dereferences RoomAtDisplay, so a room must be resolvable for this to work.
        /// </summary>
        public override string Name => RoomAtDisplay.DisplayName;

        public override RoomInteractionFeatures ConfiguredInteractionFeatures =>
            new RoomInteractionFeatures
            {
                BookingEnabled = this.BookingEnabled,
                ConfirmationEnabled = this.ConfirmationEnabled,
                ReschedulingEnabled =  this.ReschedulingEnabled,
                ConfirmationInAdvanceLimit = ConfirmationInAdvanceLimit,
                ConfirmationDeadlineLimit = ConfirmationDeadlineLimit,
                PinCodeRequired = PinCodeRequired
            };

        public int ConfirmationInAdvanceLimit {get; set;}
        public int ConfirmationDeadlineLimit {get; set;}
        public bool BookingEnabled {get; set;}
        public bool ConfirmationEnabled {get; set;}
        public bool ReschedulingEnabled {get; set;}
        public bool PinCodeRequired {get; set;}

        public override IEnumerable<int> GetAssociatedRoomsIds()
        {
            // A one-element sequence, because this screen type serves a single room.
            return RoomId.ToEnumerable();
        }

        public override bool IsAssociatedWith(RoomAtDisplay room)
        {
            if (room == null)
                throw new ArgumentNullException(nameof(room));
            // Matches by id only, not by reference.
            return room.Id == this.RoomId;
        }

        public override void Associate(RoomAtDisplay room)
        {
            if (!this.IsAssociatedWith(room))
                throw new InvalidOperationException();

            // Only flips IsEnabled; the room link itself does not change.
            IsEnabled = true;
        }

        public override void Deassociate(RoomAtDisplay room)
        {
            if (!this.IsAssociatedWith(room))
                throw new InvalidOperationException();

            IsEnabled = false;
        }

        public void SetEnabled(bool enabled)
        {
            // Passes the screen's own room, so the association check compares that room's Id with
            // RoomId.
            if (enabled)
                Associate(RoomAtDisplay);
            else
                Deassociate(RoomAtDisplay);
        }

        /// <summary>
        /// Failures other than the three recoverable cases caught below propagate to the caller.
        /// </summary>
        public override async Task<IEnumerable<DisplayItem>> GetDisplayItemsAsync()
        {
            var items = new List<DisplayItem>();
            try
            {
                var lookup = await RoomAtDisplay.GetDisplayItemsAsync(this);
                items.AddRange(lookup);
            }
            catch (CircuitBreakerOpenException ex) when ((ex.InnerException as ServiceResponseException)?.IsPotentiallyRecoverable() == true)
            {
                // A circuit-breaker trip counts as recoverable only when its inner exception is a
                // recoverable ServiceResponseException.
                items.Add(DisplayItem.CreateDataUnavailableDisplayItem());
            }
            catch (ServiceResponseException ex) when (ex.IsPotentiallyRecoverable())
            {
                items.Add(DisplayItem.CreateDataUnavailableDisplayItem());
            }
            catch (StaleDataException)
            {
                items.Add(DisplayItem.CreateDataUnavailableDisplayItem());
            }
           
            // Merge builds the today item from the whole list, and it then takes the place of the
            // first entry.
            var todayDisplayItem = DisplayItemBuilder.Merge(items);
            items.RemoveAt(0);
            items.Insert(0, todayDisplayItem);

            foreach (var displayItem in items)
            {
                // Computed again for each item, although each call gets the same room.
                displayItem.InteractionFeatures = GetRoomInteractionFeatures(RoomAtDisplay);
            }
            return items;
        }

        protected override ScreenSecurity GetScreenSecurity()
        {
            var screenSecurity = new ScreenSecurity();
            
            // Only the PIN code is set; the rest of ScreenSecurity keeps its defaults.
            screenSecurity.PinCode = Tenant.GetConfigurationValue(cfg => cfg.DisplaySolutionPinCode);

            return screenSecurity;
        }

        public RoomInteractionFeatures GetRoomInteractionFeatures(RoomAtDisplay room)
        {
            try
            {
                // This ArgumentException is caught below, so a foreign room yields default
                // features instead of an error.
                if (!IsAssociatedWith(room))
                    throw new ArgumentException("This screen is not associated with room: " + room.Id);

                // Without a tenant or effective features, every feature falls back to its default.
                if(Tenant == null || EffectiveInteractionFeatures ==null)
                    return new RoomInteractionFeatures();

                var config = Tenant.GetRoomDisplayScreenFor(room);
              
                // Booking and rescheduling need both the effective features and the tenant's
                // screen config; for example, effective booking true with config booking false
                // gives false. Confirmation follows only the effective features, and the PIN and
                // limits follow only the config.
                return new RoomInteractionFeatures()
                {
                    BookingEnabled = (EffectiveInteractionFeatures.BookingEnabled) && config.BookingEnabled,
                    ReschedulingEnabled = (EffectiveInteractionFeatures.ReschedulingEnabled && config.ReschedulingEnabled),
                    PinCodeRequired = config.PinCodeRequired,
                    ConfirmationEnabled = (EffectiveInteractionFeatures.ConfirmationEnabled),
                    ConfirmationDeadlineLimit = config.ConfirmationDeadlineLimit,
                    ConfirmationInAdvanceLimit = config.ConfirmationInAdvanceLimit
                };
            }
            catch (Exception)
            {
                // This is here just to ensure that something happens if someone wraps this method
            }
            // Reached only after an exception, returning default features.
            return new RoomInteractionFeatures();
        }

        protected override List<RoomDefectOptionViewModel> GetDefectOptions()
        {
            // Only enabled entries are kept. IsTriggered comes from the room-level entry, and all
            // other fields come from the tenant's defect option with the same id.
            return RoomDefectOptions
                .Where(roomDefectOption => roomDefectOption.Enabled)
                .Select(roomDefectOption => new {roomDefectOption, defectOption = Tenant.GetDefectOptionById(roomDefectOption.DefectOptionId)})
                .Select(a => new RoomDefectOptionViewModel
                {
                    ConfirmationText = a.defectOption.ConfirmationText,
                    IsTriggered = a.roomDefectOption.IsTriggered,
                    AllowCommentAtScreen = a.defectOption.AllowCommentAtScreen,
                    DisplayName = a.defectOption.DisplayName,
                    Email = a.defectOption.Email,
                    Id = a.defectOption.Id
                }).ToList();
        }

        public override async Task<RoomInteractionResult> ExecuteCommandAsync(RoomInteractionCommand command)
        {
            // A RoomId of zero or less means "unspecified" and is filled in; for example, 0
            // becomes the screen's room 12, while 7 against room 12 throws.
            if (command.RoomId > 0 && command.RoomId != this.RoomAtDisplay.Id)
                throw new ArgumentException("Command must represent a room that this screen is associated with", nameof(command));
            command.RoomId = this.RoomAtDisplay.Id;

            return await base.ExecuteCommandAsync(command);
        }

        protected override RoomAtDisplay GetRoomById(int id)
        {
            var room = this.RoomAtDisplay;
            // Short-circuits to the screen's own room and leaves other ids to the base lookup.
            if (room.Id == id)
                return room;
            return base.GetRoomById(id);
        }

        protected override ScreenDetail GetDetail()
        {
            var screenDetail = GetDetail(RoomAtDisplay);
            // A null ImagePath hides the room image when ShowRoomImage is off.
            if (!ShowRoomImage)
                screenDetail.ImagePath = null;
            return screenDetail;
        }

        protected override ScreenVisibility GetScreenVisibility()
        {
            var screenVisibility = base.GetScreenVisibility();
            // Keeps the base visibility settings and only overrides the meeting list button.
            screenVisibility.ShowMeetinglistButton = ShowMeetinglistButton;
            return screenVisibility;
        }
    }
}
