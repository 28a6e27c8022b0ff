/*
 * Checks a web endpoint for a newer release on a separate named thread and reports the outcome
 * through a delegate supplied by the caller. The public method only starts the thread. The nested
 * class holds the callback and does the download, the parsing and the version comparison, and it
 * invokes the callback on that worker thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    public static class CheckForUpdates
    {
        /// <summary>
        /// Returns before the check finishes, and the result arrives later through the callback.
        /// </summary>
        public static void IsUpdateAvailable(UpdateAvailableResultDelegate callback)
        {
            new Thread(new ThreadStart(new CheckForUpdatesThread(callback).IsUpdateAvailable)) { Name = "CheckForUpdatesThread" }.Start();
        }
        
        class CheckForUpdatesThread
        {
            /// <summary>
            /// The callback is invoked exactly once for each check.
            /// </summary>
            readonly UpdateAvailableResultDelegate _callback;

            public CheckForUpdatesThread(UpdateAvailableResultDelegate callback)
            {
                _callback = callback;
            }

            public void IsUpdateAvailable()
            {
                List<string> lines = new List<string>();
                string url = "http://www.vendor.example/Updates/SigmaRevitIntegration/";

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse())
                    {
                        
                        using (StreamReader stream = new StreamReader(response.GetResponseStream(), Encoding.Default))
                        {
                            while (!stream.EndOfStream)
                            {
                                lines.Add(stream.ReadLine());
                            }

                            stream.Close();
                            response.Close();
                        }
                    }
                }
                catch
                {
                    _callback(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                // The response must be exactly two lines: a version string, then the text that is
                // passed on when an update exists.
                if (lines.Count != 2)
                {
                    _callback(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                System.Version newestVersion;
                if (!System.Version.TryParse(lines[0], out newestVersion))
                {
                    _callback(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                
                if (newestVersion > currentVersion)
                {
                    _callback(UpdateAvailableResult.UpdateAvailable, lines[1]);
                }
                else
                {
                    _callback(UpdateAvailableResult.NoUpdateAvailable, "");
                }
            }
        }   
    }
}
