/*
 * Decides from a host name whether a request targets the tenant-manager area, resolves the data
 * repository from the container, and reads or writes the administrator password. The password is
 * kept as text in a file under the tenant manager storage path. SetAdministratorPassword writes
 * that file and GetAdministratorPassword reads it back.
 */
using System;
using Tallerel;
using Tallerel.Cryptography;
using Tallerel.Web;
using SyreTor;
using RoomMate.Web.Data;

namespace RoomMate.Web.Tenancy;

public static class TenantManagerHelper
{
    public static bool IsTenantManagerUrlContext(this string host)
    {
        if (host == null) throw new ArgumentNullException(nameof(host));
        
        var subdomain = HttpContextUtils.GetSubdomain(host);
        // A null subdomain always yields false, even for a host ending in the checked domain;
        // otherwise an admin subdomain in any letter case, or that domain suffix, is enough.
        return subdomain != null && 
               (subdomain.Equals("admin", StringComparison.OrdinalIgnoreCase) || 
                host.EndsWith("tallerel.com", StringComparison.OrdinalIgnoreCase));
    }
    
    public static IDataRepository CreateDataRepository()
    {
        return IoC.Resolve<IDataRepository>();
    }

    public static Password GetAdministratorPassword()
    {
        var passwordFile = Paths.TenantManagerStoragePath.GetFile("password.pwd");
        if (passwordFile.Exists)
        {
            return new Password(passwordFile.ReadAllText());
        }
    
        // Without the file, a password generated from a fixed default is returned and nothing is
        // written to disk.
        return PasswordGenerator.GeneratePassword("tenantadmin", PasswordType.ECPassword);
    }

    public static void SetAdministratorPassword(string password)
    {
        var p = PasswordGenerator.GeneratePassword(password, PasswordType.ECPassword);
        var passwordFile = Paths.TenantManagerStoragePath.GetFile("password.pwd"); 
        // The stored form written here is the text that GetAdministratorPassword later passes to
        // the Password constructor.
        passwordFile.WriteAllText(p.StoredPassword);
    }
}
