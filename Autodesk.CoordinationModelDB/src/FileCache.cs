using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
namespace Autodesk.CoordinationModelDB
{
   /// <summary>
   /// Helper class that keeps cached copies of files in a set of cache locations.
   /// </summary>
   public class FileCache
   {
      /// <summary>
      /// One record per cached original: the random name of its private copy inside the copies
      /// directory, plus the write time and size the source had when it was copied.
      /// </summary>
      private class FileCacheEntry
      {
         public string fileName;
         public DateTime modified;
         public long fileSizeBytes;

         public FileCacheEntry(string name, DateTime lastWriteTime, long sizeBytes)
         {
            fileName = name;
            modified = lastWriteTime;
            fileSizeBytes = sizeBytes;
         }

         public override string ToString()
         {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(fileName);
            sb.AppendLine(modified.ToString());
            sb.AppendLine(fileSizeBytes.ToString());
            return sb.ToString();
         }
      }

      private string m_cacheLocationPrefix;

      private List<string> m_subdirectories;

      /// <summary>
      /// Count of leading subdirectories that already existed when the cache was initialized; reset
      /// cleanup starts removing directories from this index, so pre-existing ones are left alone.
      /// </summary>
      private int m_firstNewSubdirectory;

      /// <summary>
      /// Path of the first directory level that did not exist at initialization, or null if every
      /// level existed; reset cleanup deletes from here downward.
      /// </summary>
      private string m_fullPathToFirstNewSubdirectory;

      private bool m_initializedSubdirectories;

      private string m_fullPathToDirectoryForCopies;

      /// <summary>
      /// Keyed by the original full path (or Urn path); the value holds the copy's file name only,
      /// relative to the copies directory.
      /// </summary>
      private Dictionary<string, FileCacheEntry> m_cachedFiles;

      /// <summary>
      /// Pairs of (copy path, message path) whose deletion is postponed until ReloadFinishDeleting,
      /// because the old copy may still be open after a reload.
      /// </summary>
      private List<Tuple<string, string>> m_filesToDelete;

      private bool debugUseRealFileNames;


      /// <summary>
      /// Constructor.
      /// </summary>
      public FileCache()
      {
         m_cacheLocationPrefix = null;
         m_subdirectories = null;
         m_fullPathToFirstNewSubdirectory = null;
         m_initializedSubdirectories = false;
         m_cachedFiles = new Dictionary<string, FileCacheEntry>();
         m_filesToDelete = new List<Tuple<string, string>>();
      }

