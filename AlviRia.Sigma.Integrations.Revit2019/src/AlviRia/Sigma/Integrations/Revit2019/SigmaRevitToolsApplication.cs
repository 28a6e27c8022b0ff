/*
 * Builds the "Sigma Estimates" ribbon tab when Revit starts, creating only the panels and buttons
 * that the loaded permissions allow. Ribbon items and shared services are kept in static fields,
 * so the static helpers can later switch buttons between connected, disabled and reset states from
 * any command. The connection to Sigma is created lazily and checked against a minimum version on
 * every access, and it is dropped again by DisconnectFromSigma. Document open and close handlers
 * call TogglePanels to set which panels are visible and enabled, and the reset panel is shown only
 * through ToggleResetConnectionPanel(true), which hides the other panels.
 */
namespace AlviRia.Sigma.Integrations.Revit2019
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using AlviRia.Sigma.Connector;
    using AlviRia.Sigma.Integrations.Revit2019.SigmaDashboard;
    using AlviRia.Sigma.Integrations.Revit2019.SigmaLive;
    using AlviRia.Sigma.Integrations.Revit2019.SigmaQuantityExtraction;
    using AlviRia.Sigma.Integrations.Revit2019.SigmaTypeCoding;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// The SigmaRevitTools application.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public partial class SigmaRevitToolsApplication : IExternalApplication
    {
        #region Constant Values
        /// <summary>
        /// The SigmaRevitTools application name.
        /// </summary>
        public const string ApplicationName = "Sigma Revit Integration";

        /// <summary>
        /// The item text live link connect
        /// </summary>
        static string itemTextLiveLinkConnect = "Connect";

        /// <summary>
        /// The item text live link disconnect
        /// </summary>
        static string itemTextLiveLinkDisconnect = "Disconnect";

        /// <summary>
        /// The tool tip live link connect
        /// </summary>
        static string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";

        /// <summary>
        /// The tool tip live link disconnect
        /// </summary>
        static string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        #endregion

        #region Private Members
        /// <summary>
        /// The reset connection ribbon panel
        /// </summary>
        static RibbonPanel resetConnectionRibbonPanel;

        /// <summary>
        /// The live ribbon panel
        /// </summary>
        static RibbonPanel liveRibbonPanel;

        /// <summary>
        /// The dock ribbon panel
        /// </summary>
        static RibbonPanel dockRibbonPanel;

        /// <summary>
        /// The properties ribbon panel
        /// </summary>
        static RibbonPanel propertiesRibbonPanel;

        /// <summary>
        /// The ribbon button live link
        /// </summary>
        static RibbonButton ribbonButtonLiveLink;

        /// <summary>
        /// The image live link connect
        /// </summary>
        static BitmapImage imageLiveLinkConnect;

        /// <summary>
        /// The image live link disconnect
        /// </summary>
        static BitmapImage imageLiveLinkDisconnect;

        /// <summary>
        /// The ribbon button refresh disabled
        /// </summary>
        static RibbonButton ribbonButtonRefreshDisabled;

        /// <summary>
        /// The ribbon button refresh enabled
        /// </summary>
        static RibbonButton ribbonButtonRefreshEnabled;

        /// <summary>
        /// The ribbon button wizard enabled
        /// </summary>
        static RibbonButton ribbonButtonWizardEnabled;

        /// <summary>
        /// The ribbon button wizard disabled
        /// </summary>
        static RibbonButton ribbonButtonWizardDisabled;

        /// <summary>
        /// The ribbon button import
        /// </summary>
        static RibbonButton ribbonButtonImport;

        /// <summary>
        /// The resetting connection
        /// </summary>
        static bool resettingConnection = false;

        /// <summary>
        /// The required version
        /// </summary>
        static Version requiredVersion = new Version(5, 1, 0, 9065);

        /// <summary>
        /// The supported features
        /// </summary>
        static SupportedFeatures supportedFeatures = null;

        /// <summary>
        /// The sigma extensible storage
        /// </summary>
        static SigmaExtensibleStorage sigmaExtensibleStorage = null;

        /// <summary>
        /// The selection changed
        /// </summary>
        public static SelectionChangedWatcher SelectionChanged = null;
        #endregion

        #region IExternalApplication Members
        /// <summary>
        /// Called when [shutdown].
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns></returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // Shutdown does nothing: event handlers stay registered and any Sigma connection is
            // not disconnected here.
            return Result.Succeeded;
        }

        /// <summary>
        /// Called when [startup].
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // The assembly path serves both as the assembly Revit loads each button's command from
            // and as the base for the Images folder that sits beside it.
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // Every optional panel and button below depends on these permissions. Panels that are
            // never created stay null in their static fields, which is why the toggle helpers
            // check for null.
            Permissions permissions = Permissions.Load();
            string tabVisible = "Sigma Estimates";

            // All panels below are created on this tab, so the tab must exist before the first
            // CreateRibbonPanel call.
            application.CreateRibbonTab(tabVisible);

            // ### Create SigmaRevitTools Reset Panel ###
            resetConnectionRibbonPanel = application.CreateRibbonPanel(tabVisible, "Sigma");

            // The last argument is the full class name of the command Revit runs when the button
            // is clicked.
            PushButtonData pbResetConnection = new PushButtonData("Reset", "Reset", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.CommandResetConnectionToSigma")
            {
                ToolTip = "Reset connection to and/or shutdown Sigma",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaResetConnection.png", UriKind.Absolute))
            };

            resetConnectionRibbonPanel.AddItem(pbResetConnection);
            // The reset panel is created for every user but starts hidden; TogglePanels shows it
            // when called with set true.
            resetConnectionRibbonPanel.Visible = false;

            // ### Create SigmaRevitTools General Panel ###
            if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma)
            {
                // This panel is created only when at least one of its four buttons is allowed.
                liveRibbonPanel = application.CreateRibbonPanel(tabVisible, "5D Link");

                ///  ### SigmaRevitTools Sigma Live ###
                if (permissions.AllowSigmaLive)
                {
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaLiveLink.png", UriKind.Absolute));
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaLiveLinkActive.png", UriKind.Absolute));

                    PushButtonData pbLiveLinkConnect = new PushButtonData("Connect", itemTextLiveLinkConnect, assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaLive.SigmaLiveCommand")
                    {
                        ToolTip = toolTipLiveLinkConnect,
                        LargeImage = imageLiveLinkConnect
                    };

                    // Kept in a static field so ToggleConnectButton can later swap its text,
                    // tooltip and image between the connect and disconnect states.
                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(pbLiveLinkConnect) as RibbonButton;

                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaLiveCommand.EventHandler.application_DocumentClosed);
                }

                /// ### SigmaRevitTools Send To Sigma ###
                if (permissions.AllowSendToSigma)
                {
                    // Two buttons run the same export command: "Disabled" is visible but greyed
                    // out, and "Enabled" is hidden. EnableRefreshButton swaps their visibility,
                    // and the different internal names keep the two items distinct within the
                    // panel.
                    PushButtonData pbSendToSigma = new PushButtonData("Disabled", "Update\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaRefresh.png", UriKind.Absolute))
                    };

                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(pbSendToSigma) as RibbonButton;
                    ribbonButtonRefreshDisabled.Enabled = false;

                    pbSendToSigma = new PushButtonData("Enabled", "Update\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaRefresh.png", UriKind.Absolute))
                    };

                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(pbSendToSigma) as RibbonButton;
                    ribbonButtonRefreshEnabled.Visible = false;
                }

                /// ### SigmaRevitTools Wizard ###
                if (permissions.AllowEditSettings)
                {
                    // The settings buttons follow the opposite starting state: the enabled one is
                    // hidden and the disabled one is visible and greyed out until
                    // EnableConnectSettings(true) is called.
                    PushButtonData pbConnectSettings = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaWizard.png", UriKind.Absolute))
                    };

                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(pbConnectSettings) as RibbonButton;
                    ribbonButtonWizardEnabled.Visible = false;

                    pbConnectSettings = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaWizard.png", UriKind.Absolute))
                    };

                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(pbConnectSettings) as RibbonButton;
                    ribbonButtonWizardDisabled.Enabled = false;
                }

                /// ### SigmaRevitTools From Sigma ###
                if (permissions.AllowImportFromSigma)
                {
                    PushButtonData pbImportFromSigma = new PushButtonData("Update from 5D model", "Update from\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.ImportFromSigmaCommand")
                    {
                        ToolTip = "Update description and cost in model from Sigma file",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\ImportFromSigma.png", UriKind.Absolute))
                    };

                    // The import button is enabled when created; TogglePanels later sets its
                    // Enabled state from the enable argument when the panels are shown.
                    ribbonButtonImport = liveRibbonPanel.AddItem(pbImportFromSigma) as RibbonButton;
                }
            }

            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
            {
                // Panel for the dockable windows, created only when type coding or the dashboard
                // is allowed.
                dockRibbonPanel = application.CreateRibbonPanel(tabVisible, "5D Windows");

                /// ### SigmaRevitTools Type Coding ###
                if (permissions.AllowSigmaTypeCoding)
                {
                    PushButtonData pbTypeCoding = new PushButtonData("5D Type Coding", "5D Type\rCoding", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaTypeCoding.SigmaTypeCodingCommand")
                    {
                        ToolTip = "Live Type Coding of elements",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaTypeCoding.png", UriKind.Absolute))
                    };

                    dockRibbonPanel.AddItem(pbTypeCoding);

                    // Each feature registers its own DocumentClosed handler. Multicast events run
                    // handlers in the order they were added, so these run before this class's own
                    // DocumentClosed handler added at the end of startup.
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaTypeCodingCommand.EventHandler.application_DocumentClosed);
                }

                /// ### SigmaRevitTools Dashboard ###
                if (permissions.AllowSigmaDashboard)
                {
                    PushButtonData pbDashboard = new PushButtonData("5D Dashboard", "5D Dashboard", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaDashboard.SigmaDashboardCommand")
                    {
                        ToolTip = "Live calculation of Cost Price Keyfigures",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaDashboard.png", UriKind.Absolute))
                    };

                    dockRibbonPanel.AddItem(pbDashboard);

                    // The dashboard's dockable pane is registered here during startup, alongside
                    // the handlers that keep it in step with documents, idling and frame
                    // visibility.
                    SigmaDashboardCommand.EventHandler.RegisterPane(application);

                    application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(SigmaDashboardCommand.EventHandler.application_DocumentOpened);
                    application.Idling += new EventHandler<IdlingEventArgs>(SigmaDashboardCommand.EventHandler.application_Idling);
                    application.DockableFrameVisibilityChanged += new EventHandler<DockableFrameVisibilityChangedEventArgs>(SigmaDashboardCommand.EventHandler.application_DockableFrameVisibilityChanged);
                    application.ControlledApplication.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(SigmaDashboardCommand.EventHandler.application_DocumentClosed);
                }
            }

            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
            {
                propertiesRibbonPanel = application.CreateRibbonPanel(tabVisible, "Element Properties");

                /// ### SigmaRevitTools Element Properties ###
                if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
                {
                    PushButtonData pbProperties = new PushButtonData("Element Properties", "Element\rProperties", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.ElementProperties.ElementPropertiesCommand")
                    {
                        ToolTip = "Enhanced element properties window, with functionality to lookup values from Sigma file",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\ElementProperties.png", UriKind.Absolute))
                    };

                    propertiesRibbonPanel.AddItem(pbProperties);
                }

                /// ### SigmaRevitTools Quantity Extraction ###
                if (permissions.AllowSigmaQuantityExtraction)
                {
                    PushButtonData pbQuantityExtraction = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
                    {
                        ToolTip = "Enables possibility to transfer quantities from selected element to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaQuantityExtraction.png", UriKind.Absolute))
                    };

                    propertiesRibbonPanel.AddItem(pbQuantityExtraction);

                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaQuantityExtractionCommand.EventHandler.application_DocumentClosed);
                }
            }

            // ### SigmaRevitTools Help Panel ###
            RibbonPanel helpRibbonPanel = application.CreateRibbonPanel(tabVisible, "Help");

            /// ### SigmaRevitTools Sigma Community ###
            PushButtonData pbSigmaCommunity = new PushButtonData("Help", "Help", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.CommandSigmaCommunity")
            {
                ToolTip = "Get help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaCommunity.png", UriKind.Absolute))
            };

            /// ### SigmaRevitTools Sigma Community Revit ###
            PushButtonData pbSigmaCommunityRevit = new PushButtonData("Community", "Community", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2019.CommandSigmaCommunityRevit")
            {
                ToolTip = "Get Revit specific help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaCommunityRevit.png", UriKind.Absolute))
            };

            helpRibbonPanel.AddItem(pbSigmaCommunity);
            helpRibbonPanel.AddItem(pbSigmaCommunityRevit);


            // ### SelectionChanged Watcher ###
            if (SelectionChanged == null && (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding))
            {
                // The null check keeps a single watcher in the static field even if startup runs
                // again; it is created only when live link or type coding is allowed.
                SelectionChanged = new SelectionChangedWatcher(application);
            }

            // ### Register Events ###
            application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(application_DocumentOpened);
            application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(application_DocumentClosed);

            // Startup reports success whatever set of panels was created.
            return Result.Succeeded;
        }
        #endregion

        /// <summary>
        /// Gets the connection to Sigma.
        /// </summary>
        /// <value>
        /// The sigma.
        /// </value>
        public static SigmaConnector Sigma
        {
            get
            {
                // The connector is created on first access with the minimum version it must
                // satisfy.
                if (sigma == null)
                {
                    sigma = new SigmaConnector(requiredVersion);
                }

                // The version check runs on every access. The connector is already stored before
                // this check, so IsSigmaStarted stays true after a failed check until
                // DisconnectFromSigma clears it.
                if (!sigma.IsValid)
                {
                    // The message shows three version components, for example "5.1.0" for the
                    // required version.
                    throw new SigmaInvalidVersionException(string.Format("The minimum required version of Sigma is {0}. Your installed version is {1}.", requiredVersion.ToString(3), sigma.Version.ToString(3)));
                }

                return sigma;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is sigma started.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sigma started; otherwise, <c>false</c>.
        /// </value>
        public static bool IsSigmaStarted
        {
            // True as soon as a connector object exists, whether or not it passed the version
            // check.
            get { return sigma != null; }
        }

        /// <summary>
        /// Disconnects from sigma.
        /// </summary>
        public static void DisconnectFromSigma()
        {
            if (SigmaRevitToolsApplication.IsSigmaStarted)
            {
                // Event sinks are detached before the application is disconnected. Clearing the
                // field afterwards makes the next access to Sigma create a new connector.
                sigma.DisconnectEventSinks();
                sigma.DisconnectApplication();
                sigma = null;
            }
        }

        /// <summary>
        /// Toggles the connect button.
        /// </summary>
        /// <param name="set">if set to <c>true</c> [set].</param>
        public static void ToggleConnectButton(bool set)
        {
            // Requires the live-link button, which exists only when AllowSigmaLive was granted at
            // startup. True shows the disconnect text and active image, and false restores the
            // connect state.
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
        /// Enables the refresh button.
        /// </summary>
        /// <param name="set">if set to <c>true</c> [set].</param>
        public static void EnableRefreshButton(bool set)
        {
            // Does nothing when the refresh buttons were never created, which happens when sending
            // to Sigma is not permitted.
            if (ribbonButtonRefreshDisabled == null || ribbonButtonRefreshEnabled == null)
            {
                return;
            }

            // Exactly one of the two refresh buttons is visible at a time, so true makes the
            // enabled button the one the user sees.
            ribbonButtonRefreshDisabled.Visible = !set;
            ribbonButtonRefreshEnabled.Visible = set;
        }

        /// <summary>
        /// Enables the connect settings.
        /// </summary>
        /// <param name="set">if set to <c>true</c> [set].</param>
        public static void EnableConnectSettings(bool set)
        {
            if (ribbonButtonWizardEnabled == null || ribbonButtonWizardDisabled == null)
            {
                return;
            }

            // Same visible-pair swap as the refresh buttons, applied to the settings buttons.
            ribbonButtonWizardEnabled.Visible = set;
            ribbonButtonWizardDisabled.Visible = !set;
        }

        /// <summary>
        /// Toggles the reset connection panel.
        /// </summary>
        /// <param name="set">if set to <c>true</c> [set].</param>
        public static void ToggleResetConnectionPanel(bool set)
        {
            // True shows the reset panel and hides the others with enable false. False hides the
            // reset panel and shows the others enabled.
            TogglePanels(set, !set);
        }

        /// <summary>
        /// Toggles all panels except the Reset Connection Panel.
        /// </summary>
        /// <param name="set">If false the panels are hidden.</param>
        /// <param name="enable">If the enable is false, but the set is true, the panels are visible and disabled.</param>
        public static void TogglePanels(bool set, bool enable)
        {
            // The reset panel is visible exactly when set is true; every other panel gets the
            // opposite visibility.
            resetConnectionRibbonPanel.Visible = set;

            if (liveRibbonPanel != null)
            {
                if (set)
                {
                    // With set true, the live button returns to its connect state, refresh is
                    // shown disabled and settings are shown enabled, while the panel itself is
                    // hidden.
                    if (ribbonButtonLiveLink != null)
                    {
                        ToggleConnectButton(false);
                    }
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                }
                else
                {
                    // With set false, the panel is shown with refresh disabled, settings enabled
                    // and the import button's Enabled state following enable.
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);

                    if (ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }

                liveRibbonPanel.Visible = !set;

                // Live interaction is marked supported only when the panels are shown and enabled.
                // For example, TogglePanels(false, false) leaves the panel visible but IsSupported
                // false.
                SigmaLiveCommand.IsSupported = (!set && enable);
            }

            if (dockRibbonPanel != null)
            {
                dockRibbonPanel.Visible = !set;
                // Dock and properties panels are hidden when set is true and take their Enabled
                // state directly from enable.
                dockRibbonPanel.Enabled = enable;
            }

            if (propertiesRibbonPanel != null)
            {
                propertiesRibbonPanel.Visible = !set;
                propertiesRibbonPanel.Enabled = enable;
            }
        }

        #region Events
        /// <summary>
        /// Handles the DocumentOpened event of the application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="DocumentOpenedEventArgs" /> instance containing the event data.</param>
        public void application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Panels are always shown on open, but they are disabled when the opened document has
            // no project information.
            TogglePanels(false, (args.Document.ProjectInformation != null));
        }

        /// <summary>
        /// Handles the DocumentClosed event of the application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="DocumentClosedEventArgs" /> instance containing the event data.</param>
        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Closing any document re-shows and re-enables the panels, whatever other documents
            // remain open.
            TogglePanels(false, true);
        }
        #endregion

        /// <summary>
        /// Extensibles the storage.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="doc">The document.</param>
        /// <returns></returns>
        public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
        {
            // One storage object is shared by every caller and created on first use.
            if (sigmaExtensibleStorage == null)
            {
                sigmaExtensibleStorage = new SigmaExtensibleStorage();
            }

            // The guid is passed by reference and overwritten with the value SetDocument returns,
            // so the caller's variable is updated as well.
            guid = sigmaExtensibleStorage.SetDocument(guid, doc);

            return sigmaExtensibleStorage;
        }


        /// <summary>
        /// Gets the supported features.
        /// </summary>
        /// <value>
        /// The supported features.
        /// </value>
        public static SupportedFeatures SupportedFeatures
        {
            get
            {
                // Created on first access through the Sigma property, so it can throw the version
                // exception. It is then cached, and DisconnectFromSigma does not reset it.
                if (supportedFeatures == null)
                {
                    supportedFeatures = new SupportedFeatures(SigmaRevitToolsApplication.Sigma);
                }

                return supportedFeatures;
            }
        }
    }
}
