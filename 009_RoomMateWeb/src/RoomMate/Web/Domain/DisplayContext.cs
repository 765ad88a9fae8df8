using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain;

/// <summary>
/// The room display that has been loaded at a tenant
/// </summary>
public class DisplayContext
{
    /// <summary>
    /// Both properties start as null until a caller assigns them.
    /// </summary>
    public DisplayScreen Screen { get; set; }
    public Tenant Tenant { get; set; }
}
