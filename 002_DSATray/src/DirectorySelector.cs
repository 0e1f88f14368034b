/*
 * Shows a folder picker above all other windows by giving it a hidden owner form: a topmost 1x1
 * window placed off screen. It returns the chosen path, or null if the dialog is not confirmed.
 * The static OpenForm field holds that owner only while the dialog is open, so callers can tell
 * that a dialog is showing. The finally block disposes the form and its icon and resets the field
 * to null on every exit path.
 */
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using DSATray.Resources;

namespace DSATray
{
    public class DirectorySelector
    {
        public static Form OpenForm;
        public string GetDirectory(string currentSelectedDirectory)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Resources.Resources.PleaseSelectFolder;
                // Set the selected path
                if (!string.IsNullOrWhiteSpace(currentSelectedDirectory) && Directory.Exists(currentSelectedDirectory))
                {
                    // Only a non-blank path that still exists is preselected; otherwise the dialog
                    // opens at its default location.
                    dialog.SelectedPath = currentSelectedDirectory;
                }
                using Icon folderDialogFormIcon = Resources.Resources.FolderDialogFormIcon;
                OpenForm = null;
                try
                {
                    OpenForm = new Form
                    {
                        TopMost = true, // This ensures the form is always on top
                        TopLevel = true,
                        Width = 1, // Width of the form
                        Height = 1, // Height of the form
                        StartPosition = FormStartPosition.Manual,
                        Left = -1000, // Off screen
                        Top = -1000, // Off screen
                        WindowState = FormWindowState.Minimized,
                        Icon = new Icon(folderDialogFormIcon, 48, 48)
                    };

                    OpenForm.Show();
                    // Passing OpenForm as owner makes the dialog inherit its topmost placement;
                    // any result other than OK yields null.
                    return (dialog.ShowDialog(OpenForm) == DialogResult.OK) ? dialog.SelectedPath : null;
                }
                finally
                {
                    if (OpenForm != null)
                    {
                        // The form's icon is a separate 48x48 copy made from the resource icon, so
                        // it is disposed on its own before the form.
                        OpenForm.Icon?.Dispose();
                        OpenForm.Dispose();
                        OpenForm = null;
                    }
                }
            }
        }
    }
}
