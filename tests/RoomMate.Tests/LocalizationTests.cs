using System;
using System.Globalization;
using System.Linq;
using SyreTor.Localization;
using SyreTor.Services;
using Tallerel.Localization;
using Xunit;

namespace RoomMate.Tests
{
    public class LocalizationTests
    {
        // Labels members that differ from an older member only in case; one .resources file cannot hold both names.
        private static readonly string[] CaseTwins = { "before", "days", "minutes", "TimeZone" };

        [Fact]
        public void EveryKeyOfEveryLocalizationEnumHasANeutralText()
        {
            var provider = new DefaultLocalizationResourceProvider();
            var types = typeof(Localizer).Assembly.GetTypes().Where(t => t.IsEnum && t.Namespace == "SyreTor.Localization").ToList();
            Assert.Equal(13, types.Count);

            var missing = types.SelectMany(t => Enum.GetValues(t).Cast<object>())
                .Select(Localizer.ConvertToLocalizable)
                .Where(l => provider.GetString(l.ResourceClassName, l.Key, CultureInfo.InvariantCulture) == null)
                .Select(l => l.Key);
            Assert.Equal(CaseTwins, missing.OrderBy(k => k, StringComparer.OrdinalIgnoreCase));
        }

        [Fact]
        public void TextComesFromTheSourceDefaultOrTheKeyAndTakesArguments()
        {
            Assert.Equal("Welcome to Oslo", Localizer.Localize(Emails.Welcome, "Oslo"));
            Assert.Equal("The field Email is required.", Localizer.Localize(Messages.TheFieldIsRequired, "Email"));
            Assert.Equal("days", Localizer.Localize(Labels.days));
        }

        [Fact]
        public void CultureWithoutItsOwnTextsFallsBackToTheNeutralText()
        {
            var previous = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("sv-SE");
                Assert.Equal("All day", Localizer.Localize(ScreenTexts.AllDay));
                Assert.Equal("sv-SE", Localizer.CreateLocalizer().CurrentCulture.Name);
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
            var swedish = Localizer.CreateLocalizer("sv-SE");
            Assert.Equal("All day", swedish.Localize(ScreenTexts.AllDay.AsLocalizable()));
            Assert.Equal("sv-SE", swedish.CurrentCulture.Name);
        }

        [Fact]
        public void SeveralKeysJoinWithEveryKeyAfterTheFirstUncapitalized()
        {
            Assert.Equal("All users account creation", Localizer.Localize(Menus.AllUsers, Labels.AccountCreation));
            Assert.Equal("Moved successfully to 5", Localizer.Localize(Emails.Moved, 5));
        }

        [Fact]
        public void ItemLicenseLimitsFollowUsageAndZeroLicensesIsTrial()
        {
            var used = 9;
            var license = new ItemLicense(10, () => used);
            Assert.True(license.IsLicensed);
            Assert.Equal(90.0M, license.UsagePercent);
            Assert.False(license.LimitReached);
            used = 10;
            Assert.True(license.LimitReached);
            Assert.Equal(0, license.RemainingLicenses);

            var trial = new ItemLicense(0, () => 0);
            Assert.True(trial.IsTrial);
            Assert.Equal(100.0M, trial.UsagePercent);
            Assert.True(trial.LimitReached);
        }
    }
}
