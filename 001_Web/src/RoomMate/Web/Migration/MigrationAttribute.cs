/*
 * Tags a migration class with the version that MigrationBase reads.
 */
using System;

namespace RoomMate.Web.Migration
{
    public class MigrationAttribute : Attribute
    {
        public MigrationAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; set; }
    }
}