      /// <summary>
      /// Initializes the subdirectories.
      /// </summary>
      /// <param name="cacheLocationFirstPart">The first part (root) of the cache file name.</param>
      /// <param name="subdirectoryList">The other part of the subdirectory.  A new subdirectory will be created
      /// as necessary for each entry in the list.</param>
      /// <param name="pickExtraSubdirectory">Whether or not to pick a new directory at the end, as the final 
      /// subdirectory.  This allows multiple processes to share a location.</param>
      /// <returns>True if directories were created, or false if an error occurred.</returns>
      public bool InitSubdirectories(string cacheLocationFirstPart, List<string> subdirectoryList, bool pickExtraSubdirectory)
      {
         // Initialization happens once; later calls keep the first location even if the arguments
         // differ, until EmptyCache(true) clears the flag.
         if (m_initializedSubdirectories)
            return true;

         // Trailing separators are trimmed so the separator appended per level does not double up,
         // e.g. "C:\cache\" plus "a" gives "C:\cache\a".
         m_cacheLocationPrefix = cacheLocationFirstPart.TrimEnd(Path.DirectorySeparatorChar);
         m_subdirectories = new List<string>(subdirectoryList);
         m_fullPathToFirstNewSubdirectory = null;

         m_firstNewSubdirectory = 0;
         StringBuilder fullCacheDir = new StringBuilder();
         try
         {
            fullCacheDir.Append(m_cacheLocationPrefix);
            foreach (string subdir in subdirectoryList)
            {
               fullCacheDir.Append(Path.DirectorySeparatorChar);
               fullCacheDir.Append(subdir);

               // The counter only means "leading levels that existed" while every earlier level
               // existed too; the first missing level is remembered, since creating it creates all
               // deeper ones.
               if (Directory.Exists(fullCacheDir.ToString()))
                  m_firstNewSubdirectory++;
               else if (m_fullPathToFirstNewSubdirectory == null)
               {
                  m_fullPathToFirstNewSubdirectory = fullCacheDir.ToString();
               }
            }
            m_fullPathToDirectoryForCopies = fullCacheDir.ToString();

            if (pickExtraSubdirectory)
            {
               // A random final level lets several processes share the same prefix without their
               // copies colliding.
               string newSubdir = getNewDirectoryName(m_fullPathToDirectoryForCopies);
               if (newSubdir == null)
                  return false;

               m_subdirectories.Add(newSubdir);
               fullCacheDir.Append(Path.DirectorySeparatorChar);
               fullCacheDir.Append(newSubdir);
               // Only set when all listed levels already existed, so the random level becomes the
               // first directory this cache owns.
               if (m_fullPathToFirstNewSubdirectory == null)
                  m_fullPathToFirstNewSubdirectory = fullCacheDir.ToString();
               m_fullPathToDirectoryForCopies = fullCacheDir.ToString();
            }
            // Creates every missing level at once; before this nothing is on disk, so an early
            // return leaves no directories behind.
            Directory.CreateDirectory(m_fullPathToDirectoryForCopies);
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            string msg = ioE.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: I/O exception when setting up cache location: " + m_fullPathToDirectoryForCopies);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);

            return false;
         }
         catch (Exception except)
         {
            string msg = except.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when setting up cache location: " + m_fullPathToDirectoryForCopies);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);

            return false;
         }

         m_initializedSubdirectories = true;
         CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: cache location: " + m_fullPathToDirectoryForCopies);
         return true;
      }

      /// <summary>
      /// Provides a copy of a file.
      /// </summary>
      /// <param name="fullPath">Full (absolute) path of the file to be copied.</param>
      /// <param name="fullPathOfCopy">The full (absolute) path of the file copy.</param>
      /// <param name="modified">Modification time of the source file that is copied (for Model Files).</param>
      /// <param name="fileSizeBytes">Size of the source file that is copied (for Model Files).</param>
      /// <returns>True if a new copy was made, or false if a cached copy was used or the operation failed.</returns>
      public bool ProvideCopy(string fullPath, out string fullPathOfCopy, ref DateTime modified, ref long fileSizeBytes)
      {
         fullPathOfCopy = null;

         if (!m_initializedSubdirectories)
            return false;

         FileCacheEntry entry = null;
         // A cached copy is reused without checking whether the source changed since; callers that
         // need fresh content use ReloadCopy.
         if (m_cachedFiles.TryGetValue(fullPath, out entry))
         {
            fullPathOfCopy = Path.Combine(m_fullPathToDirectoryForCopies, entry.fileName);
            modified = entry.modified;
            fileSizeBytes = entry.fileSizeBytes;
            // False here does not mean failure: fullPathOfCopy is set. Callers tell the cases
            // apart by checking it for null.
            return false;  // Use cached copy of file.
         }

         fullPathOfCopy = makeNewCopy(fullPath, ref modified, ref fileSizeBytes);
         return (fullPathOfCopy != null);
      }

