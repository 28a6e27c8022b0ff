/*
 * Checks for a newer release on a separate thread and reports the outcome through a callback. The
 * worker downloads a text file from a fixed address, expects exactly two lines, a version and a
 * download address, and compares the version with the executing assembly's. The callback is
 * invoked once, on the worker thread rather than the caller's, and every failure, from network
 * errors to malformed content, is reported as CouldNotConnect with an empty string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    public static class CheckForUpdates
    {

        /// <summary>
        /// Returns as soon as the thread starts; the result arrives later through callback.
        /// </summary>
        public static void IsUpdateAvailable(UpdateAvailableResultDelegate callback)
        {
            var updateThread = new CheckForUpdatesThread(callback);
            var thread = new Thread(updateThread.IsUpdateAvailable) { Name = "CheckForUpdatesThread" };
            thread.Start();
        }

        private class CheckForUpdatesThread
        {
            private UpdateAvailableResultDelegate _callback = null;

            public CheckForUpdatesThread(UpdateAvailableResultDelegate callback)
            {
                this._callback = callback;
            }

            public void IsUpdateAvailable()
            {
                var lines = new List<string>();
                var url = "http://www.vendor.example/Updates/SigmaRevitIntegration/";

                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Decoded with Encoding.Default; each line read becomes one list entry.
                        using (var reader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.Default))
                        {
                            while (!reader.EndOfStream)
                                lines.Add(reader.ReadLine());
                            reader.Close();
                            response.Close();
                        }
                    }
                }
                catch
                {
                    this._callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                // A trailing newline after the second line adds no entry, but any extra or blank
                // line makes the count wrong.
                if (lines.Count != 2)
                {
                    this._callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                Version serverVersion;
                if (!Version.TryParse(lines[0], out serverVersion))
                {
                    this._callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                    return;
                }

                var localVersion = Assembly.GetExecutingAssembly().GetName().Version;

                if (serverVersion > localVersion)
                {
                    Uri downloadUri;
                    // The second line must be an absolute http or https address; it is passed to
                    // the callback unchanged.
                    if (!Uri.TryCreate(lines[1], UriKind.Absolute, out downloadUri)
                        || (downloadUri.Scheme != Uri.UriSchemeHttp && downloadUri.Scheme != Uri.UriSchemeHttps))
                    {
                        this._callback.Invoke(UpdateAvailableResult.CouldNotConnect, "");
                        return;
                    }

                    this._callback.Invoke(UpdateAvailableResult.UpdateAvailable, lines[1]);
                }
                else
                    this._callback.Invoke(UpdateAvailableResult.NoUpdateAvailable, "");
            }
        }
    }
}
