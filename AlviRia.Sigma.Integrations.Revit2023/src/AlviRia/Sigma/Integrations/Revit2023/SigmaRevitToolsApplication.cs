/*
 * Builds the "Sigma Estimates" Revit ribbon tab at startup. Which panels and buttons it creates
 * depends on the permissions loaded once in OnStartup, and it subscribes feature handlers to
 * document, idling and dockable-frame events. Panels and buttons are kept in static fields so the
 * static helpers, called from commands and event handlers, can later swap visibility and enabled
 * state. TogglePanels switches between a lone reset-connection panel and the working panels, and
 * the document open and close handlers drive it. The class also lazily creates one shared
 * SigmaConnector (checked against a minimum version), one shared extensible storage object and a
 * SupportedFeatures object that compares the connected version with feature thresholds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2023.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2023.MeasurementRules;
using AlviRia.Sigma.Integrations.Revit2023.NewVersionWindow;
using AlviRia.Sigma.Integrations.Revit2023.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2023.SigmaLive;
using AlviRia.Sigma.Integrations.Revit2023.SigmaQuantityExtraction;
using AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding;
using AlviRia.Sigma.Integrations.Revit2023.SigmaWizard;
using Version = System.Version;

namespace AlviRia.Sigma.Integrations.Revit2023
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class SigmaRevitToolsApplication : IExternalApplication
    {
        public const string ApplicationName = "Sigma Revit Integration";
        /// <summary>
        /// Panels created only under a permission stay null when that permission is missing, which
        /// is why TogglePanels null-checks them; the reset panel is always created.
        /// </summary>
        private static RibbonPanel resetConnectionRibbonPanel;
        private static RibbonPanel liveRibbonPanel;
        private static RibbonPanel dockRibbonPanel;
        private static RibbonPanel propertiesRibbonPanel;
        private static RibbonPanel viewRibbonPanel;
        /// <summary>
        /// ToggleConnectButton rewrites this button's text, tooltip and image in place, so only the
        /// label changes while its internal name stays "Connect".
        /// </summary>
        private static RibbonButton ribbonButtonLiveLink;
        private static readonly string itemTextLiveLinkConnect = "Connect";
        private static readonly string itemTextLiveLinkDisconnect = "Disconnect";
        private static readonly string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
        private static readonly string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
        /// <summary>
        /// Both images are loaded once, only when AllowSigmaLive is granted, and reused on every
        /// toggle instead of being reloaded.
        /// </summary>
        private static BitmapImage imageLiveLinkConnect;
        private static BitmapImage imageLiveLinkDisconnect;
        /// <summary>
        /// Refresh and wizard each exist as two buttons bound to the same command, one greyed out
        /// and one usable, with only one visible at a time; the helpers below swap which is shown.
        /// </summary>
        private static RibbonButton ribbonButtonRefreshDisabled;
        private static RibbonButton ribbonButtonRefreshEnabled;
        private static RibbonButton ribbonButtonWizardEnabled;
        private static RibbonButton ribbonButtonWizardDisabled;
        private static RibbonButton ribbonButtonImport;

        /// <summary>
        /// Returns success without further work; the event subscriptions made in OnStartup are left
        /// in place.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Creates every panel and button in a fixed order, which is the order they appear on the
        /// tab, and subscribes the handlers for each granted feature before showing the optional
        /// new-version window.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            // The assembly path serves twice: as the assembly each PushButtonData loads its
            // command class from, and through its directory as the base of the Images folder for
            // every button icon.
            string path = Assembly.GetExecutingAssembly().Location;
            // Permissions are read only here, so a panel or button not created now is never added
            // later by this class.
            Permissions permissions = Permissions.Load();
            const string tabName = "Sigma Estimates";

            application.CreateRibbonTab(tabName);
            
            // Reset connection panel and buttons
            resetConnectionRibbonPanel = application.CreateRibbonPanel(tabName, "Sigma");
            // The reset button is the only item on its panel, and the panel is hidden right away
            // until ToggleResetConnectionPanel(true) shows it.
            PushButtonData buttonDataResetConnect = new PushButtonData("Reset", "Reset", path, "AlviRia.Sigma.Integrations.Revit2023.CommandResetConnectionToSigma")
            {
                ToolTip = "Reset connection to and/or shutdown Sigma",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaResetConnection.png", UriKind.Absolute))
            };
            
            resetConnectionRibbonPanel.AddItem(buttonDataResetConnect);
            resetConnectionRibbonPanel.Visible = false;
            
            // Live panel and buttons
            if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma)
            {
                // This panel exists if at least one of the four permissions is granted, so each
                // button inside still needs its own check.
                liveRibbonPanel = application.CreateRibbonPanel(tabName, "5D Link");
                
                if (permissions.AllowSigmaLive)
                {
                    // Point&click button
                    imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaLiveLink.png", UriKind.Absolute));
                    imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaLiveLinkActive.png", UriKind.Absolute));
                    PushButtonData buttonDataLiveLink = new PushButtonData("Connect", itemTextLiveLinkConnect, path, "AlviRia.Sigma.Integrations.Revit2023.SigmaLive.SigmaLiveCommand")
                    {
                        ToolTip = toolTipLiveLinkConnect,
                        LargeImage = imageLiveLinkConnect
                    };
                    
                    // AddItem returns a general RibbonItem; the cast yields the pushed button so
                    // its text, tooltip and image can be changed later.
                    ribbonButtonLiveLink = liveRibbonPanel.AddItem(buttonDataLiveLink) as RibbonButton;
                    // On document close the live-link feature's own handler runs in addition to
                    // the class-level Application_DocumentClosed subscribed further down.
                    application.ControlledApplication.DocumentClosed += SigmaLive.SigmaLiveCommand.EventHandler.Application_DocumentClosed;
                }

                // Refresh button disabled and enabled
                if (permissions.AllowSendToSigma)
                {
                    // The names "Disabled" and "Enabled" differ because Revit requires unique
                    // button names within a panel; the greyed-out variant starts visible and the
                    // usable variant starts hidden.
                    PushButtonData buttonDataRefreshDisabled = new PushButtonData("Disabled", "Update\r5D model", path, "AlviRia.Sigma.Integrations.Revit2023.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaRefresh.png", UriKind.Absolute))
                    };
                    
                    ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(buttonDataRefreshDisabled) as RibbonButton;
                    // Greying out this variant rather than hiding it keeps a visible placeholder
                    // until EnableRefreshButton(true) swaps in the usable copy.
                    ribbonButtonRefreshDisabled.Enabled = false;
                    
                    PushButtonData buttonDataRefreshEnabled = new PushButtonData("Enabled", "Update\r5D model", path, "AlviRia.Sigma.Integrations.Revit2023.CommandExportToSigma")
                    {
                        ToolTip = "Export quantities from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaRefresh.png", UriKind.Absolute))
                    };
                    
                    ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(buttonDataRefreshEnabled) as RibbonButton;
                    ribbonButtonRefreshEnabled.Visible = false;
                }

                // Wizard button to edit connection settings (enabled and disabled)
                if (permissions.AllowEditSettings)
                {
                    // Same pairing as refresh: the enabled copy starts hidden and the disabled
                    // copy starts visible but greyed, until EnableConnectSettings(true) reverses
                    // them.
                    PushButtonData buttonDataWizardEnabled = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", path, "AlviRia.Sigma.Integrations.Revit2023.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaWizard.png", UriKind.Absolute))
                    };
                    
                    ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(buttonDataWizardEnabled) as RibbonButton;
                    ribbonButtonWizardEnabled.Visible = false;
                    
                    PushButtonData buttonDataWizardDisabled = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", path, "AlviRia.Sigma.Integrations.Revit2023.SigmaWizard.WizardCommand")
                    {
                        ToolTip = "Edit settings for exporting from model to Sigma",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaWizard.png", UriKind.Absolute))
                    };
                    
                    ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(buttonDataWizardDisabled) as RibbonButton;
                    ribbonButtonWizardDisabled.Enabled = false;
                }
                
                if (permissions.AllowImportFromSigma)
                {
                    // The import button is a single button whose Enabled flag TogglePanels sets
                    // from its enable argument.
                    PushButtonData buttonDataImport = new PushButtonData("Update from 5D model", "Update from\r5D model", path, "AlviRia.Sigma.Integrations.Revit2023.ImportFromSigmaCommand")
                    {
                        ToolTip = "Update description and cost in model from Sigma file",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\ImportFromSigma.png", UriKind.Absolute))
                    };
                    
                    ribbonButtonImport = liveRibbonPanel.AddItem(buttonDataImport) as RibbonButton;
                }
            }

            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
            {
                // The dock panel is created if type coding or the dashboard is allowed, and it
                // also carries the measurement-rules button below.
                dockRibbonPanel = application.CreateRibbonPanel(tabName, "5D Windows");
                
                // Type coding window button
                if (permissions.AllowSigmaTypeCoding)
                {
                    PushButtonData buttonDataTypeCoding = new PushButtonData("5D Type Coding", "5D Type\rCoding", path, "AlviRia.Sigma.Integrations.Revit2023.SigmaTypeCoding.SigmaTypeCodingCommand")
                    {
                        ToolTip = "Live Type Coding of elements",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaTypeCoding.png", UriKind.Absolute))
                    };
                    
                    dockRibbonPanel.AddItem(buttonDataTypeCoding);
                    application.ControlledApplication.DocumentClosed += SigmaTypeCodingCommand.EventHandler.Application_DocumentClosed;
                }

                // Dashboard window button
                if (permissions.AllowSigmaDashboard)
                {
                    PushButtonData buttonDataDashboard = new PushButtonData("5D Dashboard", "5D Dashboard", path, "AlviRia.Sigma.Integrations.Revit2023.SigmaDashboard.SigmaDashboardCommand")
                    {
                        ToolTip = "Live calculation of Cost Price Key Figures",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaDashboard.png", UriKind.Absolute))
                    };
                    
                    dockRibbonPanel.AddItem(buttonDataDashboard);
                    // The dashboard's dockable pane is registered here during startup, before any
                    // document opens; its handlers then follow document, idling and pane
                    // visibility changes.
                    SigmaDashboardCommand.EventHandler.RegisterPane(application);
                    application.ControlledApplication.DocumentOpened += SigmaDashboardCommand.EventHandler.Application_DocumentOpened;
                    application.Idling += SigmaDashboardCommand.EventHandler.Application_Idling;
                    application.DockableFrameVisibilityChanged += SigmaDashboardCommand.EventHandler.Application_DockableFrameVisibilityChanged;
                    application.ControlledApplication.DocumentClosed += SigmaDashboardCommand.EventHandler.Application_DocumentClosed;
                }
                
                // Measurement rules button
                PushButtonData buttonDataMeasurementRules = new PushButtonData("Measurement Rules Configuration", "Measurement Rules\rConfiguration", path, "AlviRia.Sigma.Integrations.Revit2023.MeasurementRules.MeasurementRulesCommand")
                {
                    ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet",
                    LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\MeasurementRules.png", UriKind.Absolute))
                };
                
                dockRibbonPanel.AddItem(buttonDataMeasurementRules);
            }
            
            // Properties panel
            viewRibbonPanel = application.CreateRibbonPanel(tabName, "View Properties");
            propertiesRibbonPanel = application.CreateRibbonPanel(tabName, "Element Properties");
            
            // Temporarily hide element(s) properties button
            PushButtonData buttonDataHideElements = new PushButtonData("Hide Element(s)", "Hide\rElement(s)", path, "AlviRia.Sigma.Integrations.Revit2023.ElementProperties.HideElementsCommand")
            {
                ToolTip = "Temporarily hide element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\TemporaryHideElements.png", UriKind.Absolute))
            };
            viewRibbonPanel.AddItem(buttonDataHideElements);
            
            // Temporarily isolate element(s) properties button
            PushButtonData buttonDataIsolateElements = new PushButtonData("Isolate Element(s)", "Isolate\rElement(s)", path, "AlviRia.Sigma.Integrations.Revit2023.ElementProperties.IsolateElementsCommand")
            {
                ToolTip = "Temporarily isolate element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\TemporaryIsolateElements.png", UriKind.Absolute))
            };
            viewRibbonPanel.AddItem(buttonDataIsolateElements);
            
            // Reset view button
            PushButtonData buttonDataResetElements = new PushButtonData("Reset View", "Reset\rView", path, "AlviRia.Sigma.Integrations.Revit2023.ElementProperties.ResetElementsCommand")
            {
                ToolTip = "Reset temporarily hidden or isolated element(s) in the view",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\ResetView.png", UriKind.Absolute))
            };
            viewRibbonPanel.AddItem(buttonDataResetElements);
            
            if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
            {
                // The inner test matches the outer one, so Element Properties is added whenever
                // this block runs.
                if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
                {
                    // Load element properties button
                    PushButtonData buttonDataElementProps = new PushButtonData("Element Properties", "Element\rProperties", path, "AlviRia.Sigma.Integrations.Revit2023.ElementProperties.ElementPropertiesCommand")
                    {
                        ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\ElementProperties.png", UriKind.Absolute))
                    };
                    propertiesRibbonPanel.AddItem(buttonDataElementProps);
                }

                if (permissions.AllowSigmaQuantityExtraction)
                {
                    // Quantity extraction button
                    PushButtonData buttonDataQuantityExtractions = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", path, "AlviRia.Sigma.Integrations.Revit2023.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
                    {
                        ToolTip = "Enables the transfer of quantities from selected elements to Sigma.",
                        LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaQuantityExtraction.png", UriKind.Absolute))
                    };
                    propertiesRibbonPanel.AddItem(buttonDataQuantityExtractions);
                    // Quantity extraction registers its own DocumentClosed handler, alongside
                    // those of the other features.
                    application.ControlledApplication.DocumentClosed += SigmaQuantityExtractionCommand.EventHandler.Application_DocumentClosed;
                }
            }

            // Help panel
            RibbonPanel ribbonPanel = application.CreateRibbonPanel(tabName, "Help");

            PushButtonData buttonHelp = new PushButtonData("Help", "Help", path, "AlviRia.Sigma.Integrations.Revit2023.CommandSigmaCommunity")
            {
                ToolTip = "Get help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaCommunity.png", UriKind.Absolute))
            };

            PushButtonData buttonCommunity = new PushButtonData("Community", "Community", path, "AlviRia.Sigma.Integrations.Revit2023.CommandSigmaCommunityRevit")
            {
                ToolTip = "Get Revit specific help at the Sigma Community",
                LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(path) + "\\Images\\SigmaCommunityRevit.png", UriKind.Absolute))
            };
            
            ribbonPanel.AddItem(buttonHelp);
            ribbonPanel.AddItem(buttonCommunity);
            
            // Create SelectionChangedWatcher if missing
            if (SelectionChanged == null)
            {
              // The watcher is created at most once, held in the public static field
              // SelectionChanged, and only when live link or type coding is allowed; otherwise
              // that field stays null for any code that reads it.
              if (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding)
              {
                SelectionChanged = new SelectionChangedWatcher(application);
              }
            }
            
            // These are instance methods, so the subscriptions keep this application object alive;
            // both handlers end in TogglePanels(false, ...), which hides the reset panel and
            // restores the working panels.
            application.ControlledApplication.DocumentOpened += Application_DocumentOpened;
            application.ControlledApplication.DocumentClosed += Application_DocumentClosed;
            
            // New version window
            if (!Properties.Settings.Default.HideVersionUpdateWindow)
            {
                NewVersion newVersion = new NewVersion();
                
                newVersion.Show();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// The minimum version is passed to the connector, and the error message prints it with
        /// ToString(3), so 5.1.0.9065 appears as "5.1.0".
        /// </summary>
        private static readonly Version requiredVersion = new Version(5, 1, 0, 9065);
        
        /// <summary>
        /// Creates the connector on first access and checks IsValid on every access, throwing
        /// SigmaInvalidVersionException when the installed version is too old; the failing
        /// connector stays cached, so later reads throw again and IsSigmaStarted returns true.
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
                    throw new SigmaInvalidVersionException(
                        $"The minimum required version of Sigma is {requiredVersion.ToString(3)}. Your installed version is {sigma.Version.ToString(3)}.");
                }
                
                return sigma;
            }
        }

        /// <summary>
        /// Only checks whether a connector is cached, not whether its connection is still alive.
        /// </summary>
        public static bool IsSigmaStarted => sigma != null;

        /// <summary>
        /// Event sinks are disconnected before the application, and the field is cleared afterwards
        /// so the next read of Sigma builds a new connector.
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
        /// True shows the "Disconnect" text, tooltip and active image, and false restores
        /// "Connect". It requires ribbonButtonLiveLink to exist, which holds only when
        /// AllowSigmaLive was granted at startup.
        /// </summary>
        public static void ToggleConnectButton(bool set)
        {
            if (set) // Live link button disconnected
            {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
            }
            else // Live link button connected
            {
                ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;
                ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;
                ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
            }
        }

        /// <summary>
        /// True shows the usable refresh copy and hides the greyed one; it requires
        /// AllowSendToSigma to have created both buttons.
        /// </summary>
        public static void EnableRefreshButton(bool set)
        {
            ribbonButtonRefreshDisabled.Visible = !set;
            ribbonButtonRefreshEnabled.Visible = set;
        }

        /// <summary>
        /// True shows the usable wizard copy and hides the greyed one; it requires
        /// AllowEditSettings to have created both buttons.
        /// </summary>
        public static void EnableConnectSettings(bool set)
        {
            ribbonButtonWizardEnabled.Visible = set;
            ribbonButtonWizardDisabled.Visible = !set;
        }

        /// <summary>
        /// True calls TogglePanels(true, false), so only the reset panel is shown; false calls
        /// TogglePanels(false, true), which shows the working panels and enables them.
        /// </summary>
        public static void ToggleResetConnectionPanel(bool set)
        {
            TogglePanels(set, !set);
        }

        /// <summary>
        /// Set chooses the reset panel (true) or the working panels (false), and enable sets the
        /// Enabled state of the dock and properties panels and the import button. For example,
        /// TogglePanels(false, false) shows the working panels but leaves them greyed and turns
        /// SigmaLiveCommand.IsSupported off.
        /// </summary>
        public static void TogglePanels(bool set, bool enable)
        {
            resetConnectionRibbonPanel.Visible = set;

            if (liveRibbonPanel != null)
            {
                if (set) // Show reset connection ribbon
                {
                    // This resets the live-link button to "Connect" when ribbonButtonLiveLink
                    // exists, which holds only if AllowSigmaLive was granted. The refresh and
                    // wizard helpers likewise run only if AllowSendToSigma and AllowEditSettings
                    // created their buttons.
                    if (ribbonButtonLiveLink != null)
                    {
                        ToggleConnectButton(false);
                    }

                    if (ribbonButtonRefreshDisabled != null)
                    {
                        EnableRefreshButton(false);
                    }

                    if (ribbonButtonWizardEnabled != null)
                    {
                        EnableConnectSettings(true);
                    }
                }
                else // Show live link ribbon
                {
                    // Showing the live ribbon always puts refresh back on its greyed copy and the
                    // wizard on its usable copy, whatever state they had before.
                    if (ribbonButtonRefreshDisabled != null)
                    {
                        EnableRefreshButton(false);
                    }

                    if (ribbonButtonWizardEnabled != null)
                    {
                        EnableConnectSettings(true);
                    }

                    if (ribbonButtonImport != null)
                    {
                        ribbonButtonImport.Enabled = enable;
                    }
                }

                // IsSupported is true only when the live panel is shown and enabled, and it is
                // updated only when that panel exists.
                liveRibbonPanel.Visible = !set;
                SigmaLiveCommand.IsSupported = !set && enable;
            }

            if (dockRibbonPanel != null)
            {
                dockRibbonPanel.Visible = !set;
                // Enabled is assigned even while the panel is hidden, so it already has the right
                // state when it is shown again.
                dockRibbonPanel.Enabled = enable;
            }

            if (propertiesRibbonPanel != null)
            {
                propertiesRibbonPanel.Visible = !set;
                propertiesRibbonPanel.Enabled = enable;
            }
        }

        /// <summary>
        /// A document whose ProjectInformation is null still gets the working panels shown, but
        /// with enable false, so they are greyed out.
        /// </summary>
        public void Application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            TogglePanels(false, args.Document.ProjectInformation != null);
        }

        /// <summary>
        /// Closing any document re-enables the working panels, whatever the remaining open
        /// documents are.
        /// </summary>
        public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            TogglePanels(false, true);
        }

        /// <summary>
        /// Returns one shared storage object and rebinds it to doc on every call, so callers share
        /// it and the latest call's document wins. The guid returned by SetDocument is written back
        /// into the caller's ref variable.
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
        /// Built on first read from the Sigma property, so this getter can throw
        /// SigmaInvalidVersionException or create the connector as a side effect; once built it is
        /// cached.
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

        private static SupportedFeatures supportedFeatures = null;
        private static SigmaConnector sigma = null;
        private static SigmaExtensibleStorage sigmaExtensibleStorage = null;
        /// <summary>
        /// Public and mutable; OnStartup assigns it only while it is still null.
        /// </summary>
        public static SelectionChangedWatcher SelectionChanged = null;
    }
    
    public partial class SupportedFeatures
    {
        /// <summary>
        /// Keeps the connector and reads its Version on every property access, without caching the
        /// result.
        /// </summary>
        public SupportedFeatures(SigmaConnector sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// System.Version compares major, minor, build and revision in that order. An installed
        /// version of 6.0.0.9300 makes UpdateFromLibrary true (9300 ≥ 9243) but leaves Insight
        /// (9334) and TypeCodingWithCustomField (9614) false.
        /// </summary>
        private readonly Version requiredVersionForInsight = new Version(6, 0, 0, 9334);
        private readonly Version requiredVersionForUpdateFromLibrary = new Version(6, 0, 0, 9243);
        private readonly Version requiredVersionForTypeCodingWithCustomField = new Version(6, 0, 0, 9614);

        public bool Insight => _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;
        public bool UpdateFromLibrary => _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;
        public bool TypeCodingWithCustomField => _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
    }
}