      /// <summary>
      /// Provides a copy of a file without caching the copy.
      /// </summary>
      /// <param name="fullPath">Full (absolute) path of the file to be copied.</param>
      /// <returns>The reference to the copy file if successful, or null if the operation failed or if the
      /// file had already been cached.</returns>
      public string ProvideNewCopy(string fullPath)
      {
         string refToCopy;
         DateTime modTime = DateTime.Now;
         long fileSize = 0;

         // False means either a cached copy already existed or the copy failed; reloading replaces
         // the cached copy with a fresh one, and the old one is deleted at once since this caller
         // holds no reference to it.
         if (!ProvideCopy(fullPath, out refToCopy, ref modTime, ref fileSize))
         {
            if (ReloadCopy(fullPath, null, out refToCopy, ref modTime, ref fileSize))
               this.ReloadFinishDeleting();
            else if (refToCopy == null)
               DeleteCopy(fullPath);
         }

         return refToCopy;
      }

      /// <summary>
      /// Deletes a copy of a file from cache.  This method will do nothing if the copy is not cached.
      /// </summary>
      /// <param name="fullPath">Full path to the original file.</param>
      public void DeleteCopy(string fullPath)
      {
         if (!m_initializedSubdirectories)
            return;

         FileCacheEntry entry = null;
         if (m_cachedFiles.TryGetValue(fullPath, out entry))
         {
            string fullPathOfCopy = Path.Combine(m_fullPathToDirectoryForCopies, entry.fileName);
            deleteFile(fullPathOfCopy, fullPath);
            m_cachedFiles.Remove(fullPath);
         }
      }

      /// <summary>
      /// Empties the cache and (optionally) resets the cache.
      /// </summary>
      /// <param name="reset">If true, will reset the cache, so that subsequent operations would
      /// initialize a new cache.</param>
      public void EmptyCache(bool reset)
      {
         if (!m_initializedSubdirectories)
            return;

         // The dictionary is not changed inside this loop, so enumerating its keys is allowed; it
         // is cleared only afterwards.
         foreach (string fullPath in m_cachedFiles.Keys)
         {
            FileCacheEntry entry = null;
            if (m_cachedFiles.TryGetValue(fullPath, out entry))
            {
               string fullPathOfCopy = Path.Combine(m_fullPathToDirectoryForCopies, entry.fileName);
               deleteFile(fullPathOfCopy, fullPath + " (emptying cache)");
            }
         }

         m_cachedFiles.Clear();
         // Deferred deletions from earlier reloads also run here, so after emptying, no cached or
         // pending copy is left.
         this.ReloadFinishDeleting();

         if (reset)
         {
            try
            {
               // Only directories created by this cache are removed, and only while empty,
               // starting at the first level that did not exist before.
               cleanupDirectoriesHelper(m_firstNewSubdirectory, m_fullPathToFirstNewSubdirectory);
            }
            catch (Autodesk.Revit.Exceptions.IOException ioE)
            {
               string msg = ioE.Message;
               CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: I/O exception when cleaning up cache directories.");
               CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
            }
            catch (Exception except)
            {
               string msg = except.Message;
               CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when cleaning up cache directories.");
               CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
            }

            // Clearing these makes the next InitSubdirectories pick a new location;
            // m_fullPathToDirectoryForCopies keeps its old value until then.
            m_subdirectories = null;
            m_fullPathToFirstNewSubdirectory = null;
            m_initializedSubdirectories = false;
            m_cacheLocationPrefix = null;
         }
      }

