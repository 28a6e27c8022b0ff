/*
 * Checks that Permissions loads with every flag allowed when no config file sits next to the
 * add-in assembly, and that one flag turned off survives a Save and Load round trip. Dispose
 * deletes that shared file after each test, so no test inherits another's saved flags.
 */
using System;
using System.IO;
using System.Reflection;
using AlviRia.Sigma.Integrations.Revit2026;
using Xunit;

namespace Sigma.Integrations.Revit.Tests
{
    public class PermissionsTests : IDisposable
    {
        // Where Permissions reads and writes its file: next to the add-in's DLL.
        private static readonly string File_ = Path.GetDirectoryName(typeof(Permissions).Assembly.Location) + "\\permissions.config";

        public void Dispose() => File.Delete(File_);

        [Fact]
        public void WithoutAFileEverythingIsAllowed()
        {
            // The file is deleted first because one may be left over from a run outside these
            // tests.
            File.Delete(File_);
            Permissions permissions = Permissions.Load();
            Assert.True(permissions.AllowSigmaLive && permissions.AllowSendToSigma && permissions.AllowEditSettings && permissions.AllowImportFromSigma
                && permissions.AllowSigmaTypeCoding && permissions.AllowSigmaDashboard && permissions.AllowSigmaQuantityExtraction);
        }

        [Fact]
        public void OnePermissionOffSurvivesSaveAndLoad()
        {
            // Only this flag is set, and the assertions below expect every other flag to come back
            // allowed after the round trip.
            new Permissions { AllowImportFromSigma = false }.Save();
            Permissions permissions = Permissions.Load();
            Assert.False(permissions.AllowImportFromSigma);
            Assert.True(permissions.AllowSigmaLive && permissions.AllowSendToSigma && permissions.AllowEditSettings
                && permissions.AllowSigmaTypeCoding && permissions.AllowSigmaDashboard && permissions.AllowSigmaQuantityExtraction);
        }
    }
}
