/*
 * Builds a "Sigma Estimates" ribbon tab in Revit and exposes static helpers that the feature
 * commands call to show, hide and enable its panels and buttons. OnStartup reads the permissions
 * once and creates only the panels and buttons they allow, storing them in static fields. It also
 * subscribes each feature's document, idling and pane handlers. Later calls to TogglePanels and
 * the button helpers only change the visibility and enabled state of those stored items, so
 * OnStartup must run first. The Sigma connector, its feature-version cache and the
 * extensible-storage helper are static singletons created lazily on first access.
 */
#pragma warning disable CA1416 // Windows specific feautures.

namespace AlviRia.Sigma.Integrations.Revit2024
{
  using System;
  using AlviRia.Sigma.Connector;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Events;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Events;
using Autodesk.Revit.Attributes;
using System.Windows.Media.Imaging;
  using AlviRia.Sigma.Integrations.Revit2024.NewVersionWindow;

  [Transaction(TransactionMode.Manual)]
  [Regeneration(RegenerationOption.Manual)]
  public class SigmaRevitToolsApplication : IExternalApplication
  {
    /// <summary>
    /// The specific to this SigmaRevitTool Integration Application.
    /// </summary>
    public const string ApplicationName = "Sigma Revit Integration";

    /// <summary>
    /// The Ribbon Panel for this SigmaRevitTool Integration Application.
    /// </summary>
    private static RibbonPanel resetConnectionRibbonPanel;
    /// <summary>
    /// Stays null unless at least one live-link permission is granted, which is why TogglePanels
    /// and the button helpers test it before use.
    /// </summary>
    private static RibbonPanel liveRibbonPanel;
    /// <summary>
    /// Created only with the type-coding or dashboard permission; the Measurement Rules button is
    /// added only when this is non-null.
    /// </summary>
    private static RibbonPanel dockRibbonPanel;

    /// <summary>
    /// Created unconditionally in OnStartup, so the null checks in TogglePanels never skip it after
    /// startup; it can end up empty when neither type coding nor quantity extraction is permitted.
    /// </summary>
    private static RibbonPanel propertiesRibbonPanel;
    private static RibbonPanel viewRibbonPanel;


    /// <summary>
    /// Kept after creation so ToggleConnectButton can swap its text, tooltip and image between the
    /// Connect and Disconnect states.
    /// </summary>
    private static RibbonButton ribbonButtonLiveLink;
    private static readonly string itemTextLiveLinkConnect = "Connect";
    private static readonly string itemTextLiveLinkDisconnect = "Disconnect";
    private static readonly string toolTipLiveLinkConnect = "Point and click interaction between Revit and Sigma";
    private static readonly string toolTipLiveLinkDisconnect = "Disconnect point and click interaction";
    /// <summary>
    /// Both images are loaded only under the live-link permission, alongside the button that uses
    /// them.
    /// </summary>
    private static BitmapImage imageLiveLinkConnect;
    private static BitmapImage imageLiveLinkDisconnect;
    /// <summary>
    /// The refresh and wizard buttons come in pairs that run the same command. The helpers make one
    /// look enabled or disabled by showing one copy and hiding the other, rather than toggling a
    /// single button.
    /// </summary>
    private static RibbonButton ribbonButtonRefreshDisabled;
    private static RibbonButton ribbonButtonRefreshEnabled;
    private static RibbonButton ribbonButtonWizardEnabled;
    private static RibbonButton ribbonButtonWizardDisabled;
    private static RibbonButton ribbonButtonImport;

    /// <summary>
    /// Gets the Connection to SigmaConnector. Lazy loaded step.
    /// </summary>
    private static SigmaConnector sigma = null;

    /// <summary>
    /// The minimum required version of Sigma's COM API.
    /// </summary>
    private static readonly Version requiredVersion = new Version(5, 1, 0, 9065);

    /// <summary>
    /// Built from the connector on its first access through the SupportedFeatures property and then
    /// reused.
    /// </summary>
    private static SupportedFeatures supportedFeatures = null;

    /// <summary>
    /// One instance serves every document; each ExtensibleStorage call rebinds it through
    /// SetDocument.
    /// </summary>
    private static SigmaExtensibleStorage sigmaExtensibleStorage = null;

    /// <summary>
    /// Public and static; it is created at most once, and only when the live-link or type-coding
    /// permission is granted, so it can remain null.
    /// </summary>
    public static SelectionChangedWatcher SelectionChanged = null;

