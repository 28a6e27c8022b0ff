using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2018.ExportConfiguration;
using AlviRia.Sigma.Integrations.Revit2018.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2018.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2018.SigmaQuantityExtraction;
using AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding;
using AlviRia.Sigma.Integrations.Revit2018.SigmaWizard;
using AlviRia.Sigma.Utilities;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace AlviRia.Sigma.Integrations.Revit2018
{
    /// <summary>
    /// A Revit External Application that creates a new Ribbon Tab titled Sigma Estimates with several panels and icons for both new and existing Revit integration tools. 
    /// The Application contains also a SelectionChangedWatcher to keep track of selected (Revit) elements.
    /// </summary>
    [Transaction(TransactionMode.Manual),
    Regeneration(RegenerationOption.Manual)]
    public partial class SigmaRevitToolsApplication : IExternalApplication
    {
        #region Class fields

        /// <summary>
        /// Constant that contains the name of the application.
        /// </summary>
        public const string ApplicationName = "Sigma Revit Integration"; //Used for Journaling.

        // Ribbon panels
        /// <summary>
        /// This panel contains only two buttons: Reset Revit Connection to Sigma and Shutdown Sigma.
        /// </summary>
        private static RibbonPanel resetConnectionRibbonPanel;
        /// <summary>
        /// This panel contains the following buttons: Start Sigma Live, Refresh Model (not visible when live connected) and Refresh Model (visible when live Connected) and Sigma Settings.
        /// </summary>
        private static RibbonPanel liveRibbonPanel;
        /// <summary>
        /// This panel contains the following buttons: Sigma 5D Type Coding and Sigma 5D Dashboard.
        /// </summary>
        private static RibbonPanel dockRibbonPanel;
        /// <summary>
        /// This panel contains following buttons: Show Element Properties and Quantity Extraction settings.
        /// </summary>
        private static RibbonPanel propertiesRibbonPanel;
        /// <summary>
        /// Connect to Sigma (contains click method to do this)
        /// </summary>
        private static RibbonButton ribbonButtonLiveLink;

        // Revit ribbon button 
        private static string itemTextLiveLinkConnect = "Connect";
        private static string itemTextLiveLinkDisconnect = "Disconnect";
        private static string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
        private static string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        private static BitmapImage imageLiveLinkConnect;
        private static BitmapImage imageLiveLinkDisconnect;

        /// <summary>
        /// Disabled Refresh button with tooltip: Revit model disabled. Do not change quantities manually please. 
        /// </summary>
        private static RibbonButton ribbonButtonRefreshDisabled;
        /// <summary>
        /// Enabled Refresh button with tooltip: Update Revit model.
        /// </summary>
        private static RibbonButton ribbonButtonRefreshEnabled;
        /// <summary>
        /// Sigma Settings button which is enabled when connected
        /// </summary>
        private static RibbonButton ribbonButtonWizardEnabled;
        /// <summary>
        /// Sigma Settings button which is disabled when connected
        /// </summary>
        private static RibbonButton ribbonButtonWizardDisabled;
        /// <summary>
        /// Import button which only appears in disconnected mode
        /// </summary>
        private static RibbonButton ribbonButtonImport;

        /// <summary>
        /// This bool can tell if the Revit application is already (actively) busy with resetting the connection between Sigma and Revit.
        /// </summary>
        private static bool resettingConnection;
        /// <summary>
        /// This system version object stores the version object with the minimum required version of Sigma to connect to this Revit integration.
        /// </summary>
        private static Version requiredVersion = new Version(5, 1, 0, 9065);
        /// <summary>
        /// This SupportedFeatures object tells what supporting functionalities of Sigma are currect present (E.G. Sigma operates in 'Trial'/'Not shareable' mode instead of 'Shareable' mode).
        /// </summary>
        private static SupportedFeatures supportedFeatures;
        /// <summary>
        /// This SigmaExtensibleStorage object holds the storagr of (Revit) extensible data objects
        /// </summary>
        private static SigmaExtensibleStorage sigmaExtensibleStorage;

        /// <summary>
        /// The SelectionChangedWatcher can keep track of (Revit) element that are 'selected' 
        /// and notify other components of selection changes. 
        /// By default it is setup to watch both selection events in Revit and Sigma and sync these.
        /// Due to the fact that multiple Revit windows in integration can make use of this watcher object, it has to be constructed by the Revit application class.
        /// </summary>
        public static SelectionChangedWatcher SelectionChanged;

        #endregion

        #region IExternalApplication implementation

        /// <summary>
        /// Do cleanup operations here
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // No handlers are detached here; the event subscriptions made in OnStartup stay in
            // place for the session.
            return Result.Succeeded;
        }

        /// <summary>
        /// Creates main Sigma Ribbon item in the Revit Application with test methods to the Sigma applicaiton
        /// Also listens to several (Revit) InApplication- and Revit Document events
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
	    {
            // Every button's command class is resolved from this assembly. Images are loaded from
            // an Images folder next to it, so that folder must ship beside the DLL.
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            // Permissions decide which panels and buttons exist at all. A panel that is never
            // created stays null, and the toggle methods below check for that.
            var permissions = Permissions.Load();
            var ribbonTabName = "Sigma Estimates";

            // All panels below are created on this tab. The name must match in every
            // CreateRibbonPanel call.
            application.CreateRibbonTab(ribbonTabName);

            // Initialize the Reset Ribbon Panel, containing only a Button for Resetting the Sigma Connection or shutting it down.
            resetConnectionRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Sigma");


            // Create 'Reset' button item for Ribbon Panel.
            PushButtonData ResetData = new PushButtonData("Reset", "Reset", assemblyPath,
                                                          "AlviRia.Sigma.Integrations.Revit2018.CommandResetConnectionToSigma")
                                        {
                                            ToolTip = "Reset connection to and/or shutdown Sigma",
                                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaResetConnection.png", UriKind.Absolute))
                                        };
            // Add it to (Reset Connection) Panel.
            resetConnectionRibbonPanel.AddItem(ResetData);
            // Hide this panel.
            resetConnectionRibbonPanel.Visible = false;

            // Initialize the second panel, containing a bunch of ('Live-link' related) ribbon buttons, but only when the user is granted with live features..
            if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma)
            {
                // Created only if at least one of its four buttons is permitted, so the panel is
                // never empty.
                liveRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "5D Link");
            
                
                #region 5D Link connect/disconnect button

                // Add Sigma Connect from Revit 'Start Sigma Live Link' button to Ribbon Panel or not
                if (permissions.AllowSigmaLive)
                {
                    //Load images for toggle-able button states (Connect btn.)
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaLiveLink.png", UriKind.Absolute));
                    // The live-link button swaps between these two images in ToggleConnectButton,
                    // so both are loaded once here.
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaLiveLinkActive.png", UriKind.Absolute));

                    // Create 'Connect/Disconnect' button item for Ribbon Panel.
                    PushButtonData SigmaLiveConnectData =
                        new PushButtonData("Connect", itemTextLiveLinkConnect,
                                            assemblyPath,
                                            "AlviRia.Sigma.Integrations.Revit2018.SigmaLive.SigmaLiveCommand")
                        {
                            ToolTip = toolTipLiveLinkConnect,
                            LargeImage = imageLiveLinkConnect
                        };

                    // Add it to (Live Link) Panel.
                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(SigmaLiveConnectData) as RibbonButton;

                    //Listen to the (Revit) application DocumentClosed events && call 'EventHandler.application_DocumentClosed' to deal with it
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaLiveCommand.EventHandler.application_DocumentClosed);
                }
                #endregion

                #region 5D Link refresh buttons
                // Add Sigma 'Refresh Model'  to Ribbon Panel or not
                if (permissions.AllowSendToSigma)
                {
                    // Create 'Refresh model disabled' button item for Ribbon Panel.
                    PushButtonData sigmaRefreshDisabledButtonData =
                        new PushButtonData("Disabled", "Update\r5D model",
                                           assemblyPath,
                                           "AlviRia.Sigma.Integrations.Revit2018.CommandExportToSigma")
                        {
                            ToolTip = "Export quantities from model to Sigma",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaRefresh.png", UriKind.Absolute))

                        };
                    // Add it to (Live Link) Panel
                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(sigmaRefreshDisabledButtonData) as RibbonButton;
                    // Disable this button by default
                    ribbonButtonRefreshDisabled.Enabled = false;

                    // Create 'Refresh model enabled' button item for Ribbon Panel.
                    PushButtonData sigmaRefreshEnabledButtonData =
                        new PushButtonData("Enabled", "Update\r5D model", 
                                           assemblyPath,
                                           "AlviRia.Sigma.Integrations.Revit2018.CommandExportToSigma")
                        {
                            ToolTip = "Export quantities from model to Sigma",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaRefresh.png", UriKind.Absolute))
                        };
                    // Add it to (Live Link) Panel
                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(sigmaRefreshEnabledButtonData) as RibbonButton;
                    // Hide this button by default
                    ribbonButtonRefreshEnabled.Visible = false;
                }

                #endregion

                #region 5D Link settings button

                // Add Sigma 'Settings' (Wizard) to Ribbon Panel or not
                if (permissions.AllowEditSettings)
                {
                    // Create 'Open settings enabled' button item for Ribbon Panel (visible when not connected)
                    PushButtonData SigmaWizardEnabledData =
                        new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings",
                                            assemblyPath,
                                            "AlviRia.Sigma.Integrations.Revit2018.SigmaWizard.WizardCommand")
                                            {
                                                ToolTip = "Edit settings for exporting from model to Sigma",
                                                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaWizard.png", UriKind.Absolute))
                                            };

                    // Add it to (Live Link) Panel
                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(SigmaWizardEnabledData) as RibbonButton;
                    // Hide this button by default
                    ribbonButtonWizardEnabled.Visible = false;

                    // Create 'Open settings disabled' button item for Ribbon Panel (visible when not connected)
                    PushButtonData SigmaWizardDisabledData =
                        new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", 
                                            assemblyPath,
                                            "AlviRia.Sigma.Integrations.Revit2018.SigmaWizard.WizardCommand")
                                            {
                                                ToolTip = "Edit settings for exporting from model to Sigma",
                                                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaWizard.png", UriKind.Absolute))
                                            };

                    // Add it to (Live Link) Panel.
                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(SigmaWizardDisabledData) as RibbonButton;
                    // Disable this button by default
                    ribbonButtonWizardDisabled.Enabled = false;
                }

                #endregion

                #region 5D Link import button (when disconnected)

                // The import button stays visible in both modes; TogglePanels only changes its
                // Enabled state.
                if (permissions.AllowImportFromSigma)
                {
                    // Create 'Import from Revit' button item for Ribbon Panel.
                    PushButtonData SigmaImportFromRevitData =
                        new PushButtonData("Update from 5D model", "Update from\r5D model",
                                            assemblyPath,
                                            "AlviRia.Sigma.Integrations.Revit2018.ImportFromSigmaCommand")
                                            {
                                                ToolTip = "Update description and cost in model from Sigma file",
                                                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\ImportFromSigma.png", UriKind.Absolute))

                                            };

                    // Add it to (Live Link) Panel.
                    ribbonButtonImport = liveRibbonPanel.AddItem(SigmaImportFromRevitData) as RibbonButton;
                }

                #endregion
            }

            // Initialize the third panel, containing Sigma dockable pane related buttons, but only when they are needed.
            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
            {
                // This panel is also gated by the same permissions as its buttons, so it never
                // appears without content.
                dockRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "5D Windows");
                
                // Add Sigma 5D Type Coding button to Ribbon Panel or not
                if (permissions.AllowSigmaTypeCoding)
                {
                    // Create 5D Type Coding 'Add In' button item for Ribbon Panel.
                    PushButtonData SigmaTypeCodingAddInData =
                        new PushButtonData("5D Type Coding", "5D Type\rCoding",
                                           assemblyPath,
                                           "AlviRia.Sigma.Integrations.Revit2018.SigmaTypeCoding.SigmaTypeCodingCommand")
                        {
                            ToolTip = "Live Type Coding of elements",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaTypeCoding.png", UriKind.Absolute))
                        };

                    // Add it to (Dockable pane) Panel.
                    dockRibbonPanel.AddItem(SigmaTypeCodingAddInData);

                    //Listen to the (Revit) application DocumentClosed events && call 'EventHandler.application_DocumentClosed' to deal with it
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaTypeCodingCommand.EventHandler.application_DocumentClosed);

                }
                // Add Sigma 5D Dashboard button to Ribbon Panel or not
                if (permissions.AllowSigmaDashboard)
                { 
                    //Create 5D Dashboard 'Add In' button item for Dockable pane 'Cost Summary'
                    PushButtonData SigmaCostDashboardAddInData = //Revit 2-row text item: Sigma 5D Dashboard
                        new PushButtonData("5D Dashboard", "5D Dashboard",
                            assemblyPath,
                            "AlviRia.Sigma.Integrations.Revit2018.SigmaDashboard.SigmaDashboardCommand")
                        {
                            ToolTip = "Live calculation of Cost Price Keyfigures",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaDashboard.png", UriKind.Absolute))
                        };

                    // Add it to (Dockable pane) Panel.
                    dockRibbonPanel.AddItem(SigmaCostDashboardAddInData);


                    //Register (empty) Dockable Pane
                    SigmaDashboardCommand.EventHandler.RegisterPane(application);

                    #region Event Hooking
                    //Listen to the (Revit) application DocumentOpened events and call right method DocumentOpened to deal with it.
                    application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(SigmaDashboardCommand.EventHandler.application_DocumentOpened);

                    //Listen to the (Revit) application Idling events && call 'EventHandler.application_Idling' to deal with it
                    application.Idling += new EventHandler<IdlingEventArgs>(SigmaDashboardCommand.EventHandler.application_Idling);

                    //Listen to the (Revit) application DockableFrameVisibilityChanged events && call 'EventHandler.application_DockableFrameVisibilityChanged' to deal with it
                    application.DockableFrameVisibilityChanged += new EventHandler<DockableFrameVisibilityChangedEventArgs>(SigmaDashboardCommand.EventHandler.application_DockableFrameVisibilityChanged);

                    //Listen to the (Revit) application DocumentClosed events && call 'EventHandler.application_DocumentClosed' to deal with it
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaDashboardCommand.EventHandler.application_DocumentClosed);

                    #endregion //End event hooking

                }
            }

            // Initialize the fourth panel, containing Element properties and Quantity Extraction methods, but only when they are needed
            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
            {
                // Element Properties is offered with either Type Coding or Quantity Extraction.
                // This outer condition is therefore the same as the one guarding its button.
                propertiesRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Element Properties");

                if (  permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
                {
                    #region Element Properties Command

                    //Create Element Properties 'Add In' button item for Ribbon Tab 
                    PushButtonData sigmaElementPropertiesData = //Revit 2-row text item: Show Element Properties
                        new PushButtonData("Element Properties", "Element\rProperties",
                                            assemblyPath,                                      
                                            "AlviRia.Sigma.Integrations.Revit2018.ElementProperties.ElementPropertiesCommand")
                        {
                            ToolTip = "Enhanced element properties window, with functionality to lookup values from Sigma file",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\ElementProperties.png", UriKind.Absolute))

                        };
                    
                    // Add it to  (Element Properties) Panel
                    propertiesRibbonPanel.AddItem(sigmaElementPropertiesData);

                    #endregion
                }
                // Add Sigma Quantity Extraction to Ribbon Panel
                if (permissions.AllowSigmaQuantityExtraction)
                {
                    #region Quantity Extraction Command

                    // Create Quantity Extraction 'Add In' button item for Ribbon Panel.
                    PushButtonData SigmaQuantityExtractionData =
                        new PushButtonData("Quantity Extraction", "Quantity\rExtraction",
                                            assemblyPath,
                                            "AlviRia.Sigma.Integrations.Revit2018.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
                        {
                            ToolTip = "Enables possibility to transfer quantities from selected element to Sigma",
                            LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaQuantityExtraction.png", UriKind.Absolute))
                        };

                    // Add it to  (Element Properties) Panel
                    propertiesRibbonPanel.AddItem(SigmaQuantityExtractionData);

                    //Listen to the (Revit) application DocumentClosed events && call 'EventHandler.application_DocumentClosed' to deal with it
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaQuantityExtractionCommand.EventHandler.application_DocumentClosed);
                    #endregion
                }
            }
            // Add a seperate panel for both Sigma Community Buttons for both 'Estimating' and 'Integrating' with Revit
            //Create (new/seperate) panel for help buttons
            var helpRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Help");

            #region Help buttons

            // Create Sigma Community Estimating 'Help' button item for Ribbon Panel.
            PushButtonData SigmaCommunityEstimatingData =
                new PushButtonData("Help", "Help",
                                    assemblyPath,
                                    "AlviRia.Sigma.Integrations.Revit2018.CommandSigmaCommunity")
                {
                    ToolTip = "Get help at the Sigma Community",
                    LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaCommunity.png", UriKind.Absolute))
                };


            // Create Sigma Community integrating 'Community' button item for Ribbon Panel.
            PushButtonData SigmaCommunityIntegratingData =
                new PushButtonData("Community", "Community",
                                    assemblyPath,
                                    "AlviRia.Sigma.Integrations.Revit2018.CommandSigmaCommunityRevit")
                {
                    ToolTip = "Get Revit specific help at the Sigma Community",
                    LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyPath) + @"\Images\SigmaCommunityRevit.png", UriKind.Absolute))
                };

            // Add both buttons to 3rd (Help) Panel
            helpRibbonPanel.AddItem(SigmaCommunityEstimatingData);
            // The Help panel is always created, whatever the permissions.
            helpRibbonPanel.AddItem(SigmaCommunityIntegratingData);

            #endregion

            // If any of these features are present...
            if (SelectionChanged == null && (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding))
            {
                //...Initialize the SelectionChangedWatcher
                SelectionChanged = new SelectionChangedWatcher(application);
            }

            //Listen to the (Revit) application DocumentOpened events && call 'application_DocumentOpened' to deal with it
            application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(application_DocumentOpened);

            //Listen to the (Revit) application DocumentClosed events && call 'application_DocumentClosed' to deal with it
            application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(application_DocumentClosed);

            // Startup always reports success, even when permissions leave only the Help panel.
            return Result.Succeeded;
        }

        #region Sigma Library Properties
        /// <summary>
        /// SigmaConnector constructor that causes the Sigma connector instance to be initialized, if neccesary, and it verifies if the installed version of Sigma is okay.
        /// </summary>
        public static SigmaConnector Sigma
        {
            // Creates the connector lazily on first use. The version check runs on every access,
            // so callers must expect SigmaInvalidVersionException each time the installed version
            // is below requiredVersion. For example, with 5.1.0.9065 required, the message shows
            // "5.1.0".
            get
            {
                if (sigma == null) { sigma = new SigmaConnector(requiredVersion); }

                if (!sigma.IsValid) { throw new SigmaInvalidVersionException(string.Format("The minimum required version of Sigma is {0}. Your installed version is {1}.", requiredVersion.ToString(3), sigma.Version.ToString(3))); }
                return sigma;
            }
        }

        /// <summary>
        /// Public getter method to get bool (instance) object if the Sigma Connector instance is initialized or not
        /// </summary>
        public static bool IsSigmaStarted
        {
            get
            {
                // Only reports whether a connector object exists, without checking its version.
                // Unlike the Sigma property, it never creates one.
                return sigma != null;
            }
        }
        
        /// <summary>
        /// DisconnectApplication() and Connector EventSinks of SigmaConnector instance
        /// </summary>
        public static void DisconnectFromSigma()
        {
            // Kill this connection
            if (IsSigmaStarted)
            {
                // Event sinks are detached before the application is disconnected. The field is
                // then cleared, so the next Sigma access builds a fresh connector.
                sigma.DisconnectEventSinks();
                sigma.DisconnectApplication();

                sigma = null;
            }
        }
        #endregion

        #region Sigma Revit Application Properties
        /// <summary>
        /// Toggles Connect button item within the Ribbon
        /// </summary>
        public static void ToggleConnectButton(bool set)
        {
            // The button exists only when live features are permitted; otherwise this is a no-op.
            if (ribbonButtonLiveLink == null)
                return;

            // true shows the connected state (Disconnect text, tooltip and active image); false
            // restores the Connect state.
            if (set)
            {
                //Revit ribbon button name to 'Disconnect'
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
                //Revit ribbon button tool tip
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
                //Revit ribbon button image to 'Active state'
                ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
            }
            else
            {
                //Revit ribbon button name to 'Connect'
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;

                //Reset Revit ribbon button tool tip
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;

                //Revert Revit ribbon button image to Original image	
                ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
            }
        }

        /// <summary>
        /// Toogle 'Refresh' button item within the Ribbon
        /// </summary>
        public static void EnableRefreshButton(bool set)
        {
            // Two physical buttons share one command. Switching visibility shows either the
            // permanently disabled one or the enabled one, and the two are never both visible.
            if (ribbonButtonRefreshDisabled != null)
                ribbonButtonRefreshDisabled.Visible = !set;
            if (ribbonButtonRefreshEnabled != null)
                ribbonButtonRefreshEnabled.Visible = set;
        }

        /// <summary>
        /// Setup Sigma Wizard button item based on it's availability within the Ribbon
        /// </summary>
        public static void EnableConnectSettings(bool set)
        {
            // Same pair pattern: set shows the usable settings button and hides its disabled twin.
            if (ribbonButtonWizardEnabled != null)
                ribbonButtonWizardEnabled.Visible = set;
            if (ribbonButtonWizardDisabled != null)
                ribbonButtonWizardDisabled.Visible = !set;
        }

        /// <summary>
        /// Toggle 'Reset' button item within the Ribbon
        /// </summary>
        public static void ToggleResetConnectionPanel(bool set)
        {
            // Showing the reset panel hides and disables the others; hiding it re-enables them.
            TogglePanels(set, !set);
        }

        /// <summary>
        /// Toggles all buttons/options for other (Revit) panels
        /// </summary>
        public static void TogglePanels(bool set, bool enable)
        {
            // The reset panel always exists, because it is created unconditionally at startup, so
            // no null check is needed here.
            resetConnectionRibbonPanel.Visible = set;
            if (liveRibbonPanel != null)
            {
                // In both branches the refresh button goes back to its disabled twin and settings
                // become usable. Only the reset branch also restores the Connect button state.
                if (set)
                {
                    ToggleConnectButton(false);
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                }
                else
                {
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                    if (ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }

                // The live panel and the reset panel are always shown opposite to each other.
                liveRibbonPanel.Visible = !set;

                //Set IsSupported param in SigmaLive object == NOT Set switch to reset SigmaLive-button AND based on boolean
                SigmaLiveCommand.IsSupported = !set && enable;
            }

            if (dockRibbonPanel != null)
            {
                dockRibbonPanel.Visible = !set;
                // Visibility follows the reset state, while Enabled follows the caller's enable
                // flag. For example, TogglePanels(false, false) leaves the panel visible but
                // greyed out.
                dockRibbonPanel.Enabled = enable;
            }


            if (propertiesRibbonPanel!=null)
            {
                propertiesRibbonPanel.Visible = !set;
                propertiesRibbonPanel.Enabled = enable;
            }
        }
        #endregion


        /// <summary>
        /// DocumentOpened Event Handler
        /// </summary>
        public void application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Panels are enabled only when the opened document has project information, so
            // documents without it get visible but disabled panels.
            TogglePanels(false, args.Document.ProjectInformation != null);
        }

        /// <summary>
        /// DocumentClosed Event Handler
        /// </summary>
        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // After a close, the panels are always re-enabled and the reset panel hidden.
            TogglePanels(false, true);
        }

        /// <summary>
        /// Method to extract Sigma Extensible Storage object from Revit Document
        /// </summary>
        public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
        {
            // One storage object is created lazily and reused for every document.
            if (sigmaExtensibleStorage == null)
            {
                sigmaExtensibleStorage = new SigmaExtensibleStorage();
            }

            // SetDocument may return a different guid. It is written back through ref so the
            // caller keeps the value that belongs to this document.
            guid = sigmaExtensibleStorage.SetDocument(guid, doc);

            return sigmaExtensibleStorage;
        }

        #region Sigma Revit Application Properties
        /// <summary>
        /// Gets the supported features of the connected Sigma instance, creating them on first use.
        /// </summary>
        public static SupportedFeatures SupportedFeatures 
        {
            get
            {
                // Built from the Sigma property on first use, so this can start the connector and
                // throw on a version mismatch. The result is cached and not refreshed after a
                // reconnect.
                if (supportedFeatures == null) 
                    { supportedFeatures = new SupportedFeatures(Sigma); }

                return supportedFeatures;
            }
        }
        #endregion

        #endregion
	} //eof class SigmaRevitApplication.cs
} //eof namespace
