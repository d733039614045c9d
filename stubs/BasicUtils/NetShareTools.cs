// Stand-in for the maker's BasicUtils library, which is not available: only the members this
// project calls, written from what its callers expect. The network share is outside this
// machine; the login is checked with Samba's smbclient, which must be installed to use it.
using System;
using System.Diagnostics;

namespace BasicUtils
{
    public static class NetShareTools
    {
        /// <summary>
        /// Logs in to the share \\host\path with the given user and password; a host given as
        /// host:port is reached on that port. False, with the reason in error, when the share
        /// refuses the login or cannot be reached.
        /// </summary>
        public static bool verifyLogin(string user, string pass, string host, string path, ref string error)
        {
            string port = "";
            int i = host.LastIndexOf(':');
            if (i > 0) { port = " --port " + host.Substring(i + 1); host = host.Substring(0, i); }
            var psi = new ProcessStartInfo("smbclient", "\"//" + host + "/" + path.Trim('\\', '/') + "\" -U \"" + user + "\" -c exit" + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.EnvironmentVariables["PASSWD"] = pass;
            using (Process p = Process.Start(psi))
            {
                string poruka = p.StandardError.ReadToEnd() + p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode == 0) return true;
                error = "Prijava na mrežni direktorijum nije uspela.\n\r" + poruka;
                return false;
            }
        }
    }
}
