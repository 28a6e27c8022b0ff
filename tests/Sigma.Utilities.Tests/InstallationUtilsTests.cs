/*
 * Checks that InstallationUtils.IsSigmaInstalled follows whether the .sig key exists under
 * HKEY_CLASSES_ROOT, deleting and recreating that key around each check.
 */
using AlviRia.Sigma.Utilities;
using Microsoft.Win32;
using Xunit;

public class InstallationUtilsTests
{
    [Fact]
    public void SigmaCountsAsInstalledOnlyWhileTheSigExtensionIsRegistered()
    {
        bool registered = Registry.ClassesRoot.OpenSubKey(".sig") != null;
        try
        {
            Registry.ClassesRoot.DeleteSubKeyTree(".sig", false);
            Assert.False(InstallationUtils.IsSigmaInstalled());
            Registry.ClassesRoot.CreateSubKey(".sig").Close();
            Assert.True(InstallationUtils.IsSigmaInstalled());
        }
        finally
        {
            // A key that existed beforehand is left in place; one the test itself created is
            // removed.
            if (!registered)
                Registry.ClassesRoot.DeleteSubKeyTree(".sig", false);
        }
    }
}
