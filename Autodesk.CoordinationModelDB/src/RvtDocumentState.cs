using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Class that holds the Document state.
    /// </summary>
    internal class RvtDocumentState
    {
        /// <summary>
        /// One state per open Document, keyed by the Document instance. The dictionary is static
        /// and shared by all callers, and entries stay until Remove is called.
        /// </summary>
        private static Dictionary<Document, RvtDocumentState> _states = new Dictionary<Document, RvtDocumentState>();
        #region Properties

        /// <summary>
        /// The Revit Document.
        /// </summary>
        internal Document RvtDoc { get; set; }

        /// <summary>
        /// Boolean that tracks saving state of doc.
        /// </summary>
        internal bool DocSaving { get; set; }

        /// <summary>
        /// Boolean that tracks synchronizing state of doc.
        /// </summary>
        internal bool DocSynchronizingWithCentral { get; set; }
        #endregion

        /// <summary>
        /// Get an RvtDocumentState from the dictionary _states for a Document doc.
        /// </summary>
        /// <param name="doc">
        /// The document to start doc state for.
        /// </param>
        /// <returns>
        /// A version of the RvtDocumentState, possibly null.
        /// </returns>
        internal static RvtDocumentState GetState(Document doc)
        {
            // Stays null when there is no entry for the document, or when the lookup throws (for
            // example on a null key).
            RvtDocumentState docState = null;
            try
            {
                _states.TryGetValue(doc, out docState);
            }
            catch (Exception)
            {
            }
            return docState;
        }

        /// <summary>
        /// Generic method for intializing an RvtDocumentState for a document and
        /// adding that to the dictionary _states.
        /// </summary>
        /// <param name="doc">
        /// The document to start doc state for.
        /// </param>
        internal static void Add(Document doc)
        {
            // Add is idempotent: an existing state is kept with its flags, so a second Add never
            // resets DocSaving or DocSynchronizingWithCentral.
            RvtDocumentState docState = GetState(doc);
            if (docState == null)
            {
                docState = new RvtDocumentState();
                docState.RvtDoc = doc;
                _states.Add(doc, docState);
            }
        }

        /// <summary>
        /// Remove a doc's stateful info from the dictionary.
        /// </summary>
        /// <param name="doc">
        /// The document document doc state for.
        /// </param>
        internal static void Remove(Document doc)
        {
            // Removing a document that has no entry is a no-op.
            _states.Remove(doc);
        }

        /// <summary>
        /// Generic method for checking if the doc state dictionary has a doc state.
        /// </summary>
        /// <param name="doc">
        /// The document to check is here.
        /// </param>
        /// <returns>
        /// A version true if key 'doc' in dictionary, false if not.
        /// </returns>
        internal static bool HasStateFor(Document doc)
        {
            // For a null doc this throws, unlike GetState, which swallows the exception.
            return _states.ContainsKey(doc);
        }
    }
}