      /// <summary>
      /// Reloads a file.  It will replace the file name (and possibly path) in cache, but will not explicitly
      /// delete the file until all references to this file are released.
      /// </summary>
      /// <param name="fullPath">Full path or Urn path of the original file.  This is used as a key into the cache.</param>
      /// <param name="fullUpdatedPath">Full path of the replacement file, or NULL to indicate that the new
      /// version of the file can be read using <paramref name="fullPath"/> (used for Urn paths).</param>
      /// <param name="fullPathOfCopy">The full path of the new copy of the replacement file.</param>
      /// <param name="modified">Modified time of the replacement file (for Model Files)./</param>
      /// <param name="fileSizeBytes">Size of the replacement file (for Model Files).</param>
      /// <returns>True if succeeded, or false if any element (including the reference or the file) fails to be updated.</returns>
      public bool ReloadCopy(string fullPath, string fullUpdatedPath, out string fullPathOfCopy, ref DateTime modified, ref long fileSizeBytes)
      {
         fullPathOfCopy = null;

         if (!m_initializedSubdirectories)
            return false;

         FileCacheEntry entry = null;
         if (!m_cachedFiles.TryGetValue(fullPath, out entry))
            return false;

         // With no new path, the original key is read again; for Urn paths the same key already
         // yields the new version.
         bool noNewPath = (fullUpdatedPath == null);

         if (noNewPath)
            fullUpdatedPath = fullPath;

         Tuple<DateTime, long> fileInfo = getFileInfo(fullUpdatedPath);
         if (fileInfo == null)
            return false;

         // The new copy gets a new random name, so the old copy stays untouched while other
         // references may still read it.
         string fullPathForCopy = updateCopy(fullPath, entry, fullUpdatedPath, fileInfo.Item1, fileInfo.Item2);
         if (fullPathForCopy == null)
            return false;

         fullPathOfCopy = fullPathForCopy;
         modified = fileInfo.Item1;
         fileSizeBytes = fileInfo.Item2;

         return true;
      }

      /// <summary>
      /// Reverts the ReloadCopy.
      /// </summary>
      /// <param name="fullPath">The file path.</param>
      /// <returns>Null.</returns>
      public string ReloadCopyRevert(string fullPath)
      {
         FileCacheEntry entry = null;

         m_cachedFiles.TryGetValue(fullPath, out entry);

         return null;
      }

      /// <summary>
      /// Finishes deleting files after the ReloadCopy operations.
      /// </summary>
      public void ReloadFinishDeleting()
      {
         // Failures are only logged, and the list is cleared either way, so a file that could not
         // be deleted is not retried.
         foreach (Tuple<string, string> tup in m_filesToDelete)
            deleteFile(tup.Item1, tup.Item2);

         m_filesToDelete.Clear();
      }

