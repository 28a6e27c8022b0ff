// Part of the stand-in for the Sigma desktop application (see SigmaApplication.cs): its open projects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sigma
{
    internal class SigmaProjectCollection : ISigmaProjectCollection
    {
        private readonly List<SigmaProject> projects = new List<SigmaProject>();

        /// <summary>
        /// The project last opened, or the last one left open when the active one is closed.
        /// </summary>
        public SigmaProject Active { get; private set; }

        public int Count => projects.Count;

        public ISigmaProject this[int Index] => projects[Index];

        public IEnumerator GetEnumerator()
        {
            return projects.ToArray().GetEnumerator();
        }

        /// <summary>
        /// Closes the project; its subscribers are told spnShutdown.
        /// </summary>
        public void Remove(int Index)
        {
            SigmaProject project = projects[Index];
            projects.RemoveAt(Index);
            if (project == Active)
                Activate(projects.Count > 0 ? projects[projects.Count - 1] : null);
            project.Notify(SigmaProjectNotification.spnShutdown);
        }

        /// <summary>
        /// Opens the Sigma file and makes it the active project. The stand-in's files name no
        /// template of their own, so MergeTemplate changes nothing.
        /// </summary>
        public ISigmaProject AddFromFile(string Filename, bool MergeTemplate)
        {
            SigmaProject project = new SigmaProject(Filename);
            projects.Add(project);
            Activate(project);
            return project;
        }

        public ISigmaProject FindProjectByFilename(string Filename, bool CaseSensitive)
        {
            return projects.Find(p => string.Equals(p.Filename, Filename, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
        }

        internal void CloseAll()
        {
            while (projects.Count > 0)
                Remove(projects.Count - 1);
        }

        private void Activate(SigmaProject project)
        {
            SigmaProject previous = Active;
            Active = project;
            previous?.Notify(SigmaProjectNotification.spnDeactivate);
            project?.Notify(SigmaProjectNotification.spnActivate);
        }
    }
}
