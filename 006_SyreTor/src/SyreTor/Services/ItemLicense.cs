/*
 * Tracks a count-limited license for one kind of item. It compares a fixed number of licenses
 * against a usage count that is read again through the delegate on every query, so the derived
 * values always reflect current usage.
 */
using System;
using SyreTor.Services;


namespace SyreTor.Services
{
    public class ItemLicense
    {
        /// <summary>
        /// int.MaxValue marks an unlimited license, and UsagePercent reports zero for it.
        /// </summary>
        protected const int NoLimit = int.MaxValue;
        private readonly Func<int> usageCounter;

        public ItemLicense(int numberOfLicenses, Func<int> usageCounter)
        {
            NumberOfLicenses = numberOfLicenses;
            this.usageCounter = usageCounter;
        }

        public bool IsTrial
        {
            get { return !IsLicensed; }
        }
        /// <summary>
        /// Any positive count counts as licensed, while zero or a negative count makes the item a
        /// trial.
        /// </summary>
        public bool IsLicensed
        {
            get { return NumberOfLicenses > 0; }
        }
        public int NumberOfLicenses { get; private set; }
        public virtual int RemainingLicenses
        {
            // This is not clamped and can go negative, e.g. 5 licenses with 7 in use gives -2.
            get { return NumberOfLicenses - usageCounter.Invoke(); }
        }

        public decimal UsagePercent
        {
            get
            {
                if (NumberOfLicenses == NoLimit)
                    return 0.0M;

                // A zero count means any use is full use, so this returns 100 without dividing by
                // zero.
                if (NumberOfLicenses == 0)
                    return 100.0M;

                // This is integer division, so the result is truncated before it becomes a
                // decimal, e.g. 3 used of 8 gives 300 / 8 = 37.
                return 100 * this.usageCounter.Invoke() / NumberOfLicenses;
            }
        }
        public bool LimitReached
        {
            // This is true once usage meets or passes the count, and it reads the virtual
            // RemainingLicenses, so subclasses change when it fires.
            get { return RemainingLicenses <= 0; }
        }
    }
}
