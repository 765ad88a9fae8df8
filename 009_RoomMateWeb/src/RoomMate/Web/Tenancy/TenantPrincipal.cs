/*
 * Wraps an identity in a principal whose roles come from flags on an AppUser and whose
 * authentication also depends on the current tenant. The wrapped identity recomputes
 * IsAuthenticated on each read. Inside a tenant context, the part of the name before the first
 * slash must match the current tenant name; outside one, the name must equal the tenant-admin
 * email. Serialization is allowed only across app domains, where the object is written as a plain
 * GenericPrincipal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace RoomMate.Web.Tenancy;

using SyreTor.Models;        

[Serializable]  
public class TenantPrincipal :  GenericPrincipal, ISerializable  
{  
    public TenantPrincipal(IIdentity identity, AppUser user)  
        : base(  
            new TenantIdentity(identity),  
                user != null ? GetRoles(user) : new string[] { })  
    {  
    }  
    public void GetObjectData(SerializationInfo info, StreamingContext context)  
    {  
        // Any other streaming context throws, so cross-app-domain transfer is the only supported
        // serialization.
        if (context.State.Equals(StreamingContextStates.CrossAppDomain))  
        {  
            var baseType = typeof (GenericPrincipal);  
            // SetType makes the receiving side rebuild a GenericPrincipal, and the base class's
            // serializable fields are then copied by name.
            info.SetType(baseType);  
            var members = FormatterServices.GetSerializableMembers(baseType);  
            var data = FormatterServices.GetObjectData(this, members);  
            for (int i = 0; i < members.Length; i++)  
            {  
                info.AddValue(members[i].Name, data[i]);  
            }  
        }  
        else  
        {  
            throw new InvalidOperationException("Serialization not supported");  
        }  
    }  
    private static string[] GetRoles(AppUser user)  
    {
        // Each true flag adds one role name taken from Role's ToString, and flags are independent:
        // a user who is both a demo user and a tenant admin gets Demo and TenantAdmin.
        var roles = new List<string>();

        if (user.IsDemoUser)
        {
            roles.Add(Role.Demo.ToString());
        }

        if (user.IsPublicTrialUser)
        {
            roles.Add(Role.PublicTrial.ToString());
        }

        if (user.IsPrivateTrialUser)
        {
            roles.Add(Role.PrivateTrial.ToString());
        }
        
        if(user.IsDebugUser)
        {
            roles.Add(Role.Debugger.ToString());
        }
        
        if(user.IsQualityAssuranceUser)
        {
            roles.Add(Role.QualityAssurance.ToString());
        }
        
        if(user.IsTenantAdmin)
        {
            roles.Add(Role.TenantAdmin.ToString());
        }

        return roles.ToArray();
    }  
        
    public enum Role
    {
        Demo,
        PublicTrial,
        PrivateTrial, 
        Debugger,
        QualityAssurance,
        TenantAdmin
    }

    [Serializable]
    private class TenantIdentity : MarshalByRefObject, IIdentity
    {
        private readonly IIdentity _identity;
        
        public TenantIdentity(IIdentity identity)
        {
            _identity = identity;
        }

        public string AuthenticationType => _identity.AuthenticationType;

        public bool IsAuthenticated
        {
            get
            {
                if (Tenant.IsInTenantContext())
                {
                    // For example, an identity named acme/bob counts as authenticated only while
                    // the current tenant is named acme.
                    return _identity.IsAuthenticated && TenantName == Tenant.GetCurrentTenant().Name;  
                }

                return _identity.IsAuthenticated && Name == AppUser.TenantAdmin.Email; 
            } 
        }

        public string Name => _identity.Name;

        private string TenantName
        {
            get
            {
                // The tenant name is null for an unauthenticated identity or a name without a
                // slash; otherwise it is the text before the first slash.
                if (!_identity.IsAuthenticated) return null;
                var idx = Name.IndexOf("/");
                if (idx < 0) return null;
                return Name.Substring(0,idx); 
            }
        }
    }
}
