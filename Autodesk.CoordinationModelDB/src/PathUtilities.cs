using Autodesk.Revit.DB;
using System;
using System.IO;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Converts between absolute paths and paths relative to a saved document, and compares paths.
    /// Every failure returns the input unchanged and never throws for null or empty input.
    /// </summary>
    public class PathUtilities
    {
        /// <summary>
        /// Make a relative path to the document, but only if the absolutePath and document.pathName
        /// are on the same drive (e.g. same UNC on remote servers or C: drive on local drives).
        /// The path roots are compared, so for remote servers the name of the server is included.
        /// </summary>
        /// <param name="document">
        /// The document to make path relative to, typically same as the selected feaure's document.
        /// </param>
        /// <param name="absolutePath">
        /// Pathname to be changed to relative path if on same drive as the given document's pathName.
        /// </param>
        /// <returns>
        /// The path as a relative path, or unchanged if no path to the document could be established.
        /// </returns>
        public static string MakeRelativePathToDocument(Document document, string absolutePath)
        {
            // Null or empty input is returned unchanged, so callers can pass the result straight
            // on without a null check.
            if (String.IsNullOrEmpty(absolutePath))
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeRelativePathToDocument failed because absolutePath is null or empty.");
                return absolutePath;
            }

            // A path that is not rooted is taken as already relative and returned without
            // consulting the document.
            if (!System.IO.Path.IsPathRooted(absolutePath))
            {
                return absolutePath; // already relative
            }

            if (document == null)
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeRelativePathToDocument failed because document is null.");
                return absolutePath;
            }

            // An unsaved document has no PathName to be relative to.
            if (String.IsNullOrEmpty(document.PathName))
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeRelativePathToDocument failed because document.PathName is null (document not yet saved?).");
                return absolutePath;
            }

            // Roots must match exactly, e.g. "C:\" and "C:\", or the same "\\server\share". Across
            // drives no relative path exists, so the absolute path is kept.
            if (Path.GetPathRoot(absolutePath) == Path.GetPathRoot(document.PathName))
            {
                System.Uri absolutePathUri = new System.Uri(absolutePath);
                System.Uri referenceUri = new System.Uri(document.PathName);
                // MakeRelativeUri resolves against the document file's folder, e.g. document
                // "C:\a\b\m.rvt" and target "C:\a\c\x.rvt" give "../c/x.rvt". The result is
                // URI-escaped, so it is unescaped next.
                System.Uri relativeUri = referenceUri.MakeRelativeUri(absolutePathUri);
                string relativePath = System.Uri.UnescapeDataString(relativeUri.ToString());

                // the scheme is checked here since the path could be a URI bearing another scheme
                if (absolutePathUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                {
                    // set backslashes if absolutePath is a file type
                    relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                }

                // For file paths the forward slashes have been turned into backslashes, e.g.
                // "..\c\x.rvt".
                return relativePath;
            }

            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeRelativePathToDocument failed because absolutePath and document.PathName are not on the same drive.");
            return absolutePath;
        }

        /// <summary>
        /// Convert path from relative to absolute path given a document.
        /// </summary>
        /// <param name="document">
        /// The document to make path relative to, typically same as the selected feaure's document.
        /// </param>
        /// <param name="relativePath">
        /// See function description.
        /// </param>
        /// <returns>
        /// An absolute path if possible, or unchanged.
        /// </returns>
        public static string MakeAbsolutePathFromDocument(Document document, string relativePath)
        {
            if (String.IsNullOrEmpty(relativePath))
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeAbsolutePathFromDocument failed because relativePath is null or empty.");
                return relativePath;
            }

            if (System.IO.Path.IsPathRooted(relativePath))
            {
                return relativePath; // already absolute
            }

            if (document == null)
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeAbsolutePathFromDocument failed because document is null.");
                return relativePath;
            }

            if (String.IsNullOrEmpty(document.PathName))
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeAbsolutePathFromDocument failed because document.PathName is null (document not yet saved?).");
                return relativePath;
            }

            // GetDirectoryName returns null or empty for a root-only path, so the resolution below
            // is skipped in that case.
            string directory = Path.GetDirectoryName(document.PathName);
            if (!String.IsNullOrEmpty(directory))
            {
                // System.IO.Path.GetFullPath = Gets the fully qualified path based on path.
                //      Return value = The fully qualified path to file, for example, "C:\MyDir\MySubDir\MyFile.txt".
                // By default GetFullPath is based on current directory.  So set current directory to the directory of the document,
                // resolve relativePath against it, and set current directory back to what is was.
                // This supports simple paths relative to the document, but also remote server paths relative to the document.

                string origCurrDir = Directory.GetCurrentDirectory();
                // The current directory is process-wide. It is changed only for the one
                // GetFullPath call and put back straight after it.
                try
                {
                    Directory.SetCurrentDirectory(directory);
                }
                catch (Exception)
                {
                    CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeAbsolutePathFromDocument failed because document directory could not be set as current directory.");
                    return relativePath;
                }

                // For example, "..\c\x.rvt" with the document folder "C:\a\b" gives
                // "C:\a\c\x.rvt".
                string fullPath = System.IO.Path.GetFullPath(relativePath);

                Directory.SetCurrentDirectory(origCurrDir);
                return fullPath;
            }

            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel MakeAbsolutePathFromDocument failed because document directory is null.");
            return relativePath;
        }

        /// <summary>
        /// Given two paths, return true if the pathnames are equivalent.
        /// </summary>
        /// <param name="document">
        /// The document to make path relative to, typically same as the selected feaure's document.
        /// </param>
        /// <param name="path1">
        /// Path one to test vs. path2; can be absolute or relative path.
        /// </param>
        /// <param name="path2">
        /// Path two to test vs. path1; can be absolute or relative path.
        /// </param>
        /// <returns>
        /// True if path1 == path2 after any relative paths are resolved to absolute paths.
        /// </returns>
        public static bool AreThosePathsEquivalent(Document document, string path1, string path2)
        {
            // assume a match if after trimming directory separator chars the upper-cased paths are equal.
            // otherwise do the more complicated test that converts from relative paths to absolute paths.
            if (String.Equals(path1?.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).ToUpperInvariant(),
                              path2?.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).ToUpperInvariant(),
                              StringComparison.InvariantCulture))
            {
                // If the fast textual check matches, no document is needed. Two null paths also
                // match here, since both sides are null.
                return true;
            }

            if (document == null)
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel AreThosePathsEquivalent failed because document is null.");
                // Without a saved document, relative paths cannot be resolved, so paths that
                // differ textually are reported as not equivalent.
                return false;
            }

            if (String.IsNullOrEmpty(document.PathName))
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel AreThosePathsEquivalent failed because document.PathName is null (document not yet saved?).");
                return false;
            }

            // Nulls are checked only after the fast check, so a null against a non-null path
            // returns false here instead of throwing.
            if (path1 == null)
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel AreThosePathsEquivalent failed because path1 is null.");
                return false;
            }

            if (path2 == null)
            {
                CoordinationModelDBApplication.WriteJournalComment("CoordinationModel AreThosePathsEquivalent failed because path2 is null.");
                return false;
            }

            string fullPath1 = MakeAbsolutePathFromDocument(document, path1);
            string fullPath2 = MakeAbsolutePathFromDocument(document, path2);

            // The comparison is case-insensitive and ignores trailing separators, e.g. "C:\A\"
            // equals "c:\a".
            return String.Equals(fullPath1.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).ToUpperInvariant(),
                                 fullPath2.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).ToUpperInvariant(),
                                 StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Returns whether a string is a properly structured, rooted path or from a try-catch
        /// else returns false.
        /// </summary>
        public static bool IsPathRooted(string path)
        {
            // Wraps Path.IsPathRooted so that any exception it throws yields false instead of
            // escaping.
            bool bIsPathRooted = false;
            try
            {
                bIsPathRooted = Path.IsPathRooted(path);
            }
            catch (Exception)
            {
            }
            return bIsPathRooted;
        }
    }
}
