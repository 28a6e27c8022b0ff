/*
 * Runs an add-in outside Revit. The manifest supplies the assembly and the IExternalApplication
 * class, whose OnStartup fills the UIControlledApplication with tabs, panels, buttons and dockable
 * panes. The model is opened through the same UIApplication, so a command later finds it as the
 * active document. A command runs only when a third argument is given, and snapshots taken before
 * and after it are compared key by key to report what it changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// The short host example: loads the add-in that a manifest names, starts it on the Revit
    /// stand-in, prints the ribbon it registered, opens a model file and runs the command of a
    /// button (or a command class named on the command line), printing its result and what changed.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RevitHost <manifest.addin> <model file> [button name | command class]");
                return 2;
            }

            // Only the first AddIn element is read; any later ones in the manifest are ignored.
            XElement addIn = XDocument.Load(args[0]).Root.Element("AddIn");
            // The Assembly value is taken relative to the manifest's folder, e.g. "addins/x.addin"
            // with "bin/y.dll" gives "addins/bin/y.dll"; a rooted Assembly value is used as is,
            // since Path.Combine returns it unchanged.
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), (string)addIn.Element("Assembly"));
            string className = (string)addIn.Element("FullClassName");
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            Console.WriteLine($"Add-in: {addIn.Element("Name")?.Value} ({Path.GetFileName(assemblyPath)}, {className})");

            var uiApplication = new UIApplication(new Application());
            var controlled = new UIControlledApplication(uiApplication);
            // A startup failure is printed instead of ending the run, so the ribbon registered
            // before the failure and the model can still be inspected.
            try
            {
                var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(className, true));
                Console.WriteLine($"OnStartup: {application.OnStartup(controlled)}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnStartup stopped: {Describe(ex)}");
            }

            foreach (string tab in controlled.Tabs) Console.WriteLine($"Tab \"{tab}\"");
            foreach (var (_, panel) in controlled.Panels)
            {
                Console.WriteLine($"  Panel \"{panel.Name}\"{(panel.Visible ? "" : " (hidden)")}");
                // Only push buttons are listed; other item kinds a panel holds are skipped.
                foreach (PushButton button in panel.GetItems().OfType<PushButton>())
                    Console.WriteLine($"    Button \"{button.Name}\" -> {button.ClassName}{(button.Visible ? "" : " (hidden)")}{(button.Enabled ? "" : " (disabled)")}");
            }
            foreach (var pane in controlled.RegisteredPanes) Console.WriteLine($"  Dockable pane \"{pane.Value.Title}\"");

            Document document = uiApplication.OpenAndActivateDocument(args[1]).Document;
            Console.WriteLine($"Model \"{document.Title}\": {new FilteredElementCollector(document).GetElementCount()} elements");
            if (args.Length < 3) return 0;

            // ns keeps the trailing dot: "A.B.App" gives "A.B.", so the argument "Cmd" becomes
            // "A.B.Cmd". A class name without a dot gives an empty ns, and the argument is used
            // unchanged.
            string ns = className.Substring(0, className.LastIndexOf('.') + 1);
            // A button whose Name equals the argument wins, and its ClassName is used even when
            // the argument is itself a class name.
            string commandClass = controlled.Panels.SelectMany(p => p.Panel.GetItems()).OfType<PushButton>().FirstOrDefault(b => b.Name == args[2])?.ClassName
                ?? (args[2].StartsWith(ns) ? args[2] : ns + args[2]);
            // Taken before the command, so the comparison counts only what the command and the
            // following Idle call change.
            Dictionary<string, string> before = Snapshot(document);
            Console.WriteLine($"Command {commandClass}:");
            try
            {
                var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(commandClass, true));
                string message = "";
                Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                Console.WriteLine($"  result: {result}{(string.IsNullOrEmpty(message) ? "" : $", message: {message}")}");
                // Runs after the command and before the second snapshot, so its changes are
                // reported as the command's.
                uiApplication.Idle();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"  stopped: {Describe(ex)}");
            }

            // This follows the catch, so a command that throws still has its partial changes
            // reported.
            Dictionary<string, string> after = Snapshot(document);
            // Only keys present afterwards are compared, so an entry that disappears is not
            // listed, and a new key prints "(none)" as its old value.
            var changes = after.Where(a => !before.TryGetValue(a.Key, out string b) || b != a.Value).ToList();
            Console.WriteLine(changes.Count == 0 ? "  model unchanged" : "  changed:");
            foreach (var change in changes)
                Console.WriteLine($"    {change.Key}: {(before.TryGetValue(change.Key, out string old) ? old : "(none)")} -> {change.Value}");
            return 0;
        }

        /// <summary>
        /// Unwraps TargetInvocationException layers, such as Activator.CreateInstance adds when a
        /// constructor throws, so the exception raised by the add-in's own code is shown.
        /// </summary>
        private static string Describe(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            return $"{ex.GetType().FullName}: {ex.Message}";
        }

        /// <summary>Every parameter value, the project parameters and what the active view shows.</summary>
        private static Dictionary<string, string> Snapshot(Document document)
        {
            var values = new Dictionary<string, string>();
            foreach (Element element in new FilteredElementCollector(document))
                foreach (Parameter parameter in element.Parameters)
                    values[$"{element} \"{parameter.Definition.Name}\""] = parameter.AsValueString() ?? "";
            DefinitionBindingMapIterator bindings = document.ParameterBindings.ForwardIterator();
            while (bindings.MoveNext()) values[$"project parameter \"{bindings.Key.Name}\""] = bindings.Current.GetType().Name;
            var shown = new FilteredElementCollector(document, document.ActiveView.Id).WhereElementIsNotElementType()
                .Where(e => e.Category != null && !(e is Level || e is Material || e is View || e is ProjectInfo || e is Family));
            values[$"view \"{document.ActiveView.Name}\" shows"] = string.Join(", ", shown.Select(e => e.Id.ToString()));
            return values;
        }
    }
}
