using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.CoordinationModelDB.Properties;
using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Utilities that simplify usage of reference types coming from Core and Manifest Engine.
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// A method to get a string version of a file size from using FileInfo for the given filePath.
        /// </summary>
        /// <param name="absoluteFilePath">
        /// The file path to get size for.
        /// </param>
        /// <returns>
        /// A version of a string with the size of the file e.g. "611.3 MB" or "" if there
        /// is a try way catch exception in the function.
        /// </returns>
        public static string GetFormattedFileSize(string absoluteFilePath)
        {
            // Stays empty if the file is missing or cannot be read, so the caller shows a blank
            // size instead of an error.
            string sizeString = "";

            try
            {
                FileInfo fileInfo = new FileInfo(absoluteFilePath);

                // the value is rounded 0.#, e.g., 112.5 (no trailing zero)
                sizeString = string.Format("{0:0.#}", fileInfo.Length / (1024.0 * 1024.0)) + " " + Resources.String_Megabytes;
            }
            catch (Exception)
            {
            }

            return sizeString;
        }

        /// <summary>
        /// Check if a Revit ExternalDataType is a valid Autodesk Docs link, that has
        /// valid properties and ServerId.
        /// </summary>
        /// <returns>
        /// False if the link is null or cannot be verified to
        /// have valid properties and the expected ServerId; true otherwise.
        /// </returns>
        public static bool IsValidAutodeskDocsLink(ExternalDataType edt)
        {
            if (edt == null)
            {
                return false;
            }

            // Only links owned by this add-in's external data server qualify. Other servers are
            // rejected before their properties are read.
            if (edt.ServerId != Autodesk.CoordinationModelDB.BIM360ExternalDataTypeServer.Id)
            {
                return false;
            }

            bool bIsValidAutodeskDocsLink = false;

            IDictionary<string, string> linkProps = edt.GetPropertiesInformation();

            string strProjectId = Autodesk.CoordinationModelDB.BIM360ExternalDataTypeServer.LinkProperties.ProjectId.ToString();
            string strItemId = Autodesk.CoordinationModelDB.BIM360ExternalDataTypeServer.LinkProperties.ItemId.ToString();
            // Both ProjectId and ItemId must be present and not blank, since a link missing either
            // cannot identify a cloud item.
            if (linkProps != null && linkProps.ContainsKey(strProjectId) && linkProps.ContainsKey(strItemId))
            {
                string strProjectIdProp = linkProps[strProjectId];
                string strItemIdProp = linkProps[strItemId];

                if (!string.IsNullOrWhiteSpace(strProjectIdProp) && !string.IsNullOrWhiteSpace(strItemIdProp))
                {
                    bIsValidAutodeskDocsLink = true;
                }
            }

            return bIsValidAutodeskDocsLink;
        }

        /// <summary>
        /// Get the Reveal Hidden Elements highlight color adjusted for the model's background.
        /// </summary>
        /// <returns>
        /// A version of the revealed hidden elements color corrected for a child model window's background.
        /// </returns>
        public static Autodesk.Revit.DB.Color GetRevealHiddenElementsColor_AdjustedForBackground()
        {
            // Native highlight color for revealed hidden elements, RGB = 214, 2, 107 (#d6026b);
            // it is inverted when the view background is dark.
            Autodesk.Revit.DB.Color nativeHighLightColor = new Autodesk.Revit.DB.Color(214, 2, 107);

            // On a dark background this becomes the inverse, RGB 41, 253, 148.
            return Utilities.AdjustedForBackground(nativeHighLightColor);
        }

        /// <summary>
        /// Adjust a Revit color to a value depending on if the background is considered dark or not.
        /// </summary>
        /// <param name="color">
        /// The color to adjust based on if the background is considered dark or not.
        /// </param>
        /// <returns>
        /// A version of color adjusted based on the background being dark or not; or null if color was bad.
        /// </returns>
        public static Autodesk.Revit.DB.Color AdjustedForBackground(Autodesk.Revit.DB.Color color)
        {
            // An invalid or null colour yields null, so callers must handle a null result.
            if (color != null && color.IsValid)
            {
                if (IsColorDark(ColorOptions.GetColorOptions().BackgroundColor))
                    return Utilities.InvertColor(color);
                else
                    return color;
            }
            return null;
        }

        /// <summary>
        /// Tests whether a color is dark, using a luminance metric.
        /// </summary>
        /// <param name="color">
        /// The color to test if dark.
        /// </param>
        /// <returns>
        /// True if 'color' is dark, false if not.
        /// </returns>
        private static bool IsColorDark(Autodesk.Revit.DB.Color color)
        {
            // The channel weights sum to 1000, so a grey of level g gives g*g*1000. The maximum,
            // white, is 65,025,000, which fits in an int.
            int luminance = (color.Red * color.Red) * 241 + (color.Green * color.Green) * 691 + (color.Blue * color.Blue) * 68;
            // The threshold equals grey 130 (130*130*1000). Grey 129 counts as dark and grey 130
            // does not.
            if (luminance < 16900000)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Inverts each channel of a color.
        /// </summary>
        /// <param name="color">
        /// The color to invert.
        /// </param>
        /// <returns>
        /// Inverted version of color.
        /// </returns>
        private static Autodesk.Revit.DB.Color InvertColor(Autodesk.Revit.DB.Color color)
        {
            // XOR with 255 equals 255 minus the channel, e.g. 214 becomes 41.
            byte red = (byte)(color.Red ^ 255);
            byte green = (byte)(color.Green ^ 255);
            byte blue = (byte)(color.Blue ^ 255);
            return new Autodesk.Revit.DB.Color(red, green, blue);
        }
    }
}
