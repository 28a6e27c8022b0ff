/*
 * Builds the "Sigma Estimates" ribbon tab in Revit at startup and keeps, as static state, the
 * ribbon panels and buttons, the one Sigma connector and shared helpers that commands reach
 * through this class. OnStartup loads the permissions and creates only the panels and buttons
 * those flags allow. It also subscribes the matching feature handlers to document, idling and
 * dockable frame events. Afterwards, commands and the document handlers call the static toggle
 * methods to swap paired enabled/disabled buttons and to switch between the reset panel and the
 * working panels. The Sigma property connects lazily and enforces a minimum Sigma version, and
 * SupportedFeatures turns the connected version into per-feature flags.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2026.NewVersionWindow;
using AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2026.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction;
using AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding;
using AlviRia.Sigma.Integrations.Revit2026.MeasurementRules;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class SigmaRevitToolsApplication : IExternalApplication
    {
        public const string ApplicationName = "Sigma Revit Integration";
        
        /// <summary>
        /// Panels are static so the static toggle methods can reach them when commands call in. A
        /// panel stays null when its permissions kept it from being created, and TogglePanels
        /// checks for that.
        /// </summary>
        private static RibbonPanel resetConnectionRibbonPanel = null;
        private static RibbonPanel liveRibbonPanel = null;
        private static RibbonPanel dockRibbonPanel = null;
        private static RibbonPanel propertiesRibbonPanel = null;
        private static RibbonPanel viewRibbonPanel = null;

        /// <summary>
        /// The single live link button switches between a Connect and a Disconnect look;
        /// ToggleConnectButton swaps its text, tooltip and image using the fixed pairs below.
        /// </summary>
        private static RibbonButton ribbonButtonLiveLink = null;
        private static readonly string itemTextLiveLinkConnect = "Connect";
        private static readonly string itemTextLiveLinkDisconnect = "Disconnect";
        private static readonly string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
        private static readonly string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        /// <summary>
        /// Both images are loaded only when AllowSigmaLive is granted, together with the button.
        /// </summary>
        private static BitmapImage imageLiveLinkConnect = null;
        private static BitmapImage imageLiveLinkDisconnect = null;

        /// <summary>
        /// Refresh appears as two buttons running the same command. The disabled one is shown by
        /// default and the enabled one is hidden by default, and EnableRefreshButton keeps exactly
        /// one of them visible.
        /// </summary>
        private static RibbonButton ribbonButtonRefreshDisabled = null;
        private static RibbonButton ribbonButtonRefreshEnabled = null;

        /// <summary>
        /// Same pairing for the settings wizard: the enabled button starts hidden, the disabled one
        /// starts visible and greyed out, and EnableConnectSettings flips them.
        /// </summary>
        private static RibbonButton ribbonButtonWizardEnabled = null;
        private static RibbonButton ribbonButtonWizardDisabled = null;        

        /// <summary>
        /// Null unless AllowImportFromSigma was granted; TogglePanels only changes its Enabled
        /// state.
        /// </summary>
        private static RibbonButton ribbonButtonImport = null;

        /// <summary>
        /// Created lazily by the Sigma property and set back to null by DisconnectFromSigma;
        /// IsSigmaStarted is just a null test on this field.
        /// </summary>
        private static SigmaConnector sigma = null;
        /// <summary>
        /// Minimum Sigma version; only its first three parts appear in the error text, so
        /// 5.1.0.9065 shows as 5.1.0.
        /// </summary>
        private static readonly System.Version requiredVersion = new System.Version(5, 1, 0, 9065);

        /// <summary>
        /// Both helpers are created on first use and then reused for the rest of the session.
        /// </summary>
        private static SupportedFeatures supportedFeatures = null;
        private static SigmaExtensibleStorage sigmaExtensibleStorage = null;

        /// <summary>
        /// Created at most once, in OnStartup, and only when live link or type coding is permitted;
        /// otherwise it stays null.
        /// </summary>
        public static SelectionChangedWatcher SelectionChanged = null;
        /// <summary>
        /// Releases nothing; the connector is torn down only through DisconnectFromSigma.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Every button points at this assembly path, so Revit loads each command class by its
            // full name from this DLL. The Images folder next to it supplies the button icons.
            string currentAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            // The loaded permission flags decide which panels, buttons and event handlers are
            // created below. The Reset, View Properties, Element Properties and Help panels are
            // created whatever the flags say.
            Permissions permissions = Permissions.Load();

            string tabName = "Sigma Estimates";
            application.CreateRibbonTab(tabName);

            //Initialize Reset Connection Panel
            resetConnectionRibbonPanel = application.CreateRibbonPanel(tabName, "Sigma");

            // PushButtonData takes an internal name, the label, the assembly path and the full
            // name of the command class to run.
            PushButtonData pushButtonDataResetConnection = new PushButtonData(
                "Reset",
                "Reset",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.CommandResetConnectionToSigma");
            pushButtonDataResetConnection.ToolTip = "Reset connection to and/or shutdown Sigma";
            pushButtonDataResetConnection.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaResetConnection.png", UriKind.Absolute));
            PushButtonData buttonResetConnection = pushButtonDataResetConnection;

            resetConnectionRibbonPanel.AddItem(buttonResetConnection);
            // The reset panel starts hidden; ToggleResetConnectionPanel(true) shows it in place of
            // the working panels.
            resetConnectionRibbonPanel.Visible = false;

            // The 5D Link panel exists only if at least one of its four features is allowed;
            // otherwise liveRibbonPanel stays null and TogglePanels skips it.
            if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma)
            {
                //Initialize Live Link Panel
                liveRibbonPanel = application.CreateRibbonPanel(tabName, "5D Link");

                if (permissions.AllowSigmaLive)
                {
                    //Add button "LiveLink" to live Link Panel
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaLiveLink.png", UriKind.Absolute));
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaLiveLinkActive.png", UriKind.Absolute));

                    PushButtonData pushButtonDataLiveLink = new PushButtonData(
                        "Connect",
                        itemTextLiveLinkConnect,
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaLive.SigmaLiveCommand");
                    pushButtonDataLiveLink.ToolTip = toolTipLiveLinkConnect;
                    pushButtonDataLiveLink.LargeImage = imageLiveLinkConnect;
                    PushButtonData buttonLiveLink = pushButtonDataLiveLink;

                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(buttonLiveLink) as RibbonButton;

                    // Lets the live link command react when a document closes.
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaLiveCommand.EventHandler.Application_DocumentClosed);

                }
                // Add Buttons for "Send to Sigma"
                if (permissions.AllowSendToSigma)
                {
                    // Add button "Refresh Disabled" to liveRibbonPanel
                    PushButtonData pushButtonRefreshDisabled = new PushButtonData(
                        "Disabled",
                        "Update\r5D model",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.CommandExportToSigma");
                    pushButtonRefreshDisabled.ToolTip = "Export quantities from model to Sigma";
                    pushButtonRefreshDisabled.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaRefresh.png", UriKind.Absolute));
                    PushButtonData buttonRefreshDisabled = pushButtonRefreshDisabled;

                    // The disabled twin is visible but greyed out at start, so refresh cannot run
                    // until EnableRefreshButton(true) swaps in the enabled twin.
                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(buttonRefreshDisabled) as RibbonButton;
                    ribbonButtonRefreshDisabled.Enabled = false;

                    // Add button "Refresh Enabled" to liveRibbonPanel
                    PushButtonData pushButtonRefreshEnabled = new PushButtonData(
                        "Enabled",
                        "Update\r5D model",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.CommandExportToSigma");
                    pushButtonRefreshEnabled.ToolTip = "Export quantities from model to Sigma";
                    pushButtonRefreshEnabled.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaRefresh.png", UriKind.Absolute));
                    PushButtonData buttonRefreshEnabled = pushButtonRefreshEnabled;

                    // Both twins run CommandExportToSigma. They differ in their internal names,
                    // which keeps them apart on the same panel, and in their starting state.
                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(buttonRefreshEnabled) as RibbonButton;
                    ribbonButtonRefreshEnabled.Visible = false;
                }
               // Add Buttons for Wizard command
               if (permissions.AllowEditSettings)
                {
                    // Add button "Wizard Enabled" to liveRibbonPanel
                    PushButtonData pushButtonWizardEnabled = new PushButtonData(
                        "ConnectSettingsEnabled",
                        "Connect\rSettings",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaWizard.WizardCommand");
                    pushButtonWizardEnabled.ToolTip = "Edit settings for exporting from model to Sigma";
                    pushButtonWizardEnabled.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaWizard.png", UriKind.Absolute));
                    PushButtonData buttonWizardEnabled = pushButtonWizardEnabled;

                    // The enabled wizard button is added first and hidden, so at start only the
                    // greyed-out disabled one below is seen.
                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(buttonWizardEnabled) as RibbonButton;
                    ribbonButtonWizardEnabled.Visible = false;

                    // Add button "Wizard Disabled" to liveRibbonPanel
                    PushButtonData pushButtonWizardDisabled = new PushButtonData(
                        "ConnectSettingsDisabled",
                        "Connect\rSettings",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaWizard.WizardCommand");
                    pushButtonWizardDisabled.ToolTip = "Edit settings for exporting from model to Sigma";
                    pushButtonWizardDisabled.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaWizard.png", UriKind.Absolute));
                    PushButtonData buttonWizardDisabled = pushButtonWizardDisabled;

                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(buttonWizardDisabled) as RibbonButton;
                    ribbonButtonWizardDisabled.Enabled = false;
                }


                // Add buttons for Import from Sigma
                if (permissions.AllowImportFromSigma)
                {
                    // Add button "ImportFromSigma"
                    PushButtonData pushButtonImport = new PushButtonData(
                        "Update from 5D model",
                        "Update from\r5D model",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.ImportFromSigmaCommand");
                    pushButtonImport.ToolTip = "Update description and cost in model from Sigma file";
                    pushButtonImport.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\ImportFromSigma.png", UriKind.Absolute));
                    PushButtonData buttonImport = pushButtonImport;

                    // Kept so TogglePanels can enable or disable import depending on whether the
                    // opened document has project information.
                    ribbonButtonImport = liveRibbonPanel.AddItem(buttonImport) as RibbonButton;
                }
            }

            // The 5D Windows panel exists only with type coding or dashboard permission, and the
            // measurement rules button further down depends on it too.
            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
            {
                //Initialize Dock Panel
                dockRibbonPanel = application.CreateRibbonPanel(tabName, "5D Windows");

                if (permissions.AllowSigmaTypeCoding)
                {
                    //Add button "SigmaTypeCoding" to Dock Panel
                    PushButtonData pushButtonSigmaTypeCoding = new PushButtonData(
                        "5D Type Coding",
                        "5D Type\rCoding",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding.SigmaTypeCodingCommand");
                    pushButtonSigmaTypeCoding.ToolTip = "Live Type Coding of elements";
                    pushButtonSigmaTypeCoding.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaTypeCoding.png", UriKind.Absolute));
                    PushButtonData buttonSigmaTypeCoding = pushButtonSigmaTypeCoding;

                    dockRibbonPanel.AddItem(buttonSigmaTypeCoding);

                    // Lets the type coding command react to closed documents.
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaTypeCodingCommand.EventHandler.Application_DocumentClosed);
                }

                if (permissions.AllowSigmaDashboard)
                {
                    //Add button "SigmaDashboard" to Dock Panel
                    PushButtonData pushButtonSigmaDashboard = new PushButtonData(
                        "5D Dashboard",
                        "5D Dashboard",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard.SigmaDashboardCommand");
                    pushButtonSigmaDashboard.ToolTip = "Live calculation of Cost Price Key Figures";
                    pushButtonSigmaDashboard.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaDashboard.png", UriKind.Absolute));
                    PushButtonData buttonSigmaDashboard = pushButtonSigmaDashboard;

                    dockRibbonPanel.AddItem(buttonSigmaDashboard);

                    // The dashboard dockable pane is registered here during startup. The dashboard
                    // handlers for open, idle, frame visibility and close events are subscribed
                    // after it.
                    SigmaDashboardCommand.EventHandler.RegisterPane(application);
                    application.ControlledApplication.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(SigmaDashboardCommand.EventHandler.Application_DocumentOpened);
                    application.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(SigmaDashboardCommand.EventHandler.Application_Idling);
                    application.DockableFrameVisibilityChanged += new EventHandler<Autodesk.Revit.UI.Events.DockableFrameVisibilityChangedEventArgs>(SigmaDashboardCommand.EventHandler.Application_DockableFrameVisibilityChanged);
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaDashboardCommand.EventHandler.Application_DocumentClosed);
                }
            }
            // Add button "MeasurementRulesEngine" to Dock Panel
            PushButtonData pushButtonMeasurementRulesEngine = new PushButtonData(
                "Measurement Rules Configuration",
                "Measurement Rules\rConfiguration",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.MeasurementRules.MeasurementRulesCommand");
            pushButtonMeasurementRulesEngine.ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet";
            pushButtonMeasurementRulesEngine.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\MeasurementRules.png", UriKind.Absolute));
            PushButtonData buttonMeasurementRulesEngine = pushButtonMeasurementRulesEngine;

            // The measurement rules button has no permission check of its own. It is added only
            // when the 5D Windows panel was created, so with neither type coding nor dashboard
            // permission it does not appear.
            if (dockRibbonPanel != null)
            {
                dockRibbonPanel.AddItem(buttonMeasurementRulesEngine);
            }
            // Element Properties plugins
            //Initialize View Properties Panel
            viewRibbonPanel = application.CreateRibbonPanel(tabName, "View Properties");

            // Element Properties panel
            propertiesRibbonPanel = application.CreateRibbonPanel(tabName, "Element Properties");

            // Create Hide Elements Button
            PushButtonData pushButtonHideElements = new PushButtonData(
                "Hide Element(s)",
                "Hide\rElement(s)",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.HideElementsCommand");
            pushButtonHideElements.ToolTip = "Temporarily hide element(s) in the view";
            pushButtonHideElements.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\TemporaryHideElements.png", UriKind.Absolute));
            PushButtonData buttonHideElements = pushButtonHideElements;
            viewRibbonPanel.AddItem(buttonHideElements);
            // Create Isolate Elements Button
            PushButtonData pushButtonIsolateElements = new PushButtonData(
                "Isolate Element(s)",
                "Isolate\rElement(s)",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.IsolateElementsCommand");
            pushButtonIsolateElements.ToolTip = "Temporarily isolate element(s) in the view";
            pushButtonIsolateElements.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\TemporaryIsolateElements.png", UriKind.Absolute));
            PushButtonData buttonIsolateElements = pushButtonIsolateElements;
            viewRibbonPanel.AddItem(buttonIsolateElements); 
            // Create Reset Elements Button
            PushButtonData pushButtonResetElements = new PushButtonData(
                "Reset View",
                "Reset\rView",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.ResetElementsCommand");
            pushButtonResetElements.ToolTip = "Reset temporarily hidden or isolated element(s) in the view";
            pushButtonResetElements.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\ResetView.png", UriKind.Absolute));
            PushButtonData buttonResetElements = pushButtonResetElements;
            viewRibbonPanel.AddItem(buttonResetElements);
            // The Element Properties button needs either type coding or quantity extraction
            // permission, while Quantity Extraction needs its own flag.
            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
            {
                if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
                {
                    PushButtonData pushButtonElementProperties = new PushButtonData(
                        "Element Properties",
                        "Element\rProperties",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.ElementPropertiesCommand");
                    pushButtonElementProperties.ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.";
                    pushButtonElementProperties.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\ElementProperties.png", UriKind.Absolute));
                    PushButtonData buttonElementProperties = pushButtonElementProperties;

                    propertiesRibbonPanel.AddItem(buttonElementProperties);
                }             

                if (permissions.AllowSigmaQuantityExtraction)
                {
                    //Add button
                    PushButtonData pushButtonSigmaQuantityExtraction = new PushButtonData(
                        "Quantity Extraction",
                        "Quantity\rExtraction",
                        currentAssemblyLocation,
                        "AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction.SigmaQuantityExtractionCommand");
                    pushButtonSigmaQuantityExtraction.ToolTip = "Enables the transfer of quantities from selected elements to Sigma.";
                    pushButtonSigmaQuantityExtraction.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaQuantityExtraction.png", UriKind.Absolute));
                    PushButtonData buttonSigmaQuantityExtraction = pushButtonSigmaQuantityExtraction;

                    propertiesRibbonPanel.AddItem(buttonSigmaQuantityExtraction);

                    // Lets the quantity extraction command react to closed documents.
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaQuantityExtractionCommand.EventHandler.Application_DocumentClosed);
                }
            }

            //Initialize Help Panel
            RibbonPanel ribbonPanelHelp = application.CreateRibbonPanel(tabName, "Help");

            //Add button "SigmaCommunity" to Help Panel
            PushButtonData pushButtonDataSigmaCommunity = new PushButtonData(
                "Help",
                "Help",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.CommandSigmaCommunity");
            pushButtonDataSigmaCommunity.ToolTip = "Get help at the Sigma Community";
            pushButtonDataSigmaCommunity.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaCommunity.png", UriKind.Absolute));
            PushButtonData buttonSigmaCommunity = pushButtonDataSigmaCommunity;

            PushButtonData pushButtonDataSigmaCommunityRevit = new PushButtonData(
                "Community",
                "Community",
                currentAssemblyLocation,
                "AlviRia.Sigma.Integrations.Revit2026.CommandSigmaCommunityRevit");
            pushButtonDataSigmaCommunityRevit.ToolTip = "Get Revit specific help at the Sigma Community";
            pushButtonDataSigmaCommunityRevit.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssemblyLocation) + @"\Images\SigmaCommunityRevit.png", UriKind.Absolute));
            PushButtonData buttonSigmaCommunityRevit = pushButtonDataSigmaCommunityRevit;
            
            ribbonPanelHelp.AddItem(buttonSigmaCommunity);
            ribbonPanelHelp.AddItem(buttonSigmaCommunityRevit);

            // The null check keeps a second watcher from being made if startup runs again in the
            // same process. The watcher is built only when live link or type coding is allowed.
            if (SelectionChanged == null)
            {
                if (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding)
                {
                    SelectionChanged = new SelectionChangedWatcher(application);
                }
            }

            // These handlers reset the panels on document open and close, and they are subscribed
            // for every user regardless of permissions.
            application.ControlledApplication.DocumentOpened += new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(Application_DocumentOpened);
            application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(Application_DocumentClosed);

            // The new version window opens at startup unless the HideVersionUpdateWindow user
            // setting is true.
            if (!Properties.Settings.Default.HideVersionUpdateWindow)
            {
                NewVersion newVersionInfo = new NewVersion();
                newVersionInfo.Show();
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the shared connector, creating it on first access with the required version. The
        /// connector is stored before the IsValid check. So whenever IsValid is false, every access
        /// throws SigmaInvalidVersionException, and the field stays set until DisconnectFromSigma
        /// clears it. The message shows three version parts, e.g. 5.1.0 for the requirement.
        /// </summary>
        public static SigmaConnector Sigma
        {
            get
            {
                if (sigma == null)
                {
                    sigma = new SigmaConnector(requiredVersion);
                }

                if (!sigma.IsValid)
                {
                    throw new SigmaInvalidVersionException(String.Format("The minimum required version of Sigma is {0}. Your installed version is {1}.", requiredVersion.ToString(3), sigma.Version.ToString(3)));
                }

                return sigma;
            }
        }

        /// <summary>
        /// Only tells whether a connector object exists. It checks neither version nor connection,
        /// and unlike the Sigma property it never creates one.
        /// </summary>
        public static bool IsSigmaStarted
        {
            get
            {
                return sigma != null;
            }
        }

        /// <summary>
        /// Does nothing when no connector exists. Event sinks are disconnected before the
        /// application connection, and clearing the field makes the next Sigma access build a fresh
        /// connector.
        /// </summary>
        public static void DisconnectFromSigma()
        {
            if (SigmaRevitToolsApplication.IsSigmaStarted)
            {
                sigma.DisconnectEventSinks();
                sigma.DisconnectApplication();
                sigma = null;
            }
        }

        /// <summary>
        /// True gives the Disconnect look for an active live session; false restores the Connect
        /// look.
        /// </summary>
        public static void ToggleConnectButton(bool set)
        {
            if (set)
            {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
            }
            else
            {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
            }
        }

        /// <summary>
        /// Keeps exactly one refresh twin visible: true shows the enabled one, false the greyed-out
        /// disabled one.
        /// </summary>
        public static void EnableRefreshButton(bool set)
        {
            ribbonButtonRefreshDisabled.Visible = !set;
            ribbonButtonRefreshEnabled.Visible = set;
        }

        /// <summary>
        /// True shows the enabled wizard button and hides the greyed-out one; false does the
        /// reverse.
        /// </summary>
        public static void EnableConnectSettings(bool set)
        {
            ribbonButtonWizardEnabled.Visible = set;
            ribbonButtonWizardDisabled.Visible = !set;
        }

        /// <summary>
        /// Showing the reset panel also disables the other panels, and hiding it enables them: true
        /// calls TogglePanels(true, false), false calls TogglePanels(false, true).
        /// </summary>
        public static void ToggleResetConnectionPanel(bool set)
        {
            TogglePanels(set, !set);
        }

        /// <summary>
        /// set shows the reset panel and hides the 5D Link, 5D Windows and Element Properties
        /// panels. enable controls whether the 5D Windows and Element Properties panels and the
        /// import button are enabled. The View Properties and Help panels are never touched.
        /// Example: TogglePanels(false, false) shows the working panels but greys out the dock and
        /// properties panels and the import button.
        /// </summary>
        public static void TogglePanels(bool set, bool enable)
        {
            resetConnectionRibbonPanel.Visible = set;
            if (liveRibbonPanel != null)
            {
                if (set)
                {
                    // Resets the live link button to its "Connect" look, since the reset panel
                    // replaces the live session. The live link button exists only when
                    // AllowSigmaLive was granted, so the call is skipped otherwise.
                    if (ribbonButtonLiveLink != null) ToggleConnectButton(false);
                    // EnableRefreshButton and EnableConnectSettings dereference the refresh and
                    // wizard buttons without checks; they are created only under AllowSendToSigma
                    // and AllowEditSettings, so each call is skipped when its buttons are absent.
                    if (ribbonButtonRefreshDisabled != null && ribbonButtonRefreshEnabled != null) EnableRefreshButton(false);
                    if (ribbonButtonWizardEnabled != null && ribbonButtonWizardDisabled != null) EnableConnectSettings(true);
                }
                else
                {
                    // With the reset panel hidden, refresh shows its greyed-out twin, the wizard
                    // shows its enabled twin, and only the import button follows enable.
                    if (ribbonButtonRefreshDisabled != null && ribbonButtonRefreshEnabled != null) EnableRefreshButton(false);
                    if (ribbonButtonWizardEnabled != null && ribbonButtonWizardDisabled != null) EnableConnectSettings(true);
                    if (ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }
                // The 5D Link panel is only hidden, never disabled. Live link support is on only
                // when the panel is shown and enable is true: set false with enable true gives
                // true, and set true gives false whatever enable is.
                liveRibbonPanel.Visible = !set;
                SigmaLiveCommand.IsSupported = !set && enable;
            }

            // The dock and properties panels both hide while the reset panel shows, and their
            // Enabled state follows enable.
            if (dockRibbonPanel != null)
            {
                dockRibbonPanel.Visible = !set;
                dockRibbonPanel.Enabled = enable;
            }
            if (propertiesRibbonPanel != null)
            {
                propertiesRibbonPanel.Visible = !set;
                propertiesRibbonPanel.Enabled = enable;
            }
        }

        /// <summary>
        /// Ignores a null document. Otherwise the panels are shown, and they are enabled only if
        /// ProjectInformation is not null; a document without project information gets them shown
        /// but disabled.
        /// </summary>
        public void Application_DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            if (args.Document == null) return;
            TogglePanels(false, (args.Document.ProjectInformation != null));
        }

        /// <summary>
        /// Closing any document shows and enables the working panels again, whichever documents
        /// remain open.
        /// </summary>
        public void Application_DocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs args)
        {
            TogglePanels(false, true);
        }

        /// <summary>
        /// Shares one storage helper across all callers. SetDocument is called with the given
        /// document on every access. The caller's guid, passed by reference, is replaced by
        /// SetDocument's return value, so the caller sees that value after the call.
        /// </summary>
        public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
        {
            if (sigmaExtensibleStorage == null)
            {
                sigmaExtensibleStorage = new SigmaExtensibleStorage();
            }

            guid = sigmaExtensibleStorage.SetDocument(guid, doc);

            return sigmaExtensibleStorage;
        }

        /// <summary>
        /// Built on first access from the Sigma property, so it can throw the same version
        /// exception, and then kept. DisconnectFromSigma does not clear it, so it goes on reading
        /// the connector it was first built with.
        /// </summary>
        public static SupportedFeatures SupportedFeatures
        {
            get
            {
                if (supportedFeatures == null)
                {
                    supportedFeatures = new SupportedFeatures(Sigma);
                }

                return supportedFeatures;
            }
        }

    }

    public partial class SupportedFeatures
    {
        /// <summary>
        /// Thresholds for features beyond the base requirement; each flag below is true when the
        /// connector's version is equal to or above its threshold.
        /// </summary>
        readonly System.Version requiredVersionForInsight = new System.Version(6, 0, 0, 9334);
        readonly System.Version requiredVersionForUpdateFromLibrary = new System.Version(6, 0, 0, 9243);
        readonly System.Version requiredVersionForTypeCodingWithCustomField = new System.Version(6, 0, 0, 9614);

        /// <summary>
        /// Keeps the connector whose Version the flags below read on each access.
        /// </summary>
        public SupportedFeatures(SigmaConnector sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// Version.CompareTo compares major, minor, build and revision in that order. For example,
        /// 6.0.0.9300 is below 6.0.0.9334, so Insight is false, while UpdateFromLibrary, needing
        /// 9243, is true.
        /// </summary>
        public bool Insight
        {
            get
            {
                return _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;
            }
        }

        public bool UpdateFromLibrary
        {
            get
            {
                return _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;
            }
        }

        /// <summary>
        /// Needs the highest threshold of the three, 6.0.0.9614, so any version passing this check
        /// also passes the other two.
        /// </summary>
        public bool TypeCodingWithCustomField
        {
            get
            {
                return _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
            }
        }
    }
}
