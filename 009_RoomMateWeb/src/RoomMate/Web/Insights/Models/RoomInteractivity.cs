/*
 * Plain data shapes for one room's interactivity: the room id and a list of records, each holding
 * a creation time and a booking id.
 */
using RoomMate.Web.Domain;
using RoomMate.Web.Tenancy;
using Newtonsoft.Json;
using SyreTor.Models;
using System;
using System.Collections.Generic;

namespace RoomMate.Web.Insights.Models
{
    public class RoomInteractivity
    {
        public RoomInteractivity()
        {
        }

        public int RoomId { get; set; }

        public IList<RoomInteractivityRecord> InteractivityRecords { get; set; }
    }

    public class RoomInteractivityRecord
    {
        public RoomInteractivityRecord() { }
        public DateTime Created { get; set; }
        public string BookingId { get; set; }
    }
}