      /// <summary>
      /// Change the files cache file's reference.
      /// </summary>
      /// <param name="key">The referenced file's key.</param>
      /// <param name="replacementKey">The replaced file's key.</param>
      /// <returns>True if the change operation succeded, false if not. (especially if the replacement file does not exist)</returns>
      public bool ChangeKey(string key, string replacementKey)
      {
         if (key == null || replacementKey == null)
            return false;

         // Refused if the new key is already in use, so no existing entry is overwritten and its
         // copy is not orphaned.
         if (m_cachedFiles.ContainsKey(replacementKey))
            return false;

         FileCacheEntry entry = null;
         if (m_cachedFiles.TryGetValue(key, out entry))
         {
            // The entry object moves as is; the copy on disk keeps its name and is not touched.
            m_cachedFiles.Remove(key);
            m_cachedFiles.Add(replacementKey, entry);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Makes a new copy of a file, assuming it's not currently in cache (in which case this operation will fail).
      /// </summary>
      /// <param name="fullPath">The full source path.</param>
      /// <param name="modified">Modification time of the source file that is copied (for Model Files).</param>
      /// <param name="fileSizeBytes">Size of the source file that is copied (for Model Files).</param>
      /// <returns>The full path of the file copy.</returns>
      private string makeNewCopy(string fullPath, ref DateTime modified, ref long fileSizeBytes)
      {
         // Size and write time are read before copying, so they describe the source as it was just
         // before the copy.
         Tuple<DateTime, long> fileInfo = getFileInfo(fullPath);

         if (fileInfo != null)
         {
            string fullPathOfCopy = makeNewCopy(fullPath, fileInfo.Item1, fileInfo.Item2);
            if (fullPathOfCopy != null)
            {
               modified = fileInfo.Item1;
               fileSizeBytes = fileInfo.Item2;
            }
            return fullPathOfCopy;
         }

         return null;
      }

      /// <summary>
      /// Makes a new copy of a file, assuming it's not currently in cache (in which case this operation will fail).
      /// </summary>
      /// <param name="fullPath">The full source path.</param>
      /// <param name="modified">Modification time of the file that is copied (for Model Files).</param>
      /// <param name="sizeBytes">File size of the file that is copied (for Model Files).</param>
      /// <returns>The full path of the file copy.</returns>
      private string makeNewCopy(string fullPath, DateTime modified, long sizeBytes)
      {
         string copyFileName = getNewFileName(fullPath, m_fullPathToDirectoryForCopies);
         if (copyFileName == null)
            return null;

         string fullPathOfCopy = Path.Combine(m_fullPathToDirectoryForCopies, copyFileName);
         if (!copyFile(fullPath, fullPathOfCopy))
            return null;

         FileCacheEntry newEntry = new FileCacheEntry(copyFileName, modified, sizeBytes);
         // The entry is added only after the copy succeeds, so a failed copy leaves no entry.
         m_cachedFiles[fullPath] = newEntry;

         return fullPathOfCopy;
      }

      /// <summary>
      /// Updates a copy of a file.  Will replace the existing copy in cache.
      /// </summary>
      /// <param name="fullPath">The original path of the file.</param>
      /// <param name="entry">The entry of the file in cache.</param>
      /// <param name="fullUpdatedPath">The full path of the updated file.</param>
      /// <param name="updatedModified">The updated file modification time.</param>
      /// <param name="updatedSizeBytes">The updated file size.</param>
      /// <returns>The new full path of the file copy.</returns>
      private string updateCopy(string fullPath, FileCacheEntry entry, string fullUpdatedPath,
         DateTime updatedModified, long updatedSizeBytes)
      {
         string copyFileName = getNewFileName(fullUpdatedPath, m_fullPathToDirectoryForCopies);
         if (copyFileName == null)
            return null;

         string fullPathOfCopy = Path.Combine(m_fullPathToDirectoryForCopies, copyFileName);
         // The new file is copied before the old copy is dropped; if the copy fails, the entry
         // still points to the old, valid copy.
         if (!copyFile(fullUpdatedPath, fullPathOfCopy))
            return null;

         string fullPathOfOldCopy = Path.Combine(m_fullPathToDirectoryForCopies, entry.fileName);
         // Deletion is deferred (now = false) because the old copy may still be open;
         // ReloadFinishDeleting or EmptyCache removes it later.
         deleteFile(fullPathOfOldCopy, fullPath, false);

         // The entry object in the dictionary is changed in place, so the dictionary needs no new
         // assignment.
         entry.fileName = copyFileName;
         entry.modified = updatedModified;
         entry.fileSizeBytes = updatedSizeBytes;

         return fullPathOfCopy;
      }

      /// <summary>
      /// Clean all of the files of the specified directory, and all its sub-directories.
      /// </summary>
      /// <param name="pathToDirectory">The full path of the root directory.</param>
      /// <returns>True if all of the files of the directory  and all its sub-directories were deleted, false if there were any errors.</returns>
      public static bool CleanDirectory(string pathToDirectory)
      {
         DirectoryInfo di = null;
         try
         {
            if (!Directory.Exists(pathToDirectory))
            {
               return true;
            }
            di = new DirectoryInfo(pathToDirectory);
         }
         catch (Exception except)
         {
            string msg = except.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when cleaning: " + pathToDirectory);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);

            return false;
         }

         bool errorHasOccurred = false;
         // The read-only flag is cleared first because deleting a read-only file fails; one
         // failing file does not stop the others.
         foreach (System.IO.FileInfo fi in di.GetFiles())
         {
            try
            {
               var fileAttributes = fi.Attributes;
               if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
               {
                  fi.Attributes = (fileAttributes & ~FileAttributes.ReadOnly);
               }

               fi.Delete();
            }
            catch (Autodesk.Revit.Exceptions.IOException ioE)
            {
               CoordinationModelDBApplication.WriteJournalComment("IOException: " + ioE.Message);
               errorHasOccurred = true;
            }
            catch (Exception e)
            {
               CoordinationModelDBApplication.WriteJournalComment("Exception: " + e.Message);
               errorHasOccurred = true;
            }
         }

         foreach (DirectoryInfo subDir in di.GetDirectories())
         {
            // The "||" short-circuits: after the first error, remaining subdirectories are not
            // cleaned at all.
            errorHasOccurred = errorHasOccurred || (!CleanDirectory(subDir.FullName));
         }

         try
         {
            // We will also remove this directory.
            var attributes = di.Attributes;
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
               di.Attributes = (attributes & ~FileAttributes.ReadOnly);
            }

            // Fails if anything in the directory could not be deleted; that is logged and reported
            // as false.
            di.Delete();
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            CoordinationModelDBApplication.WriteJournalComment("IOException: " + ioE.Message);
            errorHasOccurred = true;
         }
         catch (Exception e)
         {
            CoordinationModelDBApplication.WriteJournalComment("Exception: " + e.Message);
            errorHasOccurred = true;
         }

         return (!errorHasOccurred);
      }

      /// <summary>
      /// Copies file from one full path to another.
      /// </summary>
      /// <param name="fullPathFrom">Full source path.</param>
      /// <param name="fullPathTo">Full target path.</param>
      /// <returns>True if succeeded, false otherwise.</returns>
      private bool copyFile(string fullPathFrom, string fullPathTo)
      {
         try
         {
            // File.Copy without overwrite throws if the target exists; getNewFileName checks for
            // existing names first, and any throw is logged and returns false.
            File.Copy(fullPathFrom, fullPathTo);
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            string msg = ioE.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: I/O exception when copying file: " + fullPathFrom);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);

            return false;
         }
         catch (Exception except)
         {
            string msg = except.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when copying file: " + fullPathFrom);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);

            return false;
         }

         return true;
      }

      /// <summary>
      /// Deletes the file.
      /// </summary>
      /// <param name="fullPath">The full path of the file to delete.</param>
      /// <param name="origFullPathForMessage">The full path as seen from external as the file to delete.</param>
      /// <param name="now">True if we should delete the file now, false if we should wait and delete the file later.</param>
      private void deleteFile(string fullPath, string origFullPathForMessage, bool now = true)
      {
         if (!now)
         {
            // The suffix marks the deferred deletion in the journal message if it later fails.
            m_filesToDelete.Add(new Tuple<string, string>(fullPath, origFullPathForMessage + "(deferred)"));
            return;
         }

         try
         {
            var attributes = File.GetAttributes(fullPath);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
               File.SetAttributes(fullPath, attributes & ~FileAttributes.ReadOnly);
            }

            File.Delete(fullPath);
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            string msg = ioE.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: I/O exception when deleting copy of file: " + origFullPathForMessage);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
         }
         catch (Exception except)
         {
            string msg = except.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when deleting copy of file: " + origFullPathForMessage);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
         }
      }

