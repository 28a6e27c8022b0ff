using AlviRia.Sigma.Integrations.Revit2026.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Autodesk.Windows;


namespace AlviRia.Sigma.Integrations.Revit2026.NewVersionWindow
{
   /// <summary>
   /// Interaction logic for NewVersion.xaml
   /// </summary>
   public partial class NewVersion : IDisposable
   {
      public NewVersion()
      {
         InitializeComponent();
         //Get revit window handle for a dockable window
         var revitWindow = new RevitUtilities.WindowHandle(ComponentManager.ApplicationWindow);

         // Owning the dialog by Revit's main window keeps it above Revit and lets CenterOwner
         // place it over that window.
         var interop = new System.Windows.Interop.WindowInteropHelper(this) { Owner = revitWindow.Handle };

         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         //Get path to execution folder
         var path = System.Reflection.Assembly.GetExecutingAssembly().Location;
         //Set source path for watermark
         logoImage.Source = new BitmapImage(new Uri(System.IO.Path.GetDirectoryName(path)+"\\Images\\Logo.png", UriKind.Absolute));

      }

      /// <summary>
      /// The choice is only persisted when the box is ticked; unticking never clears an earlier
      /// hide setting.
      /// </summary>
      private void Close_OnClick(object sender, RoutedEventArgs e)
      {
         //If Checkbox is true don't show message box again as long as there is no update
         if (DontShowAgain.IsChecked == true)
         {
            Settings.Default.HideVersionUpdateWindow = true;
            Settings.Default.Save();
         }
         Close();
      }

      /// <summary>
      /// Dispose repeats the close logic so a using block saves the checkbox choice and closes the
      /// window just as the button does.
      /// </summary>
      public void Dispose()
      {
         if (DontShowAgain.IsChecked == true)
         {
            Settings.Default.HideVersionUpdateWindow = true;
            Settings.Default.Save();
         }
         Close();
      }

      private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
      {
         // Opens the link with the system's default handler; marking it handled stops WPF from
         // navigating itself.
         Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
         e.Handled = true;
      }
   }
}
