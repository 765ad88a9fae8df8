/*
 * Holds license counting and display polling results. ScreenTypeLicence stores license counts
 * capped to the int range and calls its usage delegates on every read of a remaining count, so
 * results track live usage. DisplayStatusResult collects per-screen poll statuses and answers
 * whether any screen is poll-idle and whether any of those lacks an admin mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyreTor.Models;

namespace SyreTor.Services
{
    public class ScreenTypeLicence
    {
        private readonly Func<int> usageCounter;
        private readonly Func<int> _interactivityUsageCounter;

        public int NumberOfInteractivityLicenses { get; private set; }

        /// <summary>
        /// Can go negative when the counter reports more use than there are licenses.
        /// </summary>
        public int RemainingInteractivityLicenses => NumberOfInteractivityLicenses - _interactivityUsageCounter.Invoke();

        public string Name { get; set; }

        public bool IsTrial => !IsLicensed;

        /// <summary>
        /// Zero or negative counts mean unlicensed, which IsTrial reports.
        /// </summary>
        public bool IsLicensed => NumberOfLicenses > 0;

        public int NumberOfLicenses { get; private set; }

        public int RemainingLicenses => NumberOfLicenses - usageCounter.Invoke();

        /// <summary>
        /// Caps the count before chaining; the interactivity count is zero and its counter always
        /// returns 0.
        /// </summary>
        public ScreenTypeLicence(long numberOfLicenses, Func<int> usageCounter)
            : this(
                numberOfLicenses >= int.MaxValue ? int.MaxValue : (int)numberOfLicenses, 
                0,
                usageCounter,
                () => 0)
        {
        }

        public ScreenTypeLicence(long numberOfLicenses, long numberOfInteractivityLicenses, Func<int> usageCounter, Func<int> interactivityUsageCounter)
        {
            // Values at or above int.MaxValue are stored as int.MaxValue, e.g. a summed count of
            // 4294967294 becomes 2147483647.
            NumberOfLicenses = numberOfLicenses >= int.MaxValue ? int.MaxValue : (int)numberOfLicenses;

            this.usageCounter = usageCounter;
            _interactivityUsageCounter = interactivityUsageCounter;
            NumberOfInteractivityLicenses = numberOfInteractivityLicenses >= int.MaxValue ? int.MaxValue : (int)numberOfInteractivityLicenses;
        }
    }

    public class DisplayStatusResult
    {
        readonly IList<DisplayScreenStatus> _results;

        public DisplayStatusResult()
        {
            _results = new List<DisplayScreenStatus>();
        }

        public void AddStatus(DisplayScreenStatus screenStatus)
        {
            _results.Add(screenStatus);
        }

        public bool AdminMailNotSent
        {
            // True if any poll-idle status was recorded with mailSentToAdmin false; statuses of
            // other kinds are ignored.
            get { return _results.Count(s => s.status == DisplayStatus.PollIdle && s.mailSentToAdmin == false) > 0; }
        }

        public void AddStatus(DisplayScreen screen, DisplayStatus status, bool mailSentToAdmin)
        {
            AddStatus(new DisplayScreenStatus { screen = screen, status = status, mailSentToAdmin = mailSentToAdmin});
        }

        public bool HasErrors
        {
            get { return _results.Count(s => s.status == DisplayStatus.PollIdle) > 0; }
        }

        public IList<DisplayScreenStatus> GetPollIdleDisplays()
        {
            // Returns a new list, so callers can change it without touching the stored results.
            return _results.Where(s => s.status == DisplayStatus.PollIdle).ToList();
        }
    }

    public class DisplayScreenStatus
    {
        public DisplayScreen screen { get; set; }
        public DisplayStatus status { get; set; }
        public bool mailSentToAdmin { get; set; }
        public bool isActive { get; set; }
    }
}
