/*
 * Shows a text report about one file, chosen by drag and drop or by the browse dialog, and can
 * save that report or pass the file to IconExtractor. GetFileInfoThread records the path in
 * FullFilePath, clears the output, shows the loading bar and hands the path to a fresh
 * BackgroundWorker. GetFileInfo builds the report off the UI thread, and the completion handler
 * places it in Detections_Output. SaveFI and SaveIcons later read FullFilePath and the displayed
 * text.
 */
using FileInfoBuilder.Services;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;

namespace FileInfoBuilder.Views
{
    /// <summary>
    /// Interaction logic for MainTabView.xaml
    /// </summary>
    public partial class MainTabView : UserControl
    {
        /// <summary>
        /// Set as soon as a file is chosen, before its report is finished. It is empty until the
        /// first file is chosen.
        /// </summary>
        string FullFilePath = "";

        /// <summary>
        /// The worker building the report for FullFilePath. Reports from workers started earlier
        /// are dropped when they finish.
        /// </summary>
        BackgroundWorker FileProcessor;

        public MainTabView()
        {
            InitializeComponent();
        }

        private void File_Drop(object sender, DragEventArgs e)
        {
            Get_Detections(e);
        }

        private void Get_Detections(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // When several files are dropped together, only the first is reported.
                string FilePath = files[0];
                GetFileInfoThread(FilePath);

            }
        }


        /// <summary>
        /// Entry point for both drop and browse. A new worker replaces the field on each call,
        /// which is what lets the completion handler ignore workers started earlier.
        /// </summary>
        void GetFileInfoThread(string FilePath)
        {
            FullFilePath = FilePath;
            Detections_Output.Text = "";
            LoadingBar.Visibility = Visibility.Visible;
            FileProcessor = new BackgroundWorker();
            FileProcessor.DoWork += FileProcessor_DoWork;
            FileProcessor.RunWorkerCompleted += FileProcessor_RunWorkerCompleted;
            FileProcessor.RunWorkerAsync(FilePath);
        }

        /// <summary>
        /// Runs on a pool thread, so it must not touch controls; the report travels back through
        /// e.Result.
        /// </summary>
        private void FileProcessor_DoWork(object sender, DoWorkEventArgs e)
        {
            string FilePath = e.Argument as string;
            e.Result = GetFileInfo(FilePath);
        }