      /// <summary>
      /// Access information about a file.
      /// </summary>
      /// <param name="fullPath">The full external path to the file.</param>
      /// <returns>This returns a tuple of Last Write time of the file and the current file size.</returns>
      private Tuple<DateTime, long> getFileInfo(string fullPath)
      {
         try
         {
            FileInfo fileInfo = new FileInfo(fullPath);

            // FileInfo.Length throws when the file is missing; the null return then makes copy and
            // reload fail without changing the cache.
            return new Tuple<DateTime, long>(fileInfo.LastWriteTime, fileInfo.Length);
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            string msg = ioE.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: I/O exception when accessing file: " + fullPath);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
         }
         catch (Exception except)
         {
            string msg = except.Message;
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: unexpected exception when accessing file: " + fullPath);
            CoordinationModelDBApplication.WriteJournalComment("CoordinationModel FileCache: exception message: " + msg);
         }

         return null;
      }

      /// <summary>
      /// Gets a new file name for the cached copy.
      /// </summary>
      /// <param name="fullPath">The full path of the file.</param>
      /// <param name="destinationDir">The full path of the destination folder.</param>
      /// <returns>A unique random file name for this file.</returns>
      private string getNewFileName(string fullPath, string destinationDir)
      {
         // Up to ten random names are tried; null after ten names that all exist, or after an I/O
         // exception.
         int numAttempts = 10;
         string fileName = Path.GetFileName(fullPath);
         string extension = Path.GetExtension(fullPath);
         try
         {
            while (numAttempts > 0)
            {
               --numAttempts;
               string copyFileName = Path.GetRandomFileName();
               string proposedCopyFileName = null;
               if (debugUseRealFileNames)
                  proposedCopyFileName = Path.GetFileNameWithoutExtension(copyFileName) + fileName;
               else
                  proposedCopyFileName = Path.ChangeExtension(copyFileName, extension);
               if (!File.Exists(Path.Combine(destinationDir, proposedCopyFileName)))
                  return proposedCopyFileName;
            }
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            CoordinationModelDBApplication.WriteJournalComment("IOException: " + ioE.Message);
         }

         return null;
      }

