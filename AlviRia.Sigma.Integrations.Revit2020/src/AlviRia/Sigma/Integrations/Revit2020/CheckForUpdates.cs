/*
 * Checks for a newer release in the background by downloading a short text file over HTTP and
 * comparing the version on its first line with the running assembly's version. The public method
 * hands the callback to a private worker and starts it on a new thread, so the callback runs on
 * that thread, not the caller's. The worker reports one of three results and forwards the file's
 * second line only when an update is available.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;

namespace AlviRia.Sigma.Integrations.Revit2020 {
    public static class CheckForUpdates {

        public static void IsUpdateAvailable(UpdateAvailableResultDelegate callback) {

            CheckForUpdatesThread checkForUpdatesThread = new CheckForUpdatesThread(callback);

            Thread thread = new Thread(checkForUpdatesThread.IsUpdateAvailable);
            thread.Name = "CheckForUpdatesThread";
            // The thread is not joined, so IsUpdateAvailable returns at once and the result
            // arrives later.
            thread.Start();
        }

        private class CheckForUpdatesThread {

            private UpdateAvailableResultDelegate _callback;

            public CheckForUpdatesThread(UpdateAvailableResultDelegate callback) {
                _callback = callback;
            }

            public void IsUpdateAvailable() {

                List<string> versionInfo = new List<string>();

                string url = @"http://www.updates.example/Updates/SigmaRevitIntegration/";

                Version currentVersion;

                // Any exception while sending the request or reading the response is reported as
                // CouldNotConnect.
                try {

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse()) {

                        using (System.IO.StreamReader sreader = new System.IO.StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.Default)) {

                            while (!sreader.EndOfStream)
                                versionInfo.Add(sreader.ReadLine());
                            sreader.Close();
                            webResponse.Close();
                        }
                    }
                } catch {
                    _callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                if (versionInfo.Count != 2) {
                    _callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                // A malformed first line is also reported as CouldNotConnect.
                Version newVersion;
                if (!Version.TryParse(versionInfo[0], out newVersion)) {
                    _callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                if (newVersion > currentVersion)
                    _callback.Invoke(UpdateAvailableResult.UpdateAvailable, versionInfo[1]);
                else
                    _callback.Invoke(UpdateAvailableResult.NoUpdateAvailable, "");

            }

        }
    }
}
