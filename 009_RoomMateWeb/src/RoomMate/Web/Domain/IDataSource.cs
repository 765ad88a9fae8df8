/*
 * Describes one room data source: its names and the name of its address identifier, plus its
 * tenant configuration. It also covers room creation and default adjustment for a
 * RoomDisplayScreen. Exchange EmailAddress values can be converted into rooms, and a
 * FolderPermission can be mapped to interaction feature support. HasNativeBacking takes a property
 * selector such as r => r.Name.
 */
using System;
using System.Linq.Expressions;
using Microsoft.Exchange.WebServices.Data;
using SyreTor.Models;
using RoomMate.Web.Tenancy;

namespace RoomMate.Web.Domain
{
    public interface IDataSource
    {
        string DisplayName { get; }
        string ProductName { get; }
        string AddressIdentifierName { get; }

        DataSourceConfiguration GetConfiguration(Tenant tenant);

        RoomAtDisplay CreateRoom();

        void AdjustDefaults(RoomDisplayScreen screen);

        bool HasNativeBacking(Expression<Func<RoomAtDisplay, object>> roomProperty);

        RoomAtDisplay ConvertToRoom(EmailAddress emailAddress);

        InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission);

        EmailAddress GetDemoAddress(string roomName);
    }
}
