/*
 * Extends ItemLicense for one screen type with a second, separate interactivity count that has its
 * own usage delegate.
 */
using System;
using SyreTor.Services;


namespace SyreTor.Services
{
    public class ScreenTypeLicence : ItemLicense
    {
        private readonly Func<int> _interactivityUsageCounter;

        public int NumberOfInteractivityLicenses { get; private set; }
        public int RemainingInteractivityLicenses
        {
            // Like the base RemainingLicenses, this is not clamped and can go negative.
            get { return NumberOfInteractivityLicenses - _interactivityUsageCounter.Invoke(); }
        }
        public string Name { get; set; }

        /// <summary>
        /// Without interactivity, both the interactivity count and its usage are zero, so
        /// RemainingInteractivityLicenses is zero.
        /// </summary>
        public ScreenTypeLicence(long numberOfLicenses, Func<int> usageCounter)
            : this(numberOfLicenses, 0, usageCounter, () => 0)
        {
        }

        /// <summary>
        /// Long counts at or above int.MaxValue are clamped to int.MaxValue, which ItemLicense
        /// treats as no limit; smaller values are cast as they are.
        /// </summary>
        public ScreenTypeLicence(long numberOfLicenses, long numberOfInteractivityLicenses, Func<int> usageCounter, Func<int> interactivityUsageCounter)
            : base(numberOfLicenses >= int.MaxValue ? int.MaxValue : (int) numberOfLicenses, usageCounter)
        {
            _interactivityUsageCounter = interactivityUsageCounter;
            NumberOfInteractivityLicenses = numberOfInteractivityLicenses >= int.MaxValue ? NoLimit : (int)numberOfInteractivityLicenses;
        }
    }
}
