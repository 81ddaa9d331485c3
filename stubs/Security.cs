// Stand-in for the macOS Security framework's Authorization, which is not on this machine.
// ExecuteWithPrivileges runs the tool as the current user instead of asking for an admin password.
using System.ComponentModel;
using System.Diagnostics;

namespace Security
{
    public enum AuthorizationFlags
    {
        Defaults = 0
    }

    public class Authorization
    {
        private const int errAuthorizationSuccess = 0;
        private const int errAuthorizationToolExecuteFailure = -60031;

        public static Authorization Create(AuthorizationFlags flags)
        {
            return new Authorization();
        }

        /// <summary>
        /// Returns the status of starting the tool, not the tool's exit code.
        /// </summary>
        public int ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args)
        {
            try
            {
                using var process = Process.Start(pathToTool, args);
                process.WaitForExit();
                return errAuthorizationSuccess;
            }
            catch (Win32Exception)
            {
                return errAuthorizationToolExecuteFailure;
            }
        }
    }
}
