/*
 * Migration 22 merges each room's monthly analytics files into one file per year. For every folder
 * under Analytics/Rooms, CombineMonthlyRoomAnalytics groups files named
 * year-month-analytics-data.xml by year, copies their Appointment elements, in path order, under a
 * single Analytics root, saves the result as year-analytics-data.xml, and then deletes the monthly
 * files and their .temp siblings. A month that can be read neither from its file nor from its
 * .temp copy is logged and left out of the yearly file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tallerel;
using Tallerel.IO;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(22)]
    public class CombineMonthlyRoomAnalyticsToYearly : MigrationBase
    {
        public override void Up()
        {
            var roomAnalyticsFolder = Storage.StoragePath.Combine("Analytics", "Rooms");
            if (roomAnalyticsFolder.Exists)
            {
                foreach (var roomAnalyticsRoomFolder in roomAnalyticsFolder.GetDirectories())
                    CombineMonthlyRoomAnalytics(roomAnalyticsRoomFolder);
            }
        }

        private void CombineMonthlyRoomAnalytics(DirectoryPath roomAnalyticsFolder)
        {
            var filesByYear = new Dictionary<int, List<FilePath>>();

            foreach (var file in roomAnalyticsFolder.GetFiles())
            {
                string filename = file.FileName;
                if (filename.EndsWith("-analytics-data.xml"))
                {
                    // A monthly name splits into year, month, analytics and data.xml; a yearly
                    // name such as year-analytics-data.xml fails the month parse, so files that
                    // are already combined are not grouped again.
                    string[] parts = filename.Split('-');
                    if (parts.Length >= 2 && int.TryParse(parts[0], out int year) && int.TryParse(parts[1], out int month))
                    {
                        List<FilePath> fileList;
                        if (!filesByYear.TryGetValue(year, out fileList))
                        {
                            fileList = new List<FilePath>();
                            filesByYear[year] = fileList;
                        }

                        fileList.Add(file);

                    }

                }
            }

            // A folder with no monthly files is left untouched and nothing is logged for it.
            if (filesByYear.Count == 0)
                return;

            Log.Info(UncategorizedLogEvents.Uncategorized_2,"Combining analytics in " + roomAnalyticsFolder + " ...");
            foreach (var year in filesByYear.Keys)
            {
                // Ordering is by the path string.
                var sortedFiles = filesByYear[year].OrderBy(x => x.Path).ToList();
                var xdoc = new XDocument();
                var finalAppointments = new XElement("Analytics");
                xdoc.Add(finalAppointments);

                foreach (var analyticsFile in sortedFiles)
                {
                    XDocument monthlyDocument = null;
                    // If the file cannot be loaded, the .temp file of the same name is tried
                    // instead.
                    try
                    {
                        using (var monthlyAnalyticsFileStream = analyticsFile.OpenRead())
                            monthlyDocument = XDocument.Load(monthlyAnalyticsFileStream);
                    }
                    catch (Exception x)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_3,"File empty or corrupt. Trying .temp file.", new {Path = analyticsFile?.FileName},x);
                        var tempFile = roomAnalyticsFolder.GetFile(analyticsFile.FileName + ".temp");
                        if (tempFile.Exists)
                        {
                            try
                            {
                                using (var monthlyAnalyticsFileStream = tempFile.OpenRead())
                                    monthlyDocument = XDocument.Load(monthlyAnalyticsFileStream);

                            }
                            catch (Exception y)
                            {
                                Log.Error(UncategorizedLogEvents.Uncategorized_4,".temp didn't work either", new { Path = analyticsFile?.FileName }, y);
                            }

                        }
                        else
                            Log.Error(UncategorizedLogEvents.Uncategorized_5,".temp file doesn't exist", new { Path = analyticsFile?.FileName }, x);
                    }

                    // A null document means neither file could be read, and nothing is added for
                    // that month.
                    if (monthlyDocument != null)
                    {
                        var appointments = monthlyDocument.Descendants("Appointment").ToList();
                        // Descendants finds Appointment elements at any depth, and they are all
                        // added directly under the Analytics root.
                        finalAppointments.Add(appointments);
                    }

                }


                // The yearly file is written before anything is deleted, so if saving throws, the
                // monthly files stay in place.
                using (var yearlyAnalyticsFileStream = roomAnalyticsFolder.GetFile(year + "-analytics-data.xml").OpenWrite(true))
                    xdoc.Save(yearlyAnalyticsFileStream);

                // Every grouped monthly file is deleted, including one whose contents could not be
                // read, together with its .temp file.
                foreach (var analyticsFile in sortedFiles)
                {
                    var tempFile = roomAnalyticsFolder.GetFile(analyticsFile.FileName + ".temp");
                    if(tempFile.Exists)
                        tempFile.Delete();
                    if(analyticsFile.Exists)
                        analyticsFile.Delete();
                }
            }

        }
    }
}
