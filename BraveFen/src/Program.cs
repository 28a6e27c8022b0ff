/*
 * Deletes a numbered add-in manifest file for each of several years from the machine-wide
 * application data folder, then reports in a message box whether every deletion succeeded.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BraveFen
{
    class Program
    {
        static void Main(string[] args)
        {
            // Stays true unless a deletion throws, so years with no file still count as success.
            bool success = true;
            try
            {
                string allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                // Each year sets both its folder and its file name; for example, "2019" gives a
                // path ending in \2019\sri2019.addin.
                foreach (var ver in new[] { "2017", "2018", "2019","2020"})
                {
                    // The catch is inside the loop, so a failure on one year still lets later
                    // years be tried.
                    try
                    {
                        if (File.Exists(allUsers + @"\Autodesk\Revit\Addins\" + ver + @"\sri" + ver + ".addin"))
                        {
                            File.Delete(allUsers + @"\Autodesk\Revit\Addins\" + ver + @"\sri" + ver + ".addin");
                        }

                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Console.Write(ex.Message);
                    }
                }
            }
            catch
            {
                success = false;

            }
            if (success)
            {
                MessageBox.Show("Cleaned up Sigma Revit integrations. Please install again from the Sigma Autodesk integrations App in Sigma.", "Sigma Revit Plugin", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Unsuccessfull cleaning up Sigma Revit integration. Try Windows Add/Remove programs, or call support.", "Sigma Revit Plugin", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

        }
    }
}
