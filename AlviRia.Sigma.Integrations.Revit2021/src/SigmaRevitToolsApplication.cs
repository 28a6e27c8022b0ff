/*
 * Builds a "Sigma Estimates" ribbon tab when Revit starts. Panels and buttons are added only for
 * the features the loaded permissions allow, and document, idle and pane events are wired to each
 * feature's handlers. Panels and buttons are kept in static fields so that commands and event
 * handlers can later swap button text, images and visibility, and switch between the reset panel
 * and the working panels. A single Sigma connector is created lazily and checked against a minimum
 * version on each access, and supported features and extensible storage are shared, lazily created
 * instances too. OnStartup must run before any toggle method, because those methods use the fields
 * it fills.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using AlviRia.Sigma.Connector;
using AlviRia.Sigma.Data;
using AlviRia.Sigma.Integrations.Revit2021.Properties;
using AlviRia.Sigma.Model;
using AlviRia.Sigma.Utilities.Permissions;

namespace AlviRia.Sigma.Integrations.Revit2021
{
	/// <summary>
	/// Implements the Revit add-in interface IExternalApplication
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public partial class SigmaRevitToolsApplication : IExternalApplication
	{
		public const string ApplicationName = "Sigma Revit Integration";
		/// <summary>
		/// Panels and buttons are static so the static toggle methods can reach them. Any of them
		/// created under a permission check stays null when that permission is off.
		/// </summary>
		private static RibbonPanel resetConnectionRibbonPanel;
		private static RibbonPanel liveRibbonPanel;
		private static RibbonPanel dockRibbonPanel;
		private static RibbonPanel propertiesRibbonPanel;
		private static RibbonPanel viewRibbonPanel;
		private static RibbonButton ribbonButtonLiveLink;
		/// <summary>
		/// ToggleConnectButton swaps between these connect and disconnect texts, and between the
		/// two images below, on the single live link button.
		/// </summary>
		private static string itemTextLiveLinkConnect = "Connect";
		private static string itemTextLiveLinkDisconnect = "Disconnect";
		private static string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
		private static string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
		private static RibbonButton ribbonButtonHideElements;
		private static string itemTextHideElements = "Hide element(s)";
		private static string toolTipHideElements = "Temporarily hide selected element(s)";
		private static BitmapImage imageLiveLinkConnect;
		private static BitmapImage imageLiveLinkDisconnect;
		/// <summary>
		/// Refresh and wizard buttons come in pairs that run the same command. One button of each
		/// pair is a greyed-out copy, and the Enable methods keep exactly one button of each pair
		/// visible.
		/// </summary>
		private static RibbonButton ribbonButtonRefreshDisabled;
		private static RibbonButton ribbonButtonRefreshEnabled;
		private static RibbonButton ribbonButtonWizardEnabled;
		private static RibbonButton ribbonButtonWizardDisabled;
		private static RibbonButton ribbonButtonImport;
		/// <summary>
		/// Minimum Sigma version the connector accepts. The Sigma property throws on every access
		/// while the installed version is lower.
		/// </summary>
		private static Version requiredVersion = new Version(5, 1, 0, 9065);
		private static SupportedFeatures supportedFeatures = null;
		private static SigmaExtensibleStorage sigmaExtensibleStorage = null;
		/// <summary>
		/// Created once, at startup, and only when live link or type coding is permitted; otherwise
		/// it stays null.
		/// </summary>
		public static SelectionChangedWatcher SelectionChanged = null;

		#region " Startup and Shutdown " 

		/// <summary>
		/// Nothing is detached or disconnected here; the event handlers added at startup stay
		/// subscribed.
		/// </summary>
		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}

		public Result OnStartup(UIControlledApplication application)
		{
			// Every button points at this assembly by its path, and every icon is loaded from an
			// Images folder beside it, so that folder must sit next to the DLL.
			string currentAssembly = Assembly.GetExecutingAssembly().Location;
			// Permissions are read once. A button not created here cannot appear later in the
			// session, because no other method shown adds ribbon items.
			Permissions permissions = Permissions.Load();

			// Define the Sigma Ribbon Tab
			string ribbonTabName = "Sigma Estimates"; application.CreateRibbonTab(ribbonTabName);

			// RIBBON PANEL: Sigma
			resetConnectionRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Sigma");

			PushButtonData pushButtonDataResetToolbar = new PushButtonData("Reset", "Reset", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.CommandResetConnectionToSigma")
			{
				ToolTip = "Reset connection to and/or shutdown Sigma",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaResetConnection.png", UriKind.Absolute)),
			};

			resetConnectionRibbonPanel.AddItem(pushButtonDataResetToolbar);
			// Starts hidden; TogglePanels shows it when the connection is being reset and hides
			// the working panels.
			resetConnectionRibbonPanel.Visible = false;

			// The 5D Link panel is created only if at least one of its four buttons is allowed, so
			// liveRibbonPanel stays null otherwise and TogglePanels skips it.
			if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma)
			{
				// RIBBON PANEL: 5D Link
				liveRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "5D Link");

				if (permissions.AllowSigmaLive)
				{
					imageLiveLinkConnect = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaLiveLink.png", UriKind.Absolute));
					imageLiveLinkDisconnect = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaLiveLinkActive.png", UriKind.Absolute));

					PushButtonData liveLinkButtonData = new PushButtonData("Connect", itemTextLiveLinkConnect, currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaLive.SigmaLiveCommand")
					{
						ToolTip = toolTipLiveLinkConnect,
						LargeImage = imageLiveLinkConnect
					};

					ribbonButtonLiveLink = liveRibbonPanel.AddItem(liveLinkButtonData) as RibbonButton;
					// Lets the live link command react when a document closes.
					application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaLive.SigmaLiveCommand.EventHandler.application_DocumentClosed);
				}

				if (permissions.AllowSendToSigma)
				{
					PushButtonData pushButtonDataExportToSigma_Disabled = new PushButtonData("Disabled", "Update\r5D model", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.CommandExportToSigma")
					{
						ToolTip = "Export quantities from model to Sigma",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaRefresh.png", UriKind.Absolute)),
					};

					// The greyed-out copy is added first and is the one visible at startup.
					ribbonButtonRefreshDisabled = liveRibbonPanel.AddItem(pushButtonDataExportToSigma_Disabled) as RibbonButton;
					ribbonButtonRefreshDisabled.Enabled = false;

					PushButtonData pushButtonDataExportToSigma_Enabled = new PushButtonData("Enabled", "Update\r5D model", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.CommandExportToSigma")
					{
						ToolTip = "Export quantities from model to Sigma",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaRefresh.png", UriKind.Absolute)),
					};

					// The second button is added from the "Enabled" data and starts hidden.
					// EnableRefreshButton(true) shows it in place of the greyed-out copy.
					pushButtonDataExportToSigma_Disabled = pushButtonDataExportToSigma_Enabled;

					ribbonButtonRefreshEnabled = liveRibbonPanel.AddItem(pushButtonDataExportToSigma_Disabled) as RibbonButton;
					ribbonButtonRefreshEnabled.Visible = false;
				}

				if (permissions.AllowEditSettings)
				{
					PushButtonData wizardButtonDataWizardEnabled = new PushButtonData("ConnectSettingsEnabled", "Connect\rSettings", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaWizard.WizardCommand")
					{
						ToolTip = "Edit settings for exporting from model to Sigma",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaWizard.png", UriKind.Absolute)),
					};

					// The working wizard button starts hidden, while the greyed-out copy added
					// next is shown. EnableConnectSettings(true) swaps them.
					ribbonButtonWizardEnabled = liveRibbonPanel.AddItem(wizardButtonDataWizardEnabled) as RibbonButton;
					ribbonButtonWizardEnabled.Visible = false;

					PushButtonData wizardButtonDataWizardDisabled = new PushButtonData("ConnectSettingsDisabled", "Connect\rSettings", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaWizard.WizardCommand")
					{
						ToolTip = "Edit settings for exporting from model to Sigma",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaWizard.png", UriKind.Absolute)),
					};

					wizardButtonDataWizardEnabled = wizardButtonDataWizardDisabled;

					ribbonButtonWizardDisabled = liveRibbonPanel.AddItem(wizardButtonDataWizardEnabled) as RibbonButton;
					ribbonButtonWizardDisabled.Enabled = false;
				}

				if (permissions.AllowImportFromSigma)
				{
					PushButtonData ImportPushButtonData = new PushButtonData("Update from 5D model", "Update from\r5D model", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.ImportFromSigmaCommand")
					{
						ToolTip = "Update description and cost in model from Sigma file",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\ImportFromSigma.png", UriKind.Absolute)),
					};

					ribbonButtonImport = liveRibbonPanel.AddItem(ImportPushButtonData) as RibbonButton;
				}
			}

			// The 5D Windows panel exists only when type coding or the dashboard is permitted, and
			// that decides whether the measurement rules button appears below.
			if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
			{
				// RIBBON PANEL: 5D Windows
				dockRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "5D Windows");

				//Add the Type Coding ribbon button
				if (permissions.AllowSigmaTypeCoding)
				{
					PushButtonData typeCodingButtonData = new PushButtonData("5D Type Coding", "5D Type\rCoding", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaTypeCoding.SigmaTypeCodingCommand")
					{
						ToolTip = "Live Type Coding of elements",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaTypeCoding.png", UriKind.Absolute))
					};

					dockRibbonPanel.AddItem(typeCodingButtonData);
					application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaTypeCoding.SigmaTypeCodingCommand.EventHandler.application_DocumentClosed);
				}

				//Add the 5D Dashboard ribbon button
				if (permissions.AllowSigmaDashboard)
				{
					PushButtonData dashboardButtonData = new PushButtonData("5D Dashboard", "5D Dashboard", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaDashboard.SigmaDashboardCommand")
					{
						ToolTip = "Live calculation of Cost Price Key Figures",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaDashboard.png", UriKind.Absolute)),
					};

					dockRibbonPanel.AddItem(dashboardButtonData);
					// The dashboard also hooks document open and close, Idling and dockable-frame
					// visibility changes, so it can follow the active document and its own pane.
					SigmaDashboard.SigmaDashboardCommand.EventHandler.RegisterPane(application);

					application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DocumentOpened);
					application.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_Idling);
					application.DockableFrameVisibilityChanged += new EventHandler<Autodesk.Revit.UI.Events.DockableFrameVisibilityChangedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DockableFrameVisibilityChanged);
					application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaDashboard.SigmaDashboardCommand.EventHandler.application_DocumentClosed);
				}
			}

			// Add the Measurement Rules Config ribbon button
			PushButtonData measurementRulesButtonData = new PushButtonData("Measurement Rules Configuration", "Measurement Rules\rConfiguration", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.MeasurementRules.MeasurementRulesCommand")
			{
				ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\MeasurementRules.png", UriKind.Absolute)),
			};

			// The button is added only when the 5D Windows panel exists. With neither type coding
			// nor dashboard permitted, the data is built but never used.
			if (dockRibbonPanel != null)
			{
				dockRibbonPanel.AddItem(measurementRulesButtonData);
			}

			// RIBBON PANELS: View & Element Properties
			viewRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "View Properties");
			propertiesRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Element Properties");

			// Add the Hide element ribbon button
			PushButtonData hideElementsCommand = new PushButtonData("Hide Element(s)", "Hide\rElement(s)", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.ElementProperties.HideElementsCommand")
			{
				ToolTip = "Temporarily hide element(s) in the view",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\TemporaryHideElements.png", UriKind.Absolute)),
			};

			viewRibbonPanel.AddItem(hideElementsCommand);

			// Add the Isolate element ribbon button
			PushButtonData isolateElementsCommand = new PushButtonData("Isolate Element(s)", "Isolate\rElement(s)", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.ElementProperties.IsolateElementsCommand")
			{
				ToolTip = "Temporarily isolate element(s) in the view",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\TemporaryIsolateElements.png", UriKind.Absolute)),
			};

			viewRibbonPanel.AddItem(isolateElementsCommand);

			// Add the Reset element(s) ribbon button
			PushButtonData resetElementsCommand = new PushButtonData("Reset View", "Reset\rView", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.ElementProperties.ResetElementsCommand")
			{
				ToolTip = "Reset temporarily hidden or isolated element(s) in the view",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\ResetView.png", UriKind.Absolute)),
			};

			viewRibbonPanel.AddItem(resetElementsCommand);

			// Add the Element Properties ribbon button
			if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
			{
				if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
				{
					PushButtonData elementPropertiesButtonData = new PushButtonData("Element Properties", "Element\rProperties", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.ElementProperties.ElementPropertiesCommand")
					{
						ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\ElementProperties.png", UriKind.Absolute)),
					};

					propertiesRibbonPanel.AddItem(elementPropertiesButtonData);
				}

				//Add the Sigma Quantity Extraction ribbon button
				if (permissions.AllowSigmaQuantityExtraction)
				{
					PushButtonData sigmaQuantityExtractionButtonData = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
					{
						ToolTip = "Enables the transfer of quantities from selected elements to Sigma.",
						LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaQuantityExtraction.png", UriKind.Absolute)),
					};

					propertiesRibbonPanel.AddItem(sigmaQuantityExtractionButtonData);
					// Lets quantity extraction react when a document closes.
					application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(SigmaQuantityExtraction.SigmaQuantityExtractionCommand.EventHandler.application_DocumentClosed);
				}
			}

			// RIBBON PANEL: Help
			RibbonPanel helpRibbonPanel = application.CreateRibbonPanel(ribbonTabName, "Help");

			// Add the Help ribbon button
			PushButtonData communityButtonData = new PushButtonData("Help", "Help", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.CommandSigmaCommunity")
			{
				ToolTip = "Get help at the Sigma Community",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaCommunity.png", UriKind.Absolute)),
			};

			PushButtonData communityRevitButtonData = new PushButtonData("Community", "Community", currentAssembly, "AlviRia.Sigma.Integrations.Revit2021.CommandSigmaCommunityRevit")
			{
				ToolTip = "Get Revit specific help at the Sigma Community",
				LargeImage = new BitmapImage(new Uri(Path.GetDirectoryName(currentAssembly) + "\\Images\\SigmaCommunityRevit.png", UriKind.Absolute)),
			};

			helpRibbonPanel.AddItem(communityButtonData);
			helpRibbonPanel.AddItem(communityRevitButtonData);

			// The null check keeps a single watcher even if startup runs again in the same
			// session.
			if (SelectionChanged == null && (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding))
			{
				SelectionChanged = new SelectionChangedWatcher(application);
			}

			// These handlers re-enable or disable the panels as documents open and close; see
			// TogglePanels.
			application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(application_DocumentOpened);
			application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(application_DocumentClosed);

			// The new-version window opens at every startup unless the saved setting says to hide
			// it.
			if (!Settings.Default.HideVersionUpdateWindow)
			{
				var w = new NewVersionWindow.NewVersion();
				w.Show();
			}

			return Result.Succeeded;
		}

		#endregion

		#region " Sigma Connector Object "

		/// <summary>
		/// Retrieves a SigmaConnector object
		/// </summary>
		public static SigmaConnector Sigma
		{
			get
			{
				// Created on first use and reused afterwards until DisconnectFromSigma clears it.
				if (sigma == null)
				{
					sigma = new SigmaConnector(requiredVersion);
				}

				// The version is checked on every access, not just on creation. The connector
				// stays stored even when this throws, so IsSigmaStarted then reports true.
				if (!sigma.IsValid)
				{
					// ToString(3) drops the revision. For example, an installed 5.0.3.x gives "The
					// minimum required version of Sigma is 5.1.0. Your installed version is
					// 5.0.3."
					throw new SigmaInvalidVersionException(
						string.Format(
						"The minimum required version of Sigma is {0}. Your installed version is {1}.",
						requiredVersion.ToString(3),
						sigma.Version.ToString(3)));
				}

				return sigma;
			}
		}

		/// <summary>
		/// Determines if Sigma has been started
		/// </summary>
		public static bool IsSigmaStarted
		{
			get
			{
				// Only tells whether a connector object exists; its version is not checked here.
				return sigma != null;
			}
		}

		/// <summary>
		/// Disconnects from Sigma
		/// </summary>
		public static void DisconnectFromSigma()
		{
			// Event sinks are detached before the application is disconnected. Clearing the field
			// makes the next Sigma access build a fresh connector.
			if (IsSigmaStarted)
			{
				sigma.DisconnectEventSinks();
				sigma.DisconnectApplication();
				sigma = null;
			}
		}

		/// <summary>
		/// true shows the Disconnect text, tooltip and active image; false restores the Connect
		/// ones. This requires the live link button, which exists only when AllowSigmaLive was
		/// granted at startup.
		/// </summary>
		public static void ToggleConnectButton(bool set)
		{
			if (set)
			{
				//updates info on the ribbon toolbar link button
				ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
				ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
				ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
			}
			else
			{
				//updates info on the ribbon toolbar link button
				ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;
				ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;
				ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
			}
		}

		/// <summary>
		/// Shows exactly one refresh button of the pair. Both buttons exist only when
		/// AllowSendToSigma was granted.
		/// </summary>
		public static void EnableRefreshButton(bool set)
		{
			ribbonButtonRefreshDisabled.Visible = !set;
			ribbonButtonRefreshEnabled.Visible = set;
		}

		/// <summary>
		/// true shows the working wizard button and hides the greyed-out copy; false does the
		/// reverse.
		/// </summary>
		public static void EnableConnectSettings(bool set)
		{
			ribbonButtonWizardEnabled.Visible = set;
			ribbonButtonWizardDisabled.Visible = !set;
		}

		public static void ToggleResetConnectionPanel(bool set)
		{
			// Reset mode disables the panels and normal mode enables them: true calls
			// TogglePanels(true, false), and false calls TogglePanels(false, true).
			TogglePanels(set, !set);
		}

		/// <summary>
		/// set selects reset mode, which shows the reset panel and hides the others; enable decides
		/// whether the working panels and the import button accept clicks. The live, dock and
		/// properties panels are each touched only if they were created at startup.
		/// </summary>
		public static void TogglePanels(bool set, bool enable)
		{
			resetConnectionRibbonPanel.Visible = set;

			if (liveRibbonPanel != null)
			{
				if (set)
				{
					// Returns the live panel's buttons to their startup state (Connect shown,
					// refresh greyed out, working wizard shown) so they look right when the panel
					// reappears.
					ToggleConnectButton(false);
					EnableRefreshButton(false);
					EnableConnectSettings(true);
				}
				else
				{
					// Each pair is checked because its buttons exist only under its permission.
					if (ribbonButtonRefreshDisabled != null && ribbonButtonRefreshEnabled != null)
					{
						EnableRefreshButton(false);
					}

					if (ribbonButtonWizardEnabled != null && ribbonButtonWizardDisabled != null)
					{
						EnableConnectSettings(true);
					}

					if (ribbonButtonImport != null)
					{
						ribbonButtonImport.Enabled = enable;
					}
				}

				//Hides the Sigma panel while resetting connection
				liveRibbonPanel.Visible = !set;

				// The live command counts as supported only outside reset mode and with panels
				// enabled; for example, set=false with enable=false leaves it unsupported.
				SigmaLive.SigmaLiveCommand.IsSupported = (!set && enable);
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
			// Panels are enabled only when the opened document has project information; otherwise
			// they stay visible but disabled.
			SigmaRevitToolsApplication.TogglePanels(false, args.Document.ProjectInformation != null);
		}

		public void application_DocumentClosed(object sender, DocumentClosedEventArgs args)
		{
			// Closing a document always leaves the panels visible and enabled.
			SigmaRevitToolsApplication.TogglePanels(false, true);
		}

		#endregion

		#region " Sigma Extensible Storage "

		/// <summary>
		/// Retrievies the sigma extensible storage class
		/// </summary>
		public static SigmaExtensibleStorage ExtensibleStorage(ref Guid guid, Document doc)
		{
			// One storage instance is shared by all documents. Each call rebinds it to doc, so a
			// caller holding the instance sees whichever document was set last.
			if (sigmaExtensibleStorage == null)
			{
				sigmaExtensibleStorage = new SigmaExtensibleStorage();
			}

			// The caller's guid is passed in and replaced by what SetDocument returns, via the ref
			// parameter.
			guid = sigmaExtensibleStorage.SetDocument(guid, doc);
			return sigmaExtensibleStorage;
		}

		#endregion

		#region " Supported Features "

		public static SupportedFeatures SupportedFeatures
		{
			get
			{
				// Building this reads Sigma, so the first access can create the connector or throw
				// the version exception. The result stays cached and is not rebuilt when
				// DisconnectFromSigma replaces the connector.
				if (supportedFeatures == null)
				{
					supportedFeatures = new SupportedFeatures(Sigma);
				}

				return supportedFeatures;
			}
		}

		#endregion
	}
}
