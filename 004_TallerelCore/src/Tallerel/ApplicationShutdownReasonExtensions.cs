/*
 * Maps an ASP.NET ApplicationShutdownReason value to a fixed English sentence. Each listed enum
 * member returns its own literal text, and the method holds no state and does no lookup, so the
 * same value always gives the same text.
 */
using System.Web;

namespace Tallerel
{
    public static class ApplicationShutdownReasonExtensions
    {
        /// <summary>A sentence telling why ASP.NET shut the application down.</summary>
        public static string GetFriendlyMessage(this ApplicationShutdownReason reason)
        {
            // A plain switch on the enum value where every case returns at once, so the order of
            // the cases does not matter and no value falls through to another case.
            switch (reason)
            {
                case ApplicationShutdownReason.None: return "No shutdown reason provided.";
                case ApplicationShutdownReason.HostingEnvironment: return "The hosting environment shut down the application domain.";
                case ApplicationShutdownReason.ChangeInGlobalAsax: return "Global.asax was changed.";
                case ApplicationShutdownReason.ConfigurationChange: return "The application's Web.config was changed.";
                case ApplicationShutdownReason.UnloadAppDomainCalled: return "UnloadAppDomain was called.";
                case ApplicationShutdownReason.ChangeInSecurityPolicyFile: return "The code access security policy file was changed.";
                case ApplicationShutdownReason.BinDirChangeOrDirectoryRename: return "The Bin folder or a file in it was changed.";
                case ApplicationShutdownReason.BrowsersDirChangeOrDirectoryRename: return "The App_Browsers folder or a file in it was changed.";
                case ApplicationShutdownReason.CodeDirChangeOrDirectoryRename: return "The App_Code folder or a file in it was changed.";
                case ApplicationShutdownReason.ResourcesDirChangeOrDirectoryRename: return "The App_GlobalResources folder or a file in it was changed.";
                case ApplicationShutdownReason.IdleTimeout: return "The application was idle for the maximum time allowed.";
                case ApplicationShutdownReason.PhysicalApplicationPathChanged: return "The physical path of the application was changed.";
                case ApplicationShutdownReason.HttpRuntimeClose: return "HttpRuntime.Close was called.";
                case ApplicationShutdownReason.InitializationError: return "An error during initialization shut the application down.";
                case ApplicationShutdownReason.MaxRecompilationsReached: return "The maximum number of dynamic recompilations was reached.";
                case ApplicationShutdownReason.BuildManagerChange: return "The compilation system shut the application down.";
                // Values without a case land here, including an integer cast to the enum that
                // names no member. String concatenation calls the enum's ToString, which gives the
                // member name or just the number, so a cast of 99 yields "Shutdown reason: 99.".
                default: return "Shutdown reason: " + reason + ".";
            }
        }
    }
}
