using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using AlviRia.Sigma.Connector;
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI.Events;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2026.MeasurementRules;
using AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding;
using AlviRia.Sigma.Integrations.Revit2026.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2026.SigmaWizard;
using AlviRia.Sigma.Integrations.Revit2026.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction;
using AlviRia.Sigma.Integrations.Revit2026.NewVersionWindow;

namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// The commands in this assembly manage their own transactions and regeneration.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SigmaRevitToolsApplication : IExternalApplication
    {
        public const string ApplicationName = "Sigma Revit Integration";

        private static RibbonPanel resetConnectionRibbonPanel;
        private static RibbonPanel liveRibbonPanel;
        private static RibbonPanel dockRibbonPanel;
        private static RibbonPanel propertiesRibbonPanel;
        private static RibbonPanel viewRibbonPanel;

        private static RibbonButton ribbonButtonLiveLink;

        private static readonly string itemTextLiveLinkConnect = "Connect";
        private static readonly string itemTextLiveLinkDisconnect = "Disconnect";
        private static readonly string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
        private static readonly string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        private static BitmapImage imageLiveLinkConnect;
        private static BitmapImage imageLiveLinkDisconnect;

        private static RibbonButton ribbonButtonRefreshDisabled;
        private static RibbonButton ribbonButtonRefreshEnabled;

        private static RibbonButton ribbonButtonWizardEnabled;
        private static RibbonButton ribbonButtonWizardDisabled;

        private static RibbonButton ribbonButtonImport;

        private static SigmaConnector sigma = null;
        /// <summary>
        /// This is the minimum Sigma version any connection must meet. Feature-specific thresholds
        /// are kept in SupportedFeatures.
        /// </summary>
        private static readonly Version requiredVersion = new Version(5, 1, 0, 9065);
        private static SupportedFeatures supportedFeatures = null;

        private static SigmaExtensibleStorage sigmaExtensibleStorage = null;

        /// <summary>
        /// Watches the Revit UI selection changed event.
        /// </summary>
        /// <remarks>ChangedEvent might fire in some cases before the CommandBase is finished, 
        /// which can cause unwanted saving of data. 
        /// Setting IsEnabled to true in CommandBase resulted in 
        /// malfunction when selection was changed while the command was processing.
        /// Putting this watcher in the init is more robust.</remarks>
        public static SelectionChangedWatcher SelectionChanged = null;

        public Result OnShutdown(UIControlledApplication application)
        {
            // There is nothing to release here. Connector cleanup goes through
            // DisconnectFromSigma.
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Get the add-in assembly location
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;

            var permission = Permissions.Load();

            var tabName = "Sigma Estimates";
            // Revit rejects a second tab with the same name, so this runs once per session.
            application.CreateRibbonTab(tabName);

            resetConnectionRibbonPanel = application.CreateRibbonPanel(tabName, "Sigma");
            
            var button = new PushButtonData("Reset", "Reset", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.CommandResetConnectionToSigma")
            {
                ToolTip = "Reset connection to and/or shutdown Sigma",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaResetConnection.png"))
            };
            resetConnectionRibbonPanel.AddItem(button);
            // The reset panel starts hidden and is shown only through TogglePanels(true, ...).
            resetConnectionRibbonPanel.Visible = false;

            // The "5D Link" panel is created only if at least one of its buttons is allowed, so
            // liveRibbonPanel can stay null.
            if (permission.AllowSigmaLive || permission.AllowSendToSigma ||
                permission.AllowEditSettings || permission.AllowImportFromSigma)
            {
                liveRibbonPanel = application.CreateRibbonPanel(tabName, "5D Link");
                if (permission.AllowSigmaLive)
                {
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaLiveLink.png"));
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaLiveLinkActive.png"));

                    button = new PushButtonData("Connect", itemTextLiveLinkConnect, assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaLive.SigmaLiveCommand")
                    {
                        ToolTip = toolTipLiveLinkConnect,
                        LargeImage = imageLiveLinkConnect,
                    };
                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(button) as RibbonButton;

                    // Several features subscribe to DocumentClosed separately, and each clears its
                    // own state. Application_DocumentClosed below also toggles the panels.
                    application.ControlledApplication.DocumentClosed += AlviRia.Sigma.Integrations.Revit2026.SigmaLive.SigmaLiveCommand.EventHandler.Application_DocumentClosed;
                }
                if (permission.AllowSendToSigma)
                {
                    // "\r" splits the button label onto two lines in the ribbon.
                    button = new PushButtonData("Disabled", "Update\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaRefresh.png"))
                    };
                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(button) as RibbonButton;
                    // Initial state shows the disabled export button and hides the enabled one.
                    ribbonButtonRefreshDisabled.Enabled = false;

                    button = new PushButtonData("Enabled", "Update\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaRefresh.png"))
                    };
                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(button) as RibbonButton;
                    ribbonButtonRefreshEnabled.Visible = false;
                }
                if (permission.AllowEditSettings)
                {
                    button = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaWizard.png"))
                    };
                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(button) as RibbonButton;
                    // Initial state shows the disabled settings button, the opposite pairing from
                    // EnableConnectSettings(true).
                    ribbonButtonWizardEnabled.Visible = false;
                    button = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaWizard.png"))
                    };
                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(button) as RibbonButton;
                    ribbonButtonWizardDisabled.Enabled = false;
                }
                if (permission.AllowImportFromSigma)
                {
                    button = new PushButtonData("Update from 5D model", "Update from\r5D model", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.ImportFromSigmaCommand")
                    {
                        ToolTip = "Update description and cost in model from Sigma file",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\ImportFromSigma.png"))
                    };
                    ribbonButtonImport = liveRibbonPanel.AddItem(button) as RibbonButton;
                }
            }

            // The measurement rules button has no permission of its own and appears whenever this
            // panel exists.
            if (permission.AllowSigmaTypeCoding || permission.AllowSigmaDashboard)
            {
                dockRibbonPanel = application.CreateRibbonPanel(tabName, "5D Windows");
                if (permission.AllowSigmaTypeCoding)
                {
                    button = new PushButtonData("5D Type Coding", "5D Type\rCoding", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding.SigmaTypeCodingCommand")
                    {
                        ToolTip = "Live Type Coding of elements",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaTypeCoding.png"))
                    };
                    dockRibbonPanel.AddItem(button);
                    application.ControlledApplication.DocumentClosed += AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding.SigmaTypeCodingCommand.EventHandler.Application_DocumentClosed;
                }
                if (permission.AllowSigmaDashboard)
                {
                    button = new PushButtonData("5D Dashboard", "5D Dashboard", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaDashboard.SigmaDashboardCommand")
                    {
                        ToolTip = "Live calculation of Cost Price Key Figures",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaDashboard.png"))
                    };
                    dockRibbonPanel.AddItem(button);
                    // Revit accepts dockable pane registration only during startup, so this cannot
                    // be moved into the command.
                    SigmaDashboardCommand.EventHandler.RegisterPane(application);
                    application.ControlledApplication.DocumentOpened += SigmaDashboardCommand.EventHandler.Application_DocumentOpened;
                    application.Idling += SigmaDashboardCommand.EventHandler.Application_Idling;
                    application.DockableFrameVisibilityChanged += SigmaDashboardCommand.EventHandler.Application_DockableFrameVisibilityChanged; ;
                    application.ControlledApplication.DocumentClosed += SigmaDashboardCommand.EventHandler.Application_DocumentClosed;
                }

                button = new PushButtonData("Measurement Rules Configuration", "Measurement Rules\rConfiguration", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.MeasurementRules.MeasurementRulesCommand")
                {
                    ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet",
                    LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\MeasurementRules.png"))
                };
                dockRibbonPanel.AddItem(button);
            }

            // The view tools are added for every user, whatever their permissions.
            viewRibbonPanel = application.CreateRibbonPanel(tabName, "View Properties");

            propertiesRibbonPanel = application.CreateRibbonPanel(tabName, "Element Properties");

            button = new PushButtonData("Hide Element(s)", "Hide\rElement(s)", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.HideElementsCommand")
            {
                ToolTip = "Temporarily hide element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\TemporaryHideElements.png"))
            };
            viewRibbonPanel.AddItem(button);

            button = new PushButtonData("Isolate Element(s)", "Isolate\rElement(s)", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.IsolateElementsCommand")
            {
                ToolTip = "Temporarily isolate element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\TemporaryIsolateElements.png"))
            };
            viewRibbonPanel.AddItem(button);

            button = new PushButtonData("Reset View", "Reset\rView", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.ResetElementsCommand")
            {
                ToolTip = "Reset temporarily hidden or isolated element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\ResetView.png"))
            };
            viewRibbonPanel.AddItem(button);

            if (permission.AllowSigmaTypeCoding || permission.AllowSigmaQuantityExtraction)
            {
                if (permission.AllowSigmaTypeCoding || permission.AllowSigmaQuantityExtraction)
                {
                    button = new PushButtonData("Element Properties", "Element\rProperties", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.ElementProperties.ElementPropertiesCommand")
                    {
                        ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\ElementProperties.png"))
                    };
                    propertiesRibbonPanel.AddItem(button);
                }
                if (permission.AllowSigmaQuantityExtraction)
                {
                    button = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
                    {
                        ToolTip = "Enables the transfer of quantities from selected elements to Sigma.",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaQuantityExtraction.png"))
                    };
                    propertiesRibbonPanel.AddItem(button);
                    application.ControlledApplication.DocumentClosed += AlviRia.Sigma.Integrations.Revit2026.SigmaQuantityExtraction.SigmaQuantityExtractionCommand.EventHandler.Application_DocumentClosed;
                }
            }

            var panel = application.CreateRibbonPanel(tabName, "Help");
            var buttonHelp = new PushButtonData("Help", "Help", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.CommandSigmaCommunity")
            {
                ToolTip = "Get help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaCommunity.png"))
            };
            // Community button
            var buttonCommunity = new PushButtonData("Community", "Community", assemblyLocation, "AlviRia.Sigma.Integrations.Revit2026.CommandSigmaCommunityRevit")
            {
                ToolTip = "Get Revit specific help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(assemblyLocation) + @"\Images\SigmaCommunityRevit.png"))
            };
            panel.AddItem(buttonHelp);
            panel.AddItem(buttonCommunity);

            // This guard keeps a second startup from creating a second watcher on the same static
            // field. The watcher exists only when live link or type coding is allowed.
            if (SelectionChanged == null)
            {
                if(permission.AllowSigmaLive || permission.AllowSigmaTypeCoding)
                {
                    SelectionChanged = new SelectionChangedWatcher(application);
                }
            }

            // These handlers switch the panels whenever a document is opened or closed, for all
            // users.
            application.ControlledApplication.DocumentOpened += Application_DocumentOpened;
            application.ControlledApplication.DocumentClosed += Application_DocumentClosed;

            // Did the user decide to not show the "new version" window on Revit open event?
            if (!Properties.Settings.Default.HideVersionUpdateWindow)
            {
                var newVersion = new NewVersion();
                newVersion.Show();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// An instance of SigmaConnector to interface with Sigma.
        /// </summary>
        /// <remarks>This static member provides access to SigmaConnector functionalities.
        /// Throws <see cref="AlviRia.Sigma.Connector.SigmaInvalidVersionException"/> if the Sigma version is not compatible.</remarks>
        public static SigmaConnector Sigma
        {
            get
            {
                if (sigma == null)
                {
                    // The connector is created on first access only. IsSigmaStarted becomes true
                    // from here, even if the version check below then throws.
                    sigma = new SigmaConnector(requiredVersion);
                }

                if (!sigma.IsValid)
                {
                    // The connector is kept even when its version is too old, so every later
                    // access throws again until it is disconnected and cleared. ToString(3) prints
                    // only major.minor.build, so a required 5.1.0.9065 reads "5.1.0" and the
                    // revision is not shown.
                    throw new SigmaInvalidVersionException($"The minimum required version of Sigma is {requiredVersion.ToString(3)}. Your installed version is {sigma.Version.ToString(3)}.");
                }

                return sigma;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Sigma application has been started.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Sigma application is started; otherwise, <c>false</c>.
        /// </value>
        public static bool IsSigmaStarted => sigma != null;

        /// <summary>
        /// Disconnects from the Sigma application.
        /// </summary>
        public static void DisconnectFromSigma()
        {
            if (IsSigmaStarted)
            {
                // Event sinks are detached before the application connection is dropped, so no
                // callbacks arrive on a half-closed connector.
                sigma.DisconnectEventSinks();
                sigma.DisconnectApplication();
                // Clearing the field makes IsSigmaStarted false, and the next Sigma access builds
                // a new connector with a fresh version check.
                sigma = null;
            }
        }

        /// <summary>
        /// Toggles the text of the 'Connect' button from 'Connect' to 'Disconnect'.
        /// </summary>
        /// <param name="set">If <c>true</c>, the button text is set to 'Disconnect'; otherwise, it is set to 'Connect'.</param>
        public static void ToggleConnectButton(bool set)
        {
            if (ribbonButtonLiveLink == null)
            {
                return;
            }
            if (set)
            {
                // ribbonButtonLiveLink and its images are created only with AllowSigmaLive;
                // without that permission there is nothing to toggle.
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
        /// Toggles the visibility of the refresh button in Sigma Ribbon.
        /// </summary>
        /// <param name="set">If <c>true</c>, makes the regular button visible; otherwise, makes the toggle button visible.</param>
        public static void EnableRefreshButton(bool set)
        {
            // Two buttons run the same export command, and exactly one is visible at a time. The
            // disabled one stands in its place while export is not available.
            if (ribbonButtonRefreshDisabled == null)
            {
                return;
            }
            ribbonButtonRefreshDisabled.Visible = !set;
            ribbonButtonRefreshEnabled.Visible = set;
        }

        /// <summary>
        /// Toggles the visibility of the connect settings wizard button in Sigma Ribbon.
        /// </summary>
        /// <param name="set">If <c>true</c>, makes the regular button visible; otherwise, makes the toggle button visible.</param>
        public static void EnableConnectSettings(bool set)
        {
            // Same two-button swap as for export. This needs AllowEditSettings, which is the only
            // case where both wizard buttons exist.
            if (ribbonButtonWizardEnabled == null)
            {
                return;
            }
            ribbonButtonWizardEnabled.Visible = set;
            ribbonButtonWizardDisabled.Visible = !set;
        }

        /// <summary>
        /// Toggles the visibility of the Reset Connection ribbon panel and the Live ribbon panel in Sigma Ribbon.
        /// </summary>
        /// <param name="set">If <c>true</c>, shows the Reset Connection ribbon panel and hides the Live ribbon panel; otherwise, vice versa.</param>
        public static void ToggleResetConnectionPanel(bool set)
        {
            TogglePanels(set, !set);
        }

        /// <summary>
        /// Toggles the visibility of ribbon panels in Sigma Ribbon.
        /// </summary>
        /// <param name="set">If <c>true</c>, shows the Reset Connection ribbon panel, otherwise shows other ribbon panels.</param>
        /// <param name="enable">If <c>true</c>, enables other ribbon panels.</param>
        public static void TogglePanels(bool set, bool enable)
        {
            // With set true only the reset panel is shown, and the other panels are hidden. With
            // set false it is the other way round, and enable decides whether the hidden-or-shown
            // panels can be used.
            resetConnectionRibbonPanel.Visible = set;

            // Each panel exists only if the user's permissions created it at startup, so the null
            // checks skip panels that were never made.
            if (liveRibbonPanel != null)
            {
                if (set)
                {
                    // Entering reset mode puts the live button back to "Connect", disables the
                    // export button and enables the settings button.
                    ToggleConnectButton(false);
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                }
                else
                {
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                    // The import button exists only with AllowImportFromSigma, even when the live
                    // panel exists.
                    if(ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }
                liveRibbonPanel.Visible = !set;
                // Live interaction counts as supported only while the live panel is shown and the
                // document enabled the panels. Reset mode or a document without project
                // information turns it off.
                SigmaLiveCommand.IsSupported = !set && enable;
            }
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
        /// Handles the `DocumentOpened` event in the Revit `UIControlledApplication`.
        /// </summary>
        /// <param name="sender">The sender of the event of type <see cref="object"/>.</param>
        /// <param name="args">Contains the document opened details of type <see cref="DocumentOpenedEventArgs"/>.</param>
        /// <remarks>
        /// If the project information of the opened document is not null, it toggles the visibility and enables
        /// the Sigma Ribbon panels using the <see cref="TogglePanels"/>.
        /// </remarks>
        public void Application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // Family documents have no ProjectInformation. For those the panels are shown but
            // disabled, and import and live link are switched off.
            if (args.Document == null) return;
            TogglePanels(false, args.Document.ProjectInformation != null);
        }

        /// <summary>
        /// Event handler for when a Revit document is closed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // After a close the panels are shown and enabled again, whatever state the closed
            // document left them in.
            TogglePanels(false, true);
        }

        /// <summary>
        /// Provides access to the extensible storage functionality for Sigma.
        /// </summary>
        /// <param name="guid">Reference to the GUID of the document.</param>
        /// <param name="doc">The Revit document.</param>
        /// <returns>An instance of <see cref="SigmaExtensibleStorage"/>.</returns>
        public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
        {
            // The storage object is created lazily, on first use, and then reused for every
            // document.
            if (sigmaExtensibleStorage == null)
            {
                sigmaExtensibleStorage = new SigmaExtensibleStorage();
            }
            // One shared storage object is pointed at the given document on every call. The
            // caller's guid is replaced with whatever SetDocument returns.
            guid = sigmaExtensibleStorage.SetDocument(guid, doc);
            return sigmaExtensibleStorage;
        }

        /// <summary>
        /// Gets the supported features of Sigma.
        /// </summary>
        /// <value>
        /// An instance of <see cref="SupportedFeatures"/> indicating which features are supported.
        /// </value>
        public static SupportedFeatures SupportedFeatures
        {
            get
            {
                if (supportedFeatures == null)
                {
                    // This goes through the Sigma getter, so it can throw
                    // SigmaInvalidVersionException. The instance is cached and keeps the connector
                    // it was built with, even after DisconnectFromSigma clears the field.
                    supportedFeatures = new SupportedFeatures(Sigma);
                }
                return supportedFeatures;
            }
        }
    }

    /// <summary>
    /// Represents the supported features of Sigma.
    /// </summary>
    public class SupportedFeatures
    {
        /// <summary>
        /// The three feature thresholds differ only in the revision number, so the order of that
        /// fourth part decides which features turn on.
        /// </summary>
        private readonly Version requiredVersionForInsight = new Version(6, 0, 0, 9334);

        private readonly Version requiredVersionForUpdateFromLibrary = new Version(6, 0, 0, 9243);

        private readonly Version requiredVersionForTypeCodingWithCustomField = new Version(6, 0, 0, 9614);

        private readonly SigmaConnector _sigma;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportedFeatures"/> class.
        /// </summary>
        /// <param name="sigma">An instance of <see cref="SigmaConnector"/>.</param>
        public SupportedFeatures(SigmaConnector sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// Gets a value indicating whether the Sigma insight feature is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if insight is supported; otherwise, <c>false</c>.
        /// </value>
        public bool Insight => _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;

        /// <summary>
        /// Gets a value indicating whether the 'Update from Library' feature is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if the 'Update from Library' feature is supported; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateFromLibrary => _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;

        /// <summary>
        /// Gets a value indicating whether the 'Update by Type Code' feature is supported for objects with a free field.
        /// </summary>
        /// <value>
        /// <c>true</c> if the 'Update by Type Code' feature is supported; otherwise, <c>false</c>.
        /// </value>
        public bool TypeCodingWithCustomField => _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
    }
}
