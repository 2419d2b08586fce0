// Replaces the Windows API Code Pack's CommonOpenFileDialog: a folder picker (FolderBrowserDialog) or a file
// picker (OpenFileDialog) whose choice is in FileName.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { Ok, Cancel }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                // A WinForms folder tree, unlike the Code Pack, which shows the shell's open
                // dialog in folder mode.
                using (var folder = new FolderBrowserDialog())
                {
                    if (folder.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = folder.SelectedPath;
                }
            }
            else
            {
                using (var file = new OpenFileDialog())
                {
                    if (file.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileName = file.FileName;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
