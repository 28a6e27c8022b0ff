/*
 * Registers the Sigma add-in with Revit. At startup it builds the "Sigma Estimates" ribbon tab,
 * and the panels, buttons and event subscriptions it adds depend on the flags returned by
 * Permissions.Load. Static fields keep the panels, buttons, the lazily created SigmaConnector, the
 * supported-feature set and the extensible storage, so commands elsewhere reach them through the
 * static members. TogglePanels switches the ribbon between a reset-connection state, where only
 * the reset panel shows, and a normal state, where the feature panels show and their enabled flag
 * is applied. The document open and close handlers call TogglePanels, and DisconnectFromSigma
 * clears the connector so that the next access to Sigma creates a new one.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AlviRia.Sigma.Connector;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Runtime;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;

namespace AlviRia.Sigma.Integrations.Revit2020
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SigmaRevitToolsApplication : IExternalApplication
    {
        public const string ApplicationName = "Sigma Revit Integration"; // Application name for registration

        /// <summary>
        /// Only the reset panel is always created. The other three panels stay null unless a
        /// permission created them, which is why TogglePanels checks them for null.
        /// </summary>
        private static RibbonPanel resetConnectionRibbonPanel;
        private static RibbonPanel liveRibbonPanel;
        private static RibbonPanel dockRibbonPanel;
        private static RibbonPanel propertiesRibbonPanel;

        /// <summary>
        /// Created only with the AllowSigmaLive permission. ToggleConnectButton swaps its text,
        /// tooltip and image between the Connect and Disconnect sets below.
        /// </summary>
        private static RibbonButton ribbonButtonLiveLink;
        private static string itemTextLiveLinkConnect = "Connect";
        private static string itemTextLiveLinkDisconnect = "Disconnect";
        private static string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
        private static string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        private static BitmapImage imageLiveLinkConnect;
        private static BitmapImage imageLiveLinkDisconnect;
        /// <summary>
        /// Each of these actions is added as two buttons running the same command, one permanently
        /// disabled. Showing exactly one of the pair stands in for enabling or disabling a single
        /// button.
        /// </summary>
        private static RibbonButton ribbonButtonRefreshDisabled;
        private static RibbonButton ribbonButtonRefreshEnabled;
        private static RibbonButton ribbonButtonWizardEnabled;
        private static RibbonButton ribbonButtonWizardDisabled;
        private static RibbonButton ribbonButtonImport;

        private static bool resettingConnection = false;
        /// <summary>
        /// Passed to the connector as the minimum accepted version. In the version error it is
        /// printed with ToString(3), which gives "5.1.0".
        /// </summary>
        private static Version requiredVersion = new Version(5, 1, 0, 9065);
        /// <summary>
        /// Stays null until the Sigma property is first read, and is set back to null by
        /// DisconnectFromSigma. IsSigmaStarted only tests this field.
        /// </summary>
        private static SigmaConnector sigma = null;
        private static SupportedFeatures supportedFeatures = null;
        private static SigmaExtensibleStorage sigmaExtensibleStorage = null;

        /// <summary>
        /// The implementation of the IExternalApplication interface Shutdown method.
        /// </summary>
        /// <param name="application">Controlled application to be shutdown.</param>
        /// <returns>Indicates a failure or success.</returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// The implementation of the IExternalApplication interface Startup method.
        /// </summary>
        /// <param name="application">Controlled application to be initialized.</param>
        /// <returns>Indicates a failure or success of the result.</returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // The full assembly path is passed to every button so that Revit loads each named
            // command class from this assembly. Its directory is the base for the Images folder
            // that holds the button icons.
            string thisAssemblyName = Assembly.GetExecutingAssembly().Location;
            // start of seat restriction
            Permissions p = Permissions.Load();
            string ribbonTabTitle = "Sigma Estimates";
            application.CreateRibbonTab(ribbonTabTitle);
            resetConnectionRibbonPanel = application.CreateRibbonPanel(ribbonTabTitle, "Sigma");
            PushButtonData pbd5 = new PushButtonData("Reset", "Reset", thisAssemblyName
                , "AlviRia.Sigma.Integrations.Revit2020.CommandResetConnectionToSigma");
            pbd5.ToolTip = "Reset connection to and/or shutdown Sigma";
            pbd5.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaResetConnection.png", UriKind.Absolute));
            resetConnectionRibbonPanel.AddItem(pbd5);
            // The reset panel starts hidden. TogglePanels shows it only when called with set true.
            resetConnectionRibbonPanel.Visible = false;

            // The "5D Link" panel is created only if at least one of the four permissions that add
            // buttons to it is granted.
            if (p.AllowSigmaLive || p.AllowSendToSigma || p.AllowEditSettings || p.AllowImportFromSigma)
            {
                liveRibbonPanel = application.CreateRibbonPanel(ribbonTabTitle, "5D Link");
                if (p.AllowSigmaLive)
                {
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaLiveLink.png", UriKind.Absolute));
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaLiveLinkActive.png", UriKind.Absolute));
                    PushButtonData pbd3 = new PushButtonData("Connect", itemTextLiveLinkConnect, thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaLive.SigmaLiveCommand");
                    pbd3.ToolTip = toolTipLiveLinkConnect;
                    pbd3.LargeImage = imageLiveLinkConnect;
                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(pbd3) as RibbonButton;

                    // Each feature subscribes its own DocumentClosed handler only when its
                    // permission is granted, so more than one handler may run when a document
                    // closes.
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaLive.SigmaLiveCommand.EventHandler.application_DocumentClosed);
                }
                if (p.AllowSendToSigma)
                {
                    // The disabled button stays visible and the enabled twin starts hidden. Both
                    // need distinct internal names because they share a panel. EnableRefreshButton
                    // later swaps which one is visible.
                    PushButtonData pbd2 = new PushButtonData("Disabled", "Update\r5D model", thisAssemblyName,
                            "AlviRia.Sigma.Integrations.Revit2020.CommandExportToSigma");
                    pbd2.ToolTip = "Export quantities from model to Sigma";
                    pbd2.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaRefresh.png", UriKind.Absolute));
                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(pbd2) as RibbonButton;
                    ribbonButtonRefreshDisabled.Enabled = false;

                    pbd2 = new PushButtonData("Enabled", "Update\r5D model", thisAssemblyName,
                            "AlviRia.Sigma.Integrations.Revit2020.CommandExportToSigma");
                    pbd2.ToolTip = "Export quantities from model to Sigma";
                    pbd2.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaRefresh.png", UriKind.Absolute));
                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(pbd2) as RibbonButton;
                    ribbonButtonRefreshEnabled.Visible = false;

                }
                if (p.AllowEditSettings)
                {
                    // Here the enabled variant starts hidden and the disabled one visible.
                    // EnableConnectSettings(true) shows the enabled variant.
                    PushButtonData pbd4 = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaWizard.WizardCommand");
                    pbd4.ToolTip = "Edit settings for exporting from model to Sigma";
                    pbd4.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaWizard.png", UriKind.Absolute));
                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(pbd4) as RibbonButton;
                    ribbonButtonWizardEnabled.Visible = false;

                    pbd4 = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaWizard.WizardCommand");
                    pbd4.ToolTip = "Edit settings for exporting from model to Sigma";
                    pbd4.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaWizard.png", UriKind.Absolute));
                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(pbd4) as RibbonButton;
                    ribbonButtonWizardDisabled.Enabled = false;

                }
                if (p.AllowImportFromSigma)
                {
                    PushButtonData pbd6 = new PushButtonData("Update from 5D model", "Update from\r5D model", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.ImportFromSigmaCommand");
                    pbd6.ToolTip = "Update description and cost in model from Sigma file";
                    pbd6.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\ImportFromSigma.png", UriKind.Absolute));
                    // Kept in a field so that TogglePanels can enable or disable it depending on
                    // whether the document has project information.
                    ribbonButtonImport = liveRibbonPanel.AddItem(pbd6) as RibbonButton;
                }
            }
            if (p.AllowSigmaTypeCoding || p.AllowSigmaDashboard)
            {
                dockRibbonPanel = application.CreateRibbonPanel(ribbonTabTitle, "5D Windows");
                if (p.AllowSigmaTypeCoding)
                {
                    PushButtonData pbd7 = new PushButtonData("5D Type Coding", "5D Type\rCoding", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaTypeCoding.SigmaTypeCodingCommand");
                    pbd7.ToolTip = "Live Type Coding of elements";
                    pbd7.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaTypeCoding.png", UriKind.Absolute));
                    dockRibbonPanel.AddItem(pbd7);

                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaTypeCoding.SigmaTypeCodingCommand.EventHandler.application_DocumentClosed);
                }
                if (p.AllowSigmaDashboard)
                {
                    PushButtonData pbd8 = new PushButtonData("5D Dashboard", "5D Dashboard", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaDashboard.SigmaDashboardCommand");
                    pbd8.ToolTip = "Live calculation of Cost Price Keyfigures";
                    pbd8.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaDashboard.png", UriKind.Absolute));
                    dockRibbonPanel.AddItem(pbd8);

                    // The dockable pane for the dashboard is registered here at startup, before
                    // its open, idling, visibility and close handlers are attached.
                    SigmaDashboard.SigmaDashboardCommand.EventHandler.RegisterPane(application);
                    application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DocumentOpened);
                    application.Idling += new EventHandler<IdlingEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_Idling);
                    application.DockableFrameVisibilityChanged += new EventHandler<DockableFrameVisibilityChangedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DockableFrameVisibilityChanged);
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DocumentClosed);
                }
            }
            if (p.AllowSigmaTypeCoding || p.AllowSigmaQuantityExtraction)
            {
                propertiesRibbonPanel = application.CreateRibbonPanel(ribbonTabTitle, "Element Properties");

                // This repeats the outer condition, so the Element Properties button is added
                // whenever this panel exists.
                if (p.AllowSigmaTypeCoding || p.AllowSigmaQuantityExtraction)
                {
                    PushButtonData pbd8 = new PushButtonData("Element Properties", "Element\rProperties", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.ElementProperties.ElementPropertiesCommand");
                    pbd8.ToolTip = "Enhanced element properties window, with functionality to lookup values from Sigma file";
                    pbd8.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\ElementProperties.png", UriKind.Absolute));
                    propertiesRibbonPanel.AddItem(pbd8);
                }

                if (p.AllowSigmaQuantityExtraction)
                {
                    PushButtonData pbd9 = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", thisAssemblyName,
                        "AlviRia.Sigma.Integrations.Revit2020.SigmaQuantityExtraction.SigmaQuantityExtractionCommand");
                    pbd9.ToolTip = "Enables possibility to transfer quantities from selected element to Sigma";
                    pbd9.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaQuantityExtraction.png", UriKind.Absolute));
                    propertiesRibbonPanel.AddItem(pbd9);
                    application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaQuantityExtraction.SigmaQuantityExtractionCommand.EventHandler.application_DocumentClosed);
                }
                
            }

            // help buttons
            RibbonPanel helpPanel = application.CreateRibbonPanel(ribbonTabTitle, "Help");
            PushButtonData pbd10 = new PushButtonData("Help", "Help", thisAssemblyName,
                "AlviRia.Sigma.Integrations.Revit2020.CommandSigmaCommunity");
            pbd10.ToolTip = "Get help at the Sigma Community";
            pbd10.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaCommunity.png", UriKind.Absolute));
            PushButtonData pbd11 = new PushButtonData("Community", "Community", thisAssemblyName,
                "AlviRia.Sigma.Integrations.Revit2020.CommandSigmaCommunityRevit");
            pbd11.ToolTip = "Get Revit specific help at the Sigma Community";
            pbd11.LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(thisAssemblyName) + "\\Images\\SigmaCommunityRevit.png", UriKind.Absolute));
            helpPanel.AddItem(pbd10);
            helpPanel.AddItem(pbd11);
            // end  of seat restriction
            if (SelectionChanged == null && (p.AllowSigmaLive || p.AllowSigmaTypeCoding))
            {
                SelectionChanged = new SelectionChangedWatcher(application);
            }

            // These handlers reset the panels to the normal state whenever a document opens or
            // closes.
            application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(application_DocumentOpened);
            application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(application_DocumentClosed);
            return Result.Succeeded;
        }

        /// <summary>
        /// Creates the connector on first access and then reuses it. While the installed Sigma is
        /// older than the required version, every access throws SigmaInvalidVersionException. The
        /// connector is kept anyway, so IsSigmaStarted reports true after such a failure.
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
        /// True once the Sigma property has created a connector, even if that connector failed the
        /// version check.
        /// </summary>
        public static bool IsSigmaStarted {
            get
            {
                return sigma != null;
            }
        }


        /// <summary>
        /// Event sinks are released before the application is disconnected. Clearing the field
        /// makes the next Sigma access create and check a new connector.
        /// </summary>
        public static void DisconnectFromSigma()
        {
             if (IsSigmaStarted)
                {
                    sigma.DisconnectEventSinks();
                    sigma.DisconnectApplication();
                    sigma = null;
                }
        }

        /// <summary>
        /// Passing true shows the Disconnect text, tooltip and active image; passing false restores
        /// the Connect set.
        /// </summary>
        public static void ToggleConnectButton(bool set)
        {
            if (set)
            {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
            } else {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
            }
        }

        /// <summary>
        /// This dereferences buttons that exist only with the AllowSendToSigma permission.
        /// TogglePanels calls it whenever the live panel exists, so without that permission it
        /// does nothing.
        /// </summary>
        public static void EnableRefreshButton(bool set)
        {
            if (ribbonButtonRefreshDisabled == null || ribbonButtonRefreshEnabled == null) return;
            ribbonButtonRefreshDisabled.Visible = !set;
            ribbonButtonRefreshEnabled.Visible = set; 
        }

        public static void EnableConnectSettings(bool set)
        {
            // Does nothing without the AllowEditSettings permission. Passing true shows the usable
            // settings button and hides its disabled twin.
            if (ribbonButtonWizardEnabled == null || ribbonButtonWizardDisabled == null) return;
            ribbonButtonWizardEnabled.Visible = set;
            ribbonButtonWizardDisabled.Visible =  !set;
        }

        /// <summary>
        /// True shows only the reset panel and marks the others as disabled. False returns to the
        /// normal state with everything enabled.
        /// </summary>
        public static void ToggleResetConnectionPanel(bool set)
        {
            TogglePanels(set, !set);
        }

        /// <summary>
        /// Set chooses between the reset panel and the feature panels. Enable applies only to the
        /// dock panel, the properties panel, the import button and SigmaLive support, which is true
        /// only when set is false and enable is true. For example, TogglePanels(false, false) shows
        /// the feature panels, disables the dock and properties panels, disables import and marks
        /// live link as unsupported.
        /// </summary>
        public static void TogglePanels(bool set, bool enable)
        {
            resetConnectionRibbonPanel.Visible = set;
            
            if (liveRibbonPanel != null)
            {
                if (set)
                {
                    // In the reset state the live button is set back to Connect and the refresh
                    // action is disabled.
                    ToggleConnectButton(false);
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                } else
                {
                    EnableRefreshButton(false);
                    EnableConnectSettings(true);
                    // The import button exists only with AllowImportFromSigma, and it is changed
                    // only in the normal state.
                    if (ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }
                liveRibbonPanel.Visible = !set;
                SigmaLive.SigmaLiveCommand.IsSupported =(!set) && enable;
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


    // if the extension is loaded or closed, but no document is opened, toggle the panels
        
       public void application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            // A document whose ProjectInformation is null gets the panels shown but disabled, with
            // import and live link turned off.
            TogglePanels(false, args.Document.ProjectInformation != null);
        }

        public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // After any close the panels are shown and enabled again, whatever the document was.
            TogglePanels(false, true);
        }


        /// <summary>
        /// The instance of SigmaExtensibleStorage that represents the current document's extensible storage
        /// </summary>
        /// <param name="guid">Shared Guid used to identify this storage</param>
        /// <param name="doc">Current Document</param>
        /// <returns>The instance of SigmaExtensibleStorage that represents the current document's extensible storage.</returns>
        public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
        {
            // One storage object is shared by all callers. SetDocument rebinds it to the given
            // document on each call, and the Guid it returns is written back through the ref
            // parameter.
            if (sigmaExtensibleStorage == null)
            {
                sigmaExtensibleStorage = new SigmaExtensibleStorage();
            }
            guid = sigmaExtensibleStorage.SetDocument(guid, doc);
            return sigmaExtensibleStorage;
        }

        public static SupportedFeatures SupportedFeatures
        {
            get {
                // Built once from the Sigma connector on first access, so it may throw the version
                // exception. Later reads return the same object.
                if (supportedFeatures == null)
                {
                    supportedFeatures = new SupportedFeatures(Sigma);
                }
                return supportedFeatures;
            }
        }

        /// <summary>
        /// Responsible for watching for selection changed messages so that they do not have to occur in the UI thread
        /// </summary>
        public static SelectionChangedWatcher SelectionChanged = null;
    
    }
}
