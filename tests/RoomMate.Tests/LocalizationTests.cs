/*
 * Tests that Localizer.Localize turns a key and its arguments into text, that a culture with no
 * texts of its own falls back to the neutral text, and that several keys are joined into one
 * sentence.
 */
using System.Globalization;
using SyreTor.Localization;
using Xunit;

namespace RoomMate.Tests
{
    public class LocalizationTests
    {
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
            // The UI culture is shared with other tests running on the same thread, so it is
            // restored in finally even if an assertion fails.
            var previous = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("sv-SE");
                Assert.Equal("All day", Localizer.Localize(ScreenTexts.AllDay));
                // A localizer created without a name takes the current UI culture.
                Assert.Equal("sv-SE", Localizer.CreateLocalizer().CurrentCulture.Name);
            }
            finally
            {
                CultureInfo.CurrentUICulture = previous;
            }
            // Naming the culture gives the same fallback without touching the thread's culture.
            var swedish = Localizer.CreateLocalizer("sv-SE");
            Assert.Equal("All day", swedish.Localize(ScreenTexts.AllDay.AsLocalizable()));
            Assert.Equal("sv-SE", swedish.CurrentCulture.Name);
        }

        [Fact]
        public void SeveralKeysJoinWithEveryKeyAfterTheFirstUncapitalized()
        {
            // Two keys become one phrase, for example "All users" plus "Account creation" gives
            // "All users account creation".
            Assert.Equal("All users account creation", Localizer.Localize(Menus.AllUsers, Labels.AccountCreation));
            // A non-string argument, here the number 5, is formatted into the text.
            Assert.Equal("Moved successfully to 5", Localizer.Localize(Emails.Moved, 5));
        }
    }
}
