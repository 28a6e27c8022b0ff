/*
 * Declares enums for extensible storage fields, a three-state flag and update-check results, plus
 * the callback that reports an update check.
 */
using System;

namespace AlviRia.Sigma.Integrations.Revit2024
{
    /// <summary>
    /// Each field has a fixed integer value, so the numbers stay stable if members are reordered.
    /// </summary>
    internal enum ExtensibleStorageField : int
    {
        esfGuid = 0,
        esfConfigPath = 1,
        esfConfigXML = 2,
        esfFilename = 3,
        esfDashboardActive = 4,
        esfTypeCodingLibs = 5,
        esfHideElements = 6,
        esfReflectInTreeview = 7,
        esfUpdateFromLibrary = 8,
    }

    internal enum ExtensibleStorageSubField : int
    {
        essfFileName = 0,
        essfLinkCustomFieldId = 1,
        essfLinkFieldName = 2,
        essfUpdateAfterExport = 3,
    }

    /// <summary>
    /// Undefined is 0, so a default TristateBool means neither true nor false, and False is -1.
    /// </summary>
    public enum TristateBool : int
    {
        False = -1,
        Undefined = 0,
        True = 1,
    }

    /// <summary>
    /// enum UpdateAvailableResult
    /// </summary>
    public enum UpdateAvailableResult
    {
        CouldNotConnect = 0,
        UpdateAvailable = 1,
        NoUpdateAvailable = 2,
    }

    /// <summary>
    /// Delegate UpdateAvailableResultDelegate
    /// </summary>
    public delegate void UpdateAvailableResultDelegate(UpdateAvailableResult result, string url);
}