        /// <summary>
        /// Raised on the thread that started the worker, so the controls can be updated here. A
        /// failure in GetFileInfo, such as a folder or an unreadable file, becomes the report.
        /// </summary>
        private void FileProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If file A is dropped and then file B before A finishes, A's completion arrives with
            // a sender other than FileProcessor and returns here. The loading bar therefore stays
            // visible until B's report is ready.
            if (sender != FileProcessor)
                return;
            // Result is read only when Error is null, because reading Result on a failed run
            // throws.
            string FileInfo = e.Error != null ? "Error: " + e.Error.Message : e.Result as string;
            LoadingBar.Visibility = Visibility.Collapsed;
            Detections_Output.Text = FileInfo;
        }

        /// <summary>
        /// Builds the report one line at a time. A blank path gives an empty report without
        /// touching the disk.
        /// </summary>
        private string GetFileInfo(string FilePath)
        {
            if (string.IsNullOrWhiteSpace(FilePath))
                return "";

            FileInfo fi = new FileInfo(FilePath);
            var versionInfo = FileVersionInfo.GetVersionInfo(FilePath);

            string FileInfo = "";

            FileInfo += $"Path: {fi.FullName}{Environment.NewLine}";
            // The extension is lowercased, so ".MSI" also takes the installer branch. That branch
            // reads values from the package's Property table, where each absent value shows as
            // "#DNF#".
            if (fi.Extension.ToLower() != ".msi")
            {
                FileInfo += $"CompanyName: {versionInfo.CompanyName}{Environment.NewLine}";
                FileInfo += $"Comments: {versionInfo.Comments}{Environment.NewLine}";
                // Built from the four numeric version fields. It can differ from the File Version
                // line below, which prints the version text stored in the resource.
                FileInfo += $"SELVEBEX File Version: {versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}.{versionInfo.FilePrivatePart}{Environment.NewLine}";
                FileInfo += $"File Version: {versionInfo.FileVersion}{Environment.NewLine}";
                FileInfo += $"Product Version: {versionInfo.ProductVersion?.Replace(",", ".")}{Environment.NewLine}";
            }
            else
            {
                FileInfo += $"CompanyName: {GetMSIInfoHelper.GetProperty(FilePath, "Manufacturer")}{Environment.NewLine}";
                FileInfo += $"Comments: {GetMSIInfoHelper.GetProperty(FilePath, "Comments")}{Environment.NewLine}";
                FileInfo += $"Product Version: {GetMSIInfoHelper.GetProperty(FilePath, "ProductVersion")}{Environment.NewLine}";
                FileInfo += $"Product GUID: {GetMSIInfoHelper.GetProperty(FilePath, "ProductCode")}{Environment.NewLine}";
                FileInfo += $"Upgrade GUID: {GetMSIInfoHelper.GetProperty(FilePath, "UpgradeCode")}{Environment.NewLine}";
                FileInfo += $"InstalledProductName: {GetMSIInfoHelper.GetProperty(FilePath, "ProductName")}{Environment.NewLine}";
            }
            FileInfo += $"CreationTime: {fi.CreationTime} - (UTC: {fi.CreationTimeUtc}){Environment.NewLine}";
            FileInfo += $"LastWriteTime: {fi.LastWriteTime} - (UTC: {fi.LastWriteTimeUtc}){Environment.NewLine}";
            FileInfo += $"LastAccessTime: {fi.LastAccessTime} - (UTC: {fi.LastAccessTimeUtc}){Environment.NewLine}";
            // Integer division truncates: 3,500,000 bytes prints 3417 KB and 3 MB, and a file
            // under 1024 bytes prints 0 KB.
            FileInfo += $"Size (B): {fi.Length} - Size (KB): {fi.Length / 1024} - Size (MB): {fi.Length / 1024 / 1024}{Environment.NewLine}";
            // Each of the three hash lines reads the whole file again.
            FileInfo += $"MD5 Hash: {MD5Hash(FilePath)}{Environment.NewLine}";
            FileInfo += $"SHA256 Hash: {SHA256Hash(FilePath)}{Environment.NewLine}";
            FileInfo += $"SHA256 Checksum: {SHA256CheckSum(FilePath)}{Environment.NewLine}";
            FileInfo += GetDigitalSignatureInformation(FilePath) + Environment.NewLine;


            return FileInfo;
        }

        private string MD5Hash(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {



                    // Lowercase hex with the dashes removed, so the bytes AB 01 print as "ab01".
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }

        }

        public string SHA256Hash(string file)
        {
            using (FileStream fs = File.OpenRead(file))
            {

                var sha = SHA256.Create();
                // Same digest style as MD5Hash, but uppercase hex.
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToUpperInvariant();
            }
        }

        public string SHA256CheckSum(String filePath)
        {

            // The same SHA-256 digest as SHA256Hash, shown as Base64 text instead of hex.
            using (SHA256 SHA256 = SHA256Managed.Create())
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                    return Convert.ToBase64String(SHA256.ComputeHash(fileStream));
            }

        }

        /// <summary>
        /// Hands the whole file's bytes to X509Certificate2. Files that it cannot parse as
        /// certificate data throw, and the exception message becomes the line at the catch.
        /// </summary>
        public static string GetDigitalSignatureInformation(string filePath)
        {
            string Info = "";

            try
            {


                // Get the digital signature for the DLL.
                X509Certificate2 x509 = new X509Certificate2(File.ReadAllBytes(filePath));
                if (x509 != null)
                {
                    Info += "Digital Certificate: True" + Environment.NewLine;
                    Info += "    Issuer: " + x509.Issuer + Environment.NewLine;
                    Info += "    Subject: " + x509.Subject + Environment.NewLine;
                    Info += $"    Signature Algorithm: {x509.SignatureAlgorithm.FriendlyName} [{x509.SignatureAlgorithm.Value}]{Environment.NewLine}";
                    Info += $"    Valid from: {x509.NotBefore}{Environment.NewLine}";
                    Info += $"    Valid to: {x509.NotAfter}{Environment.NewLine}";
                    // This last line has no line break; GetFileInfo adds one after the block.
                    Info += $"    Thumbprint: {x509.Thumbprint}";
                }
                else
                {
                    Info += "Digital Certificate: False" + Environment.NewLine;
                }


            }
            catch (Exception e)
            {
                Info += "Digital Certificate: Error " + e.Message + " " + Environment.NewLine;
            }

            return Info;
        }

        /// <summary>
        /// CheckFileExists makes the dialog return only an existing file.
        /// </summary>
        private void Browse_Source_File(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Browse Source File",
                CheckFileExists = true,
                CheckPathExists = true,
            };

            if (dlg.ShowDialog() == true)
            {
                GetFileInfoThread(dlg.FileName);
            }
        }

        private void Detections_Output_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the drag as handled stops the text box's own text drag handling, which would
            // otherwise refuse a file dragged over it.
            e.Handled = true;
        }

        private void Detections_Output_PreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// An open dialog with CheckFileExists off is used to pick a save path. The default name is
        /// the source path plus ".txt", so C:\x\setup.msi suggests C:\x\setup.msi.txt. It saves
        /// whatever text is showing, which is empty while a report is still loading.
        /// </summary>
        private void SaveFI(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Browse Save File",
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = FullFilePath + ".txt",
            };

            if (dlg.ShowDialog() == true)
            {


                try
                {
                    if (File.Exists(dlg.FileName))
                    {
                        File.Delete(dlg.FileName);

                    }
                    File.WriteAllText(dlg.FileName, Detections_Output.Text);
                }
                catch (Exception ex)
                {
                    // A place that can't be written, such as beside a file under Program Files,
                    // is reported instead of closing the window with the report unsaved.
                    MessageBox.Show(ex.Message, "Save failed");
                }
            }
        }

        private void SaveIcons(object sender, RoutedEventArgs e)
        {
            // Before any file has been chosen, the path passed here is empty.
            IconExtractor.ExtractIcons(FullFilePath);


        }
    }
}