    /// <summary>
    /// Implements the Shutdown event handler.
    /// </summary>
    /// <param name="application">Handles an application being closed.</param>
    /// <returns>Return whether the operation was cancelled or succeeded.</returns>
    public Result OnShutdown(UIControlledApplication application)
    {
      // Nothing is released here; the handlers added in OnStartup stay attached.
      return Result.Succeeded;
    }

    /// <summary>
    /// Implements the start event handler.
    /// </summary>
    /// <param name="application">Handles an application being started.</param>
    /// <returns>Return whether the operation was cancelled or succeeded.</returns>
    public Result OnStartup(UIControlledApplication application)
    {
      // The assembly path serves two roles: it is the assemblyName every PushButtonData needs to
      // find its command class, and its directory is the base for the Images folder that holds
      // each icon.
      string iconLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;

      // Permissions are read only here, so the set of panels and buttons is fixed for the session.
      var permissions = Permissions.Load();

      // Every CreateRibbonPanel call below must pass this exact tab name to place its panel on
      // this tab.
      application.CreateRibbonTab("Sigma Estimates");

      //*********************************** RESET CONNECTION ***********************************

      resetConnectionRibbonPanel = application.CreateRibbonPanel("Sigma Estimates", "Sigma");

      var pushButtonResetConnectionData = new PushButtonData("Reset", "Reset", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.CommandResetConnectionToSigma")
      {
        ToolTip = "Reset connection to and/or shutdown Sigma",
        LargeImage = new BitmapImage(
        new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaResetConnection.png"))
      };

      resetConnectionRibbonPanel.AddItem(pushButtonResetConnectionData);
      // Hidden at startup; only a TogglePanels call with set true makes it visible.
      resetConnectionRibbonPanel.Visible = false;

      //************************************** LIVE LINK **************************************

      if (permissions.AllowSigmaLive || permissions.AllowSendToSigma || permissions.AllowEditSettings || permissions.AllowImportFromSigma) // any Live Link permission
      {
        // The four permission checks below each imply this condition, so liveRibbonPanel is
        // non-null inside every one of those blocks.
        liveRibbonPanel = application.CreateRibbonPanel("Sigma Estimates", "5D Link");
      }

      if (permissions.AllowSigmaLive) // Allow 5D Link Button
      {
        imageLiveLinkConnect = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaLiveLink.png"));
        imageLiveLinkDisconnect = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaLiveLinkActive.png"));

        var pushButtonLiveLinkData = new PushButtonData(
            name: "Connect",
            text: itemTextLiveLinkConnect,
            assemblyName: iconLocation,
            className: "AlviRia.Sigma.Integrations.Revit2024.SigmaLive.SigmaLiveCommand")
        {
          ToolTip = toolTipLiveLinkConnect,
          LargeImage = imageLiveLinkConnect,
        };

        RibbonItem ribbonItemLiveLink = liveRibbonPanel.AddItem(pushButtonLiveLinkData);

        // The live-link close handler is subscribed only when its button exists.
        application.ControlledApplication.DocumentClosed += SigmaLive.SigmaLiveCommand.EventHandler.Application_DocumentClosed;

        // AddItem returns a RibbonItem; the cast keeps the button so its text and image can be
        // changed later.
        ribbonButtonLiveLink = ribbonItemLiveLink as RibbonButton;
      }

      if (permissions.AllowSendToSigma) // Allow Send to 5D Link Button
      {
        var pushButtonUpdateDataDisabledData = new PushButtonData(
          name: "Disabled",
          text: $"Update\r5D model",
          assemblyName: iconLocation,
          className: "AlviRia.Sigma.Integrations.Revit2024.CommandExportToSigma")
        {
          ToolTip = $"Export quantities from model to Sigma",
          LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaRefresh.png"))
        };

        RibbonItem ribbonItemUpdateDataDisabled = liveRibbonPanel.AddItem(pushButtonUpdateDataDisabledData);

        ribbonButtonRefreshDisabled = ribbonItemUpdateDataDisabled as RibbonButton;
        // This disabled copy is the one shown at startup.
        ribbonButtonRefreshDisabled.Enabled = false;

        var pushButtonUpdateDataEnabledData = new PushButtonData(
          name: "Enabled",
          text: $"Update\r5D model",
          assemblyName: iconLocation,
          className: "AlviRia.Sigma.Integrations.Revit2024.CommandExportToSigma")
        {
          ToolTip = $"Export quantities from model to Sigma",
          LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaRefresh.png"))
        };

        RibbonItem ribbonItemUpdateDataEnabled = liveRibbonPanel.AddItem(pushButtonUpdateDataEnabledData);

        ribbonButtonRefreshEnabled = ribbonItemUpdateDataEnabled as RibbonButton;
        // The enabled copy starts hidden, so the button first appears disabled. For example,
        // EnableRefreshButton(true) hides this disabled copy and shows the enabled one.
        ribbonButtonRefreshEnabled.Visible = false;
      }

      if (permissions.AllowEditSettings) // Connect Settings Button
      {
        var pushButtonWizardEnabledData = new PushButtonData(
          name: "ConnectSettingsEnabled",
          text: $"Connect\rSettings",
          assemblyName: iconLocation,
          className: "AlviRia.Sigma.Integrations.Revit2024.SigmaWizard.WizardCommand")
        {
          ToolTip = $"Edit settings for exporting from model to Sigma",
          LargeImage = new BitmapImage(
            new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaWizard.png"))
        };

        RibbonItem ribbonItemWizardEnabled = liveRibbonPanel.AddItem(pushButtonWizardEnabledData);

        ribbonButtonWizardEnabled = ribbonItemWizardEnabled as RibbonButton;
        // Here the enabled wizard copy is hidden and the disabled copy stays shown, so Connect
        // Settings also starts out looking disabled.
        ribbonButtonWizardEnabled.Visible = false;

        var pushButtonWizardDisabledData = new PushButtonData(
          name: "ConnectSettingsDisabled",
          text: $"Connect\rSettings",
          assemblyName: iconLocation,
          className: "AlviRia.Sigma.Integrations.Revit2024.SigmaWizard.WizardCommand")
        {
          ToolTip = $"Edit settings for exporting from model to Sigma",
          LargeImage = new BitmapImage(
            new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaWizard.png"))
        };

        RibbonItem ribbonItemWizardDisabled = liveRibbonPanel.AddItem(pushButtonWizardDisabledData);

        ribbonButtonWizardDisabled = ribbonItemWizardDisabled as RibbonButton;
        ribbonButtonWizardDisabled.Enabled = false;
      }

      if (permissions.AllowImportFromSigma) // Import Button
      {
        var pushButtonImportData = new PushButtonData(
          name: "Update from 5D model",
          text: $"Update from\r5D model",
          assemblyName: iconLocation,
          className: "AlviRia.Sigma.Integrations.Revit2024.ImportFromSigmaCommand")
        {
          ToolTip = $"Update description and cost in model from Sigma file",
          LargeImage = new BitmapImage(
            new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\ImportFromSigma.png"))
        };

        RibbonItem ribbonItemImport = liveRibbonPanel.AddItem(pushButtonImportData);
        // Kept so that TogglePanels can enable or disable importing when a document opens.
        ribbonButtonImport = ribbonItemImport as RibbonButton;
      }


      //*********************************** TYPE CODING ***********************************

      if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaDashboard)
      {
        dockRibbonPanel = application.CreateRibbonPanel("Sigma Estimates", "5D Windows");

        if (permissions.AllowSigmaTypeCoding) // Allow Type Coding Button
        {
          var pushButtonData = new PushButtonData("5D Type Coding", "5D Type\rCoding", iconLocation,
          "AlviRia.Sigma.Integrations.Revit2024.SigmaTypeCoding.SigmaTypeCodingCommand")
          {
            ToolTip = "Live Type Coding of elements",
            LargeImage = new BitmapImage(
            new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaTypeCoding.png"))
          };

          dockRibbonPanel.AddItem(pushButtonData);

          application.ControlledApplication.DocumentClosed += SigmaTypeCoding.SigmaTypeCodingCommand.EventHandler.Application_DocumentClosed;
        }

        if (permissions.AllowSigmaDashboard) // Allow Dashboard Button
        {
          var pushButtonData = new PushButtonData("5D Dashboard", "5D Dashboard", iconLocation,
          "AlviRia.Sigma.Integrations.Revit2024.SigmaDashboard.SigmaDashboardCommand")
          {
            ToolTip = "Live calculation of Cost Price Key Figures",
            LargeImage = new BitmapImage(
            new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaDashboard.png"))
          };

          dockRibbonPanel.AddItem(pushButtonData);

          // The dashboard pane is registered during startup, next to the open, idling, visibility
          // and close handlers that drive it.
          SigmaDashboard.SigmaDashboardCommand.EventHandler.RegisterPane(application);

          application.ControlledApplication.DocumentOpened += SigmaDashboard.SigmaDashboardCommand.EventHandler.Application_DocumentOpened;
          // Idling is raised repeatedly while Revit is idle, so this handler runs often whenever
          // the dashboard permission is granted.
          application.Idling += SigmaDashboard.SigmaDashboardCommand.EventHandler.Application_Idling;
          application.DockableFrameVisibilityChanged += SigmaDashboard.SigmaDashboardCommand.EventHandler.Application_DockableFrameVisibilityChanged;
          application.ControlledApplication.DocumentClosed += SigmaDashboard.SigmaDashboardCommand.EventHandler.Application_DocumentClosed;
        }
      }

      //*********************************** MEASUREMENT RULES ***********************************

      var measurementRules = new PushButtonData("Measurement Rules Configuration", "Measurement Rules\rConfiguration", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.MeasurementRules.MeasurementRulesCommand")
      {
        ToolTip = "Decide quantity and unit based on measurement rules defined in an excel sheet",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\MeasurementRules.png"))
      };

      // The button data is always built, but the button is only placed when the 5D Windows panel
      // exists, so it shares that panel's permissions.
      if (dockRibbonPanel != null)
      {
        dockRibbonPanel.AddItem(measurementRules);
      }

      //*********************************** ELEMENT VISIBILITY ***********************************

      viewRibbonPanel = application.CreateRibbonPanel("Sigma Estimates", "View Properties");
      // Both property panels are created for every user, whatever the permissions.
      propertiesRibbonPanel = application.CreateRibbonPanel("Sigma Estimates", "Element Properties");

      var pushButtonHideData = new PushButtonData("Hide Element(s)", "Hide\rElement(s)", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.ElementProperties.HideElementsCommand")
      {
        ToolTip = "Temporarily hide element(s) in the view",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\TemporaryHideElements.png"))
      };

      viewRibbonPanel.AddItem(pushButtonHideData);

      var pushButtonIsolateData = new PushButtonData("Isolate Element(s)", "Isolate\rElement(s)", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.ElementProperties.IsolateElementsCommand")
      {
        ToolTip = "Temporarily isolate element(s) in the view",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\TemporaryIsolateElements.png"))
      };

      viewRibbonPanel.AddItem(pushButtonIsolateData);

      var pushButtonResetViewData = new PushButtonData("Reset View", "Reset\rView", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.ElementProperties.ResetElementsCommand")
      {
        ToolTip = "Reset temporarily hidden or isolated element(s) in the view",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\ResetView.png"))
      };

      viewRibbonPanel.AddItem(pushButtonResetViewData);

      //*********************************** ELEMENT PROPERTIES ***********************************
      if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction) // Allow ElementProperties Button
      {
        // This test is the same as the enclosing one, so the Element Properties button is added
        // whenever this block runs.
        if (permissions.AllowSigmaTypeCoding || permissions.AllowSigmaQuantityExtraction)
        {
          var pushButtonElementProperties = new PushButtonData("Element Properties", "Element\rProperties", iconLocation,
            "AlviRia.Sigma.Integrations.Revit2024.ElementProperties.ElementPropertiesCommand")
          {
            ToolTip = "Enhanced element properties window with functionality to look up values from a Sigma file.",
            LargeImage = new BitmapImage(
              new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\ElementProperties.png"))
          };

          propertiesRibbonPanel.AddItem(pushButtonElementProperties);
        }

        if (permissions.AllowSigmaQuantityExtraction)
        {
          var pushButtonSigmaQuantityExtraction = new PushButtonData("Quantity Extraction", "Quantity\rExtraction", iconLocation,
          "AlviRia.Sigma.Integrations.Revit2024.SigmaQuantityExtraction.SigmaQuantityExtractionCommand")
          {
            ToolTip = "Enables the transfer of quantities from selected elements to Sigma.",
            LargeImage = new BitmapImage(
              new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaQuantityExtraction.png"))
          };

          propertiesRibbonPanel.AddItem(pushButtonSigmaQuantityExtraction);

          // Quantity extraction adds its own close handler, alongside the other feature-specific
          // handlers.
          application.ControlledApplication.DocumentClosed += SigmaQuantityExtraction.SigmaQuantityExtractionCommand.EventHandler.Application_DocumentClosed;
        }
      }

      //*********************************** ABOUT ***********************************

      RibbonPanel panel = application.CreateRibbonPanel("Sigma Estimates", "Help");

      var pushButtonHelpData = new PushButtonData("Help", "Help", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.CommandSigmaCommunity")
      {
        ToolTip = "Get help at the Sigma Community",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaCommunity.png"))
      };

      var pushButtonCommunityData = new PushButtonData("Community", "Community", iconLocation,
        "AlviRia.Sigma.Integrations.Revit2024.CommandSigmaCommunityRevit")
      {
        ToolTip = "Get Revit specific help at the Sigma Community",
        LargeImage = new BitmapImage(
          new Uri(System.IO.Path.GetDirectoryName(iconLocation) + @"\Images\SigmaCommunityRevit.png"))
      };

      panel.AddItem(pushButtonHelpData);
      panel.AddItem(pushButtonCommunityData);

      // The watcher is static, so once it is created it is kept.
      if (SelectionChanged == null)
      {
        //*********************************** HOSTING SELECTION CHANGED ***********************************
        if (permissions.AllowSigmaLive || permissions.AllowSigmaTypeCoding)
        {
          SelectionChanged = new SelectionChangedWatcher(application);
        }
      }

      // These instance handlers reset the panels on every document open and close, in addition to
      // the feature-specific handlers subscribed above.
      application.ControlledApplication.DocumentOpened += this.Application_DocumentOpened;

      application.ControlledApplication.DocumentClosed += this.Application_DocumentClosed;

      // The update window is shown at startup unless the user setting hides it.
      if (Properties.Settings.Default.HideVersionUpdateWindow == false)
      {
        NewVersion newVersion = new NewVersion();
        newVersion.Show();
      }

      return Result.Succeeded;
    }

    /// <summary>
    /// Getter method for connection to Sigma. Will attempt to connect if not connected.
    /// </summary>
    public static SigmaConnector Sigma
    {
      get
      {
        // The connector is created on first use with the required version, and that instance is
        // cached for later calls.
        if (sigma == null)
        {
          sigma = new SigmaConnector(requiredVersion);
        }

        // Validity is checked on every access, so an outdated install throws each time while the
        // cached connector remains. ToString(3) prints major.minor.build only. With an installed
        // 5.0.2, the message reads "minimum required version of Sigma is 5.1.0. Your installed
        // version is 5.0.2".
        if (!sigma.IsValid)
        {
          throw new SigmaInvalidVersionException(string.Format("The minimum required version of Sigma is {0}. " +
            "Your installed version is {1}.", requiredVersion.ToString(3), sigma.Version.ToString(3)));
        }

        return sigma;
      }
    }

    /// <summary>
    /// Only tests whether a connector object exists. It becomes true after the first Sigma access,
    /// even one that threw a version exception, and never contacts Sigma itself.
    /// </summary>
    public static bool IsSigmaStarted
    {
      get
      {
        return sigma != null;
      }
    }

    /// <summary>
    /// Event sinks are detached before the application is disconnected. Clearing the field makes
    /// the next Sigma access create a fresh connector.
    /// </summary>
    public static void DisconnectFromSigma()
    {
      if (IsSigmaStarted)
      {
        // Disconnect event handlers from Sigma events
        sigma.DisconnectEventSinks();
        sigma.DisconnectApplication();
        sigma = null;
      }
    }

    /// <summary>
    /// Passing true switches the button to the Disconnect text, tooltip and active image; false
    /// restores Connect. Without the live-link permission the button is null and nothing happens.
    /// </summary>
    public static void ToggleConnectButton(bool set)
    {
      if (set && ribbonButtonLiveLink != null)
      {
        ribbonButtonLiveLink.ItemText = itemTextLiveLinkDisconnect;
        ribbonButtonLiveLink.ToolTip = toolTipLiveLinkDisconnect;
        ribbonButtonLiveLink.LargeImage = imageLiveLinkDisconnect;
      }
      else if (ribbonButtonLiveLink != null)
      {
        ribbonButtonLiveLink.ItemText = itemTextLiveLinkConnect;
        ribbonButtonLiveLink.ToolTip = toolTipLiveLinkConnect;
        ribbonButtonLiveLink.LargeImage = imageLiveLinkConnect;
      }
    }

    /// <summary>
    /// Returns quietly when the send-to-Sigma permission was not granted, because the pair was
    /// never created.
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
    /// Returns quietly when the edit-settings permission was not granted. True shows the enabled
    /// copy and false shows the disabled one.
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
    /// ToggleResetConnectionPanel(true) calls TogglePanels(true, false): only the reset panel is
    /// shown, and the others are hidden and disabled. With false, the call is TogglePanels(false,
    /// true), which shows and enables the others again.
    /// </summary>
    public static void ToggleResetConnectionPanel(bool set)
    {
      TogglePanels(set, enable: !set);
    }

    /// <summary>
    /// The set flag shows the reset panel and hides the others; enable controls the enabled state
    /// of the visible feature panels. The reset panel is used without a null check, so OnStartup
    /// must have run.
    /// </summary>
    public static void TogglePanels(bool set, bool enable)
    {
      resetConnectionRibbonPanel.Visible = set;

      if (liveRibbonPanel != null) // Then liveLinkSet
      {
        // In both branches the refresh button shows its disabled copy and Connect Settings its
        // enabled copy. Only showing the reset panel also returns the live button to the Connect
        // state.
        if (set)
        {
          ToggleConnectButton(set: false);
          EnableRefreshButton(set: false);
          EnableConnectSettings(set: true);
        }
        else
        {
          EnableRefreshButton(set: false);
          EnableConnectSettings(set: true);
          // The import button follows the enable flag only when the feature panels are being
          // shown.
          if (ribbonButtonImport != null)
          {
            ribbonButtonImport.Enabled = enable;
          }
        }

        liveRibbonPanel.Visible = !set;

        // The non-short-circuit & still gives a plain AND. For example, set false with enable true
        // yields true, while set true or enable false yields false.
        SigmaLive.SigmaLiveCommand.IsSupported = !set & enable;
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

    public void Application_DocumentOpened(object sender, DocumentOpenedEventArgs args)
    {
      Document document = args.Document;

      // Sigma features are enabled only for documents whose ProjectInformation is non-null;
      // otherwise the dock and properties panels are shown disabled.
      bool isSigmaEnabled = (document.ProjectInformation != null);
      TogglePanels(set: false, enable: isSigmaEnabled);
    }

    public void Application_DocumentClosed(object sender, DocumentClosedEventArgs args)
    {
      // Closing any document re-enables all panels, whatever documents remain open.
      TogglePanels(set: false, enable: true);
    }

    /// <summary>
    /// The caller's guid is passed by ref and replaced with the value returned by SetDocument, so
    /// the caller sees the guid chosen for this document.
    /// </summary>
    public static SigmaExtensibleStorage ExtensibleStorage(ref System.Guid guid, Document doc)
    {
      if (sigmaExtensibleStorage == null)
      {
        sigmaExtensibleStorage = new SigmaExtensibleStorage();
      }
      guid = sigmaExtensibleStorage.SetDocument(guid, doc);
      return sigmaExtensibleStorage;
    }

    /// <summary>
    /// The first access goes through the Sigma property, so it may connect or throw
    /// SigmaInvalidVersionException. After that, the cached instance stays bound to the connector
    /// it was built with.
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
    /// Each threshold is compared against the connector's full four-part version, including the
    /// revision number.
    /// </summary>
    private readonly Version requiredVersionForInsight = new Version(6, 0, 0, 9334);
    private readonly Version requiredVersionForUpdateFromLibrary = new Version(6, 0, 0, 9243);
    private readonly Version requiredVersionForTypeCodingWithCustomField = new Version(6, 0, 0, 9614);

    /// <summary>
    /// Only the connector is stored; each flag below re-reads its Version on every access.
    /// </summary>
    public SupportedFeatures(SigmaConnector sigma)
    {
      _sigma = sigma;
    }

    public bool Insight
    {
      // CompareTo at or above zero means at least the threshold. For example, 6.0.0.9334 enables
      // Insight, while 6.0.0.9333 does not.
      get { return _sigma.Version.CompareTo(requiredVersionForInsight) >= 0; }
    }

    public bool UpdateFromLibrary
    {
      // The same comparison is made against the library-update threshold, which has a lower
      // revision than the Insight one.
      get { return _sigma.Version.CompareTo(requiredVersionForUpdateFromLibrary) >= 0; }
    }

    public bool TypeCodingWithCustomField
    {
      // Custom-field type coding needs the highest of the three thresholds, so any version that
      // passes it also passes the other two.
      get { return _sigma.Version.CompareTo(requiredVersionForTypeCodingWithCustomField) >= 0; }
    }
  }
}