      /// <summary>
      /// Gets a new directory name.
      /// </summary>
      /// <param name="fullPathParent">The full path of the parent directory.</param>
      /// <returns>A unique random directory "file name" to be used as a new directory.</returns>
      private static string getNewDirectoryName(string fullPathParent)
      {
         int numAttempts = 10;
         try
         {
            while (numAttempts > 0)
            {
               --numAttempts;
               // The random name's extension is dropped so the directory name has no dot.
               string copyDirName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
               if (!Directory.Exists(Path.Combine(fullPathParent, copyDirName)))
                  return copyDirName;
            }
         }
         catch (Autodesk.Revit.Exceptions.IOException ioE)
         {
            CoordinationModelDBApplication.WriteJournalComment("IOException: " + ioE.Message);
         }

         return null;
      }

      /// <summary>
      /// Recursively cleans up directories that were created as a result of this call.
      /// </summary>
      /// <param name="current">The current index of the directory to clean up in m_subdirectories.</param>
      /// <param name="currentpath">The full path of the current directory to clean up.</param>
      /// <returns>The return value of this function will determine whether the previous directory will be deleted or not.  
      /// If this directory is deleted when it was created as a result of this call, or  the previous directory and this directory were both created as a result of this call, true will be returned.
      /// If either this directory or the previous directory already existed before this call, this will return false.</returns>
      private bool cleanupDirectoriesHelper(int current, string currentpath)
      {
         // Also covers a null path, which means every level existed before initialization and
         // nothing is to be removed.
         if (current > (m_subdirectories.Count - 1) || currentpath == null)
         {
            return false;
         }

         else if (current == (m_subdirectories.Count - 1))
         {
            // A directory is removed only when empty, so files left by other processes or failed
            // deletions keep it.
            if (Directory.GetFiles(currentpath).Length == 0 && Directory.GetDirectories(currentpath).Length == 0)
            {
               Directory.Delete(currentpath);
               return true;
            }
            else
            {
               return false;
            }
         }
         else 
         {
            // Depth first: a parent is removed only when its child was removed and it is now
            // empty.
            if (cleanupDirectoriesHelper((current + 1),Path.Combine(currentpath, m_subdirectories[current + 1])))
            {
               if (Directory.GetFiles(currentpath).Length == 0 && Directory.GetDirectories(currentpath).Length == 0)
               {
                  Directory.Delete(currentpath);
                  return true;
               }
            }

            return false;
         }
      }
   }
}
