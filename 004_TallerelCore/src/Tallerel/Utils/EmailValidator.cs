using System;
using System.Text.RegularExpressions;

namespace Tallerel.Utils
{
    /// <summary>Checks that a text has the form of an e-mail address (local@domain.tld), no more.</summary>
    public class EmailValidator
    {
        private static readonly Regex EmailPattern = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*" +
            @"@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static EmailValidator Default { get; } = new EmailValidator();

        public bool IsValidEmail(string email)
        {
            // Null or blank text fails first. The 254 limit counts the untrimmed text, while the
            // pattern sees it trimmed, so spaces at either end still pass.
            return !string.IsNullOrWhiteSpace(email) && email.Length <= 254 && EmailPattern.IsMatch(email.Trim());
        }
    }
}
