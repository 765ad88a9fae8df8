/*
 * Builds a bracketed tag that names the current process and application domain, and puts it in
 * front of log messages.
 */
using System;

namespace RoomMate.Web.Diagnostics;

public static class ProcessInfoHelper
{
    public static string GetProcessInfo(bool includeStartTime = false)
    {
        var process = System.Diagnostics.Process.GetCurrentProcess();
        var appDomain = AppDomain.CurrentDomain;
        // With the flag set, the start time goes between the process name and the AppDomain part.
        if (includeStartTime)
            return $"[PID: {process.Id}, Name: {process.ProcessName}, StartTime: {process.StartTime} (AppDomain: ID: {appDomain.Id}, Name: {appDomain.FriendlyName})]";

        return $"[PID: {process.Id}, Name: {process.ProcessName} (AppDomain: ID: {appDomain.Id}, Name: {appDomain.FriendlyName})]";
    }

    public static string FormatLogMessage(string message)
    {
        // The tag never includes the start time, and a single "|" separates it from the message,
        // e.g. "[PID: …]|text".
        return GetProcessInfo() + "|" + message;
    }
}
