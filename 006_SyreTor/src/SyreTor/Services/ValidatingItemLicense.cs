/*
 * Adds limit checking to ItemLicense. Subclasses name the near-limit and limit-reached message
 * types, and GetValidationMessages uses a LicenseAlertPolicy to return at most one message.
 */
using System;
using System.Collections.Generic;
using SyreTor.Services;


namespace SyreTor.Services
{
    public abstract class ValidatingItemLicense : ItemLicense
    {
        /// <summary>
        /// This is the same delegate passed to the base, kept here because the base field is
        /// private.
        /// </summary>
        private readonly Func<int> usageCounter;
        /// <summary>
        /// Unlike the base version, this never goes below zero and returns int.MaxValue when
        /// unlimited. LimitReached and the policy's remaining-count check both see these values.
        /// </summary>
        public override int RemainingLicenses
        {
            get
            {
                if (NumberOfLicenses == NoLimit)
                {
                    return NoLimit;
                }
                return Math.Max(NumberOfLicenses - usageCounter.Invoke(), 0);
            }
        }
        protected abstract LicenseMessageType LimitReachedMessage { get; }
        protected abstract LicenseMessageType LimitNearMessage { get; }

        protected ValidatingItemLicense(int numberOfLicenses, Func<int> usageCounter)
            : base(numberOfLicenses, usageCounter)
        {
            this.usageCounter = usageCounter;
        }

        public LicenceValidationMessage[] GetValidationMessages(LicenseAlertPolicy alertPolicy)
        {
            var messages = new List<LicenceValidationMessage>();
            // Limit reached takes precedence, and the near-limit check runs only when the limit is
            // not reached. For example, 10 licenses with 9 used leaves 1 remaining; that is not
            // reached, but the policy alerts at 90 percent and at 1 <= 2.
            if (LimitReached)
            {
                messages.Add(new LicenceValidationMessage { MessageType = LimitReachedMessage, Message = LimitReachedMessage.GetLocalizedMessage(NumberOfLicenses) });
            }
            else if (alertPolicy.AlertNearLimit(this))
            {
                messages.Add(new LicenceValidationMessage { MessageType = LimitNearMessage, Message = LimitNearMessage.GetLocalizedMessage(RemainingLicenses) });
            }
            return messages.ToArray();
        }
    }
}
