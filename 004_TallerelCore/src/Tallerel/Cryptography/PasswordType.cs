/*
 * Member names are written as the stored-string prefix, so renaming a member stops existing stored
 * strings from parsing.
 */
namespace Tallerel.Cryptography
{
    public enum PasswordType
    {
        SHA512,
        ECPassword,
        Sha256SaltedAndHashed
    }
}
