/*
 * Builds the "Sigma Estimates" ribbon tab when Revit starts and decides from the loaded
 * Permissions which panels and buttons exist. It also hooks document, idling and dockable-frame
 * events for the live link, type coding, dashboard and quantity extraction features. All ribbon
 * items, the Sigma connector, the extensible storage and the feature checks are kept in static
 * fields, so commands elsewhere switch the ribbon through the static toggle methods. OnStartup
 * must have run before TogglePanels is called, because TogglePanels uses the reset panel without a
 * null check. SupportedFeatures compares the connected Sigma version against fixed thresholds to
 * switch individual features on.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Integrations.Revit2022.NewVersionWindow;
using AlviRia.Sigma.Integrations.Revit2022.SigmaLive;
using Settings = AlviRia.Sigma.Integrations.Revit2022.Properties.Settings;
using AlviRia.Sigma.Integrations.Revit2022.SigmaDashboard;
using AlviRia.Sigma.Integrations.Revit2022.SigmaTypeCoding;
using AlviRia.Sigma.Integrations.Revit2022.MeasurementRules;
using AlviRia.Sigma.Integrations.Revit2022.ElementProperties;
using AlviRia.Sigma.Integrations.Revit2022.SigmaQuantityExtraction;


namespace AlviRia.Sigma.Integrations.Revit2022
{
	#region IApplication
	[TransactionAttribute(TransactionMode.Manual)]
	[Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	public class SigmaRevitToolsApplication : IExternalApplication
	{
		public const string ApplicationName = "Sigma Revit Integration";

		/// <summary>
		/// Returns Succeeded without disconnecting from Sigma or removing any of the event handlers
		/// added in OnStartup.
		/// </summary>
		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}
		/// <summary>
		/// The panels below the reset panel stay null when the permissions do not create them,
		/// which is why every toggle method checks them for null first.
		/// </summary>
		private static RibbonPanel resetConnectionRibbonPanel = null;
		private static RibbonPanel liveRibbonPanel = null;
		private static RibbonPanel dockRibbonPanel = null;
		private static RibbonPanel propertiesRibbonPanel = null;
		private static RibbonPanel viewRibbonPanel = null;
		/// <summary>
		/// The single live link button changes its text, tooltip and image between the Connect and
		/// Disconnect pairs in ToggleConnectButton instead of being swapped for a second button.
		/// </summary>
		private static RibbonButton ribbonButtonLiveLink = null;
		private static string itemTextLiveLinkConnect = "Connect";
		private static string itemTextLiveLinkDisconnect = "Disconnect";
		private static string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
		private static string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
		private static RibbonButton ribbonButtonHideElements = null;
		private static string itemTextHideElements = "Hide element(s)";
		private static string toolTipHideElements = "Temporarily hide selected element(s)";
		/// <summary>
		/// These two images are loaded only when AllowSigmaLive is granted, the same case in which
		/// ribbonButtonLiveLink exists.
		/// </summary>
		private static BitmapImage imageLiveLinkConnect;
		private static BitmapImage imageLiveLinkDisconnect;
		/// <summary>
		/// Refresh and wizard each use two buttons that run the same command. One is permanently
		/// disabled, and the Enable methods show only one button of each pair at a time.
		/// </summary>
		private static RibbonButton ribbonButtonRefreshDisabled = null;
		private static RibbonButton ribbonButtonRefreshEnabled = null;
		private static RibbonButton ribbonButtonWizardEnabled = null;
		private static RibbonButton ribbonButtonWizardDisabled = null;
		private static RibbonButton ribbonButtonImport = null;

		/// <summary>
		/// Created on first use by the Sigma getter and set back to null by DisconnectFromSigma.
		/// IsSigmaStarted reports only whether this field is set.
		/// </summary>
		private static SigmaConnector sigma = null;

		/// <summary>
		/// The minimum Sigma version. It is passed to the connector and quoted in the version
		/// error.
		/// </summary>
		private static System.Version requiredVersion = new System.Version(5, 1, 0, 9065);
		/// <summary>
		/// Built once from the connector returned on first access and then cached.
		/// </summary>
		private static SupportedFeatures supportedFeatures = null;

		private static SigmaExtensibleStorage sigmaExtensibleStorage = null;

		/// <summary>
		/// Stays null unless AllowSigmaLive or AllowSigmaTypeCoding is granted, so code that reads
		/// it must handle null.
		/// </summary>
		public static SelectionChangedWatcher SelectionChanged = null;

		public Result OnStartup(UIControlledApplication application)
		{
			// Every button uses this assembly path to locate its command class. Its directory is
			// the base of the Images folder that every button icon is loaded from.
			string dllLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;

			// Loaded once per startup. Permissions that change later do not alter the ribbon until
			// Revit restarts.
			Permissions permissions = Permissions.Load();

			string tabName = "Sigma Estimates";
			application.CreateRibbonTab(tabName);

			// The reset panel is always created but starts hidden.
			// ToggleResetConnectionPanel(true) shows it and hides the feature panels.
			resetConnectionRibbonPanel = application.CreateRibbonPanel(tabName, "Sigma");

			PushButtonData resetButtonData = new PushButtonData("Reset", "Reset", dllLocation,
				"AlviRia.Sigma.Integrations.Revit2022.CommandResetConnectionToSigma")
			{
				ToolTip = "Reset connection to and/or shutdown Sigma",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaResetConnection.png", UriKind.Absolute))
			};
			resetConnectionRibbonPanel.AddItem(resetButtonData);

			resetConnectionRibbonPanel.Visible = false;

			// The 5D Link panel exists only if at least one of these four permissions is granted.
			// Otherwise liveRibbonPanel stays null and TogglePanels skips it.
			if (permissions.AllowSigmaLive
				|| permissions.AllowSendToSigma
				|| permissions.AllowEditSettings
				|| permissions.AllowImportFromSigma
				)
			{
				liveRibbonPanel = application.CreateRibbonPanel(tabName, "5D Link");
				if (permissions.AllowSigmaLive)
				{
					imageLiveLinkConnect = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaLiveLink.png", UriKind.Absolute));
					imageLiveLinkDisconnect = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaLiveLinkActive.png", UriKind.Absolute));

					PushButtonData buttonData = new PushButtonData("Connect", itemTextLiveLinkConnect, dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaLive.SigmaLiveCommand")
					{
						ToolTip = toolTipLiveLinkConnect,
						LargeImage = imageLiveLinkConnect
					};
					ribbonButtonLiveLink = liveRibbonPanel.AddItem(buttonData) as RibbonButton;
					// Lets the live link command react when a document closes.
					application.ControlledApplication.DocumentClosed += AlviRia.Sigma.Integrations.Revit2022.SigmaLive.SigmaLiveCommand.EventHandler.application_DocumentClosed;
				}

				if (permissions.AllowSendToSigma)
				{
					// The "\r" in the label puts the text on two ribbon lines. The two buttons
					// need different internal names ("Disabled" and "Enabled") because both sit in
					// the same panel. The disabled copy is shown first.
					PushButtonData buttonDataRefreshDisabled = new PushButtonData("Disabled", "Update\r5D model", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.CommandExportToSigma")
					{
						ToolTip = "Export quantities from model to Sigma",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaRefresh.png", UriKind.Absolute))
					};
					ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(buttonDataRefreshDisabled) as RibbonButton;
					ribbonButtonRefreshDisabled.Enabled = false;

					PushButtonData buttonDataRefreshEnabled = new PushButtonData("Enabled", "Update\r5D model", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.CommandExportToSigma")
					{
						ToolTip = "Export quantities from model to Sigma",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaRefresh.png", UriKind.Absolute))
					};
					ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(buttonDataRefreshEnabled) as RibbonButton;
					ribbonButtonRefreshEnabled.Visible = false;
				}

				if (permissions.AllowEditSettings)
				{
					// Starts with the disabled copy showing, because the enabled copy is hidden
					// here. TogglePanels later calls EnableConnectSettings(true) to swap them.
					PushButtonData buttonDataWizardEnabled = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaWizard.WizardCommand")
					{
						ToolTip = "Edit settings for exporting from model to Sigma",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaWizard.png", UriKind.Absolute))
					};
					ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(buttonDataWizardEnabled) as RibbonButton;
					ribbonButtonWizardEnabled.Visible = false;

					PushButtonData buttonDataWizardDisabled = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaWizard.WizardCommand")
					{
						ToolTip = "Edit settings for exporting from model to Sigma",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaWizard.png", UriKind.Absolute))
					};
					ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(buttonDataWizardDisabled) as RibbonButton;
					ribbonButtonWizardDisabled.Enabled = false;
				}
				if (permissions.AllowImportFromSigma)
				{
					// The reference is kept so that TogglePanels can enable or disable importing
					// depending on the open document.
					PushButtonData buttonData = new PushButtonData("Update from 5D model", "Update from\r5D model", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.ImportFromSigmaCommand")
					{
						ToolTip = "Update description and cost in model from Sigma file",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\ImportFromSigma.png", UriKind.Absolute))
				};
					ribbonButtonImport = liveRibbonPanel.AddItem(buttonData) as RibbonButton;
				}
			}

			if (permissions.AllowSigmaTypeCoding
				|| permissions.AllowSigmaDashboard
				)
			{
				// The dashboard pane is registered here during startup. Its document, idling and
				// frame-visibility handlers are subscribed in the same branch.
				dockRibbonPanel = application.CreateRibbonPanel(tabName, "5D Windows");
				if (permissions.AllowSigmaTypeCoding)
				{
					PushButtonData buttonData = new PushButtonData("5D Type Coding", "5D Type\rCoding", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaTypeCoding.SigmaTypeCodingCommand")
					{
						ToolTip = "Live Type Coding of elements",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaTypeCoding.png", UriKind.Absolute))
					};
					dockRibbonPanel.AddItem(buttonData);
					application.ControlledApplication.DocumentClosed += SigmaTypeCodingCommand.EventHandler.application_DocumentClosed;
				}
				if (permissions.AllowSigmaDashboard)
				{
					PushButtonData buttonData = new PushButtonData("5D Dashboard", "5D Dashboard", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaDashboard.SigmaDashboardCommand")
					{
						ToolTip = "Live calculation of Cost Price Key Figures",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaDashboard.png", UriKind.Absolute))
					};
					dockRibbonPanel.AddItem(buttonData);
					SigmaDashboardCommand.EventHandler.RegisterPane(application);
					application.ControlledApplication.DocumentOpened += SigmaDashboardCommand.EventHandler.application_DocumentOpened;
					application.Idling += SigmaDashboardCommand.EventHandler.application_Idling;
					application.DockableFrameVisibilityChanged += SigmaDashboardCommand.EventHandler.application_DockableFrameVisibilityChanged;
					application.ControlledApplication.DocumentClosed += SigmaDashboardCommand.EventHandler.application_DocumentClosed;
				}
			}

			// always allow access to Rules.
			if (dockRibbonPanel == null)
			{
				// Runs when neither type coding nor dashboard is permitted. After this block
				// dockRibbonPanel is set in every case, so the rules button always has a panel.
				dockRibbonPanel = application.CreateRibbonPanel(tabName, "5D Windows");
			}
			PushButtonData rulesButtonData = new PushButtonData("Measurement Rules Configuration", "Measurement Rules\rConfiguration", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.MeasurementRules.MeasurementRulesCommand")
			{
				ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\MeasurementRules.png", UriKind.Absolute))
			};
			dockRibbonPanel.AddItem(rulesButtonData);

			// Both panels are created whatever the permissions. The Element Properties panel gets
			// no buttons when neither type coding nor quantity extraction is allowed.
			viewRibbonPanel = application.CreateRibbonPanel(tabName, "View Properties");
			propertiesRibbonPanel = application.CreateRibbonPanel(tabName, "Element Properties");

			PushButtonData hideButtonData = new PushButtonData("Hide Element(s)", "Hide\rElement(s)", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.ElementProperties.HideElementsCommand")
			{
				ToolTip = "Temporarily hide element(s) in the view",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\TemporaryHideElements.png", UriKind.Absolute))
			};
			viewRibbonPanel.AddItem(hideButtonData);

			PushButtonData isolateButtonData = new PushButtonData("Isolate Element(s)", "Isolate\rElement(s)", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.ElementProperties.IsolateElementsCommand")
			{
				ToolTip = "Temporarily isolate element(s) in the view",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\TemporaryIsolateElements.png", UriKind.Absolute))
			};
			viewRibbonPanel.AddItem(isolateButtonData);

			PushButtonData resetDisplayButtonData = new PushButtonData("Reset View", "Reset\rView", dllLocation,
				"AlviRia.Sigma.Integrations.Revit2022.ElementProperties.ResetElementsCommand")
			{
				ToolTip = "Reset temporarily hidden or isolated element(s) in the view",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\ResetView.png", UriKind.Absolute))
			};
			viewRibbonPanel.AddItem(resetDisplayButtonData);

			if (permissions.AllowSigmaTypeCoding
				|| permissions.AllowSigmaQuantityExtraction)
			{

				if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
				{
					// Element Properties appears when either type coding or quantity extraction is
					// allowed. Quantity Extraction below needs its own permission.
					PushButtonData buttonDataProps = new PushButtonData("Element Properties", "Element\rProperties", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.ElementProperties.ElementPropertiesCommand")
					{
						ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\ElementProperties.png", UriKind.Absolute))
					};
					propertiesRibbonPanel.AddItem(buttonDataProps);
				}

				if (permissions.AllowSigmaQuantityExtraction)
				{
					PushButtonData buttonDataQuantity = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", dllLocation,
						"AlviRia.Sigma.Integrations.Revit2022.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
					{
						ToolTip = "Enables the transfer of quantities from selected elements to Sigma.",
						LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaQuantityExtraction.png", UriKind.Absolute))
					};
					propertiesRibbonPanel.AddItem(buttonDataQuantity);
					// Lets the quantity extraction command react when a document closes.
					application.ControlledApplication.DocumentClosed += SigmaQuantityExtractionCommand.EventHandler.application_DocumentClosed;
				}
			}

			RibbonPanel helpPanel = application.CreateRibbonPanel(tabName, "Help");

			PushButtonData helpButtonData = new PushButtonData("Help", "Help", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.CommandSigmaCommunity")
			{
				ToolTip = "Get help at the Sigma Community",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaCommunity.png", UriKind.Absolute))
			};
			PushButtonData helpRevitButtonData = new PushButtonData("Community", "Community", dllLocation,
					"AlviRia.Sigma.Integrations.Revit2022.CommandSigmaCommunityRevit")
			{
				ToolTip = "Get Revit specific help at the Sigma Community",
				LargeImage = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(dllLocation) + "\\Images\\SigmaCommunityRevit.png", UriKind.Absolute))
			};

			helpPanel.AddItem(helpButtonData);
			helpPanel.AddItem(helpRevitButtonData);

			// A single watcher is created, and only when one of the two features that use
			// selection changes is permitted.
			if (SelectionChanged == null && (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding))
			{
				SelectionChanged = new SelectionChangedWatcher(application);
			}
			// These handlers reset the panels whenever a document opens or closes, as shown in the
			// two handler methods below.
			application.ControlledApplication.DocumentOpened += application_DocumentOpened;
			application.ControlledApplication.DocumentClosed += application_DocumentClosed;

			// The update window is shown at every startup until the user setting
			// HideVersionUpdateWindow becomes true.
			if (!Settings.Default.HideVersionUpdateWindow)
			{
				NewVersion newVersionWindow = new NewVersion();
				newVersionWindow.Show();
			}

			return Result.Succeeded;
		}

		/// <summary>
		/// Creates the connector on first access with requiredVersion and throws when it reports
		/// IsValid false. The invalid connector stays in the field, so IsSigmaStarted is true
		/// afterwards and each later access throws again. ToString(3) prints three parts, for
		/// example "The minimum required version of Sigma is 5.1.0. Your installed version is
		/// 5.0.2."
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
					throw new SigmaInvalidVersionException(String.Format("The minimum required version of Sigma is {0}. Your installed version is {1}.",
						requiredVersion.ToString(3), sigma.Version.ToString(3)));
				}
				return sigma;
			}
		}

		/// <summary>
		/// Checks only that a connector object exists. It neither connects nor tests the version.
		/// </summary>
		public static bool IsSigmaStarted
		{
			get
			{
				return sigma != null;
			}
		}

		/// <summary>
		/// Disconnects the event sinks before the application and then clears the field, so the
		/// next Sigma access builds a fresh connector.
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
		/// true switches the button to its Disconnect text, tooltip and image, and false restores
		/// Connect. Does nothing when the live link permission did not create the button.
		/// </summary>
		public static void ToggleConnectButton(bool set)
		{
			if (ribbonButtonLiveLink == null)
			{
				return;
			}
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
		/// Shows exactly one of the two refresh buttons. With set false the disabled copy is the
		/// visible one. Does nothing unless both buttons exist.
		/// </summary>
		public static void EnableRefreshButton(bool set)
		{
			if (ribbonButtonRefreshDisabled == null || ribbonButtonRefreshEnabled == null)
			{
				return;
			}
			ribbonButtonRefreshDisabled.Visible = !set;
			ribbonButtonRefreshEnabled.Visible = set;
		}

		/// <summary>
		/// Shows the enabled wizard button when set is true and the disabled copy otherwise. Does
		/// nothing unless both buttons exist.
		/// </summary>
		public static void EnableConnectSettings(bool set)
		{
			if (ribbonButtonWizardEnabled == null || ribbonButtonWizardDisabled == null)
			{
				return;
			}
			ribbonButtonWizardEnabled.Visible = set;
			ribbonButtonWizardDisabled.Visible = !set;
		}

		/// <summary>
		/// true calls TogglePanels(true, false), which shows the reset panel and hides and disables
		/// the rest. false calls TogglePanels(false, true), which restores the normal ribbon.
		/// </summary>
		public static void ToggleResetConnectionPanel(bool set)
		{
			TogglePanels(set, !set);
		}

		/// <summary>
		/// set chooses between the reset panel and the feature panels. enable drives the Enabled
		/// state of the dock and properties panels and of the import button. Example:
		/// TogglePanels(false, true) hides the reset panel, shows the disabled refresh copy and the
		/// enabled wizard, enables import and sets SigmaLiveCommand.IsSupported to true.
		/// </summary>
		public static void TogglePanels(bool set, bool enable)
		{
			resetConnectionRibbonPanel.Visible = set;
			if (liveRibbonPanel != null)
			{
				if (set)
				{
					// When the reset panel takes over, the live link button also goes back to its
					// Connect state.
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
				liveRibbonPanel.Visible = !set;
				// Live link is reported as supported only when the feature panels are showing and
				// enabled.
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

		public void application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
		{
			// The panels stay visible but are disabled when the opened document has no project
			// information.
			TogglePanels(false, args.Document.ProjectInformation != null);
		}

		public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
		{
			// Closing any document re-enables everything, whatever other documents remain open.
			TogglePanels(false, true);
		}

		/// <summary>
		/// Shares one storage instance across all documents. SetDocument rebinds it to doc and
		/// returns a guid that is written back through the ref parameter, so the caller's variable
		/// holds the value in use afterwards.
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

		public static SupportedFeatures SupportedFeatures
		{
			get
			{
				if (supportedFeatures == null)
				{
					// The first access goes through the Sigma getter, so it can create the
					// connector or throw SigmaInvalidVersionException. A failed attempt leaves
					// supportedFeatures null and is retried on the next access.
					supportedFeatures = new SupportedFeatures(SigmaRevitToolsApplication.Sigma);
				}
				return supportedFeatures;
			}
		}
	}
	#endregion

	public partial class SupportedFeatures
	{
		public SupportedFeatures(SigmaConnector sigma)
		{
			// Keeps the connector whose Version each feature property compares against its own
			// threshold.
			_sigma = sigma;
		}

		/// <summary>
		/// Each property is true when the Sigma version is at least its threshold.
		/// Version.CompareTo compares major, minor, build and revision in that order. For example,
		/// 6.0.0.9400 passes Insight (9334) and UpdateFromLibrary (9243) but not
		/// TypeCodingWithCustomField (9614).
		/// </summary>
		private System.Version requiredVersionForInsight = new System.Version(6, 0, 0, 9334);
		public bool Insight
		{
			get
			{
				return _sigma.Version.CompareTo(requiredVersionForInsight) >= 0;
			}
		}
		private System.Version requiredVersionForUpdateFromLibrary = new System.Version(6, 0, 0, 9243);
		public bool UpdateFromLibrary
		{
			get
			{
				return _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0;
			}
		}
		/// <summary>
		/// The highest of the three thresholds, so any version that passes this check passes the
		/// other two as well.
		/// </summary>
		private System.Version requiredVersionForTypeCodingWithCustomField = new System.Version(6, 0, 0, 9614);
		public bool TypeCodingWithCustomField
		{
			get
			{
				return _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0;
			}
		}
	}
}
