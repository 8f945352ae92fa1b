/*
 * A WPF window that keeps a list of controller hosts in an XML file shared by all users of the
 * machine and downloads a fixed log file from a chosen host over FTP. The constructor loads the
 * file into the tree view, creating an empty file on first run. Selecting a tree item fills the
 * host box and folder label and records HostName, which Update later uses to find the entry being
 * edited. Add, update and delete each reread the file, write it back and reload the tree.
 * PerformCheck gates add, update and download, and the file on disk is the only lasting state.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using ObdaVel.Helpers;

namespace ObdaVel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This resolves every alert and message text by key from the project's Resources.
        /// </summary>
        public ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Properties.Resources));

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The status label shows the running assembly's version prefixed with "v".
            status.Content = "v" + Assembly.GetExecutingAssembly().GetName().Version;
            // When the file is missing, this call only creates it and leaves the tree view without
            // an ItemsSource. The tree is first bound on a later load, for example after an add.
            LoadPrivibexConfigurationFile();
        }

        /// <summary>
        /// This is the host of the tree item last selected, set by GetPrivibexConfigurations. It
        /// stays null until an item is selected.
        /// </summary>
        private string hostName;

        /// <summary>
        /// hostName
        /// </summary>
        public string HostName
        {
            get => hostName;
            set => hostName = value;
        }

        /// <summary>
        /// The load method replaces this collection on every load instead of editing it in place.
        /// </summary>
        private ObservableCollection<string> treeviewSource;

        /// <summary>
        /// treeview source
        /// </summary>
        public ObservableCollection<String> TreeviewSource
        {
            get => treeviewSource;
            set => treeviewSource = value;
        }

        /// <summary>
        /// Perform some validations
        /// </summary>
        /// <returns></returns>
        private bool PerformCheck()
        {
            string strHost = ftp.Text + host.Text;
            if (string.IsNullOrEmpty(strHost) || strHost.Equals(Constants.FTP) || !strHost.Contains(Constants.FTP))
            {
                MessageBox.Show(ResourceManager.GetString("Alert_Host"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // The folder label starts out null, or as an empty string after a cancelled browse,
            // and both are rejected.
            if (downloadLocation.Content == null || string.IsNullOrEmpty(downloadLocation.Content.ToString()))
            {
                MessageBox.Show(ResourceManager.GetString("Alert_download"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add privibex Resource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddPrivibexResource(object sender, RoutedEventArgs e)
        {
            if (PerformCheck())
            {
                // Starting from an in-memory TaskList root when the file is missing lets the first
                // add succeed. The root name matches what CreatePrivibexConfigurationFile writes.
                XElement source;
                if (File.Exists(Constants.PrivibexResourceFile))
                {
                    source = XElement.Load(Constants.PrivibexResourceFile);
                }
                else
                {
                    source = new XElement(Constants.TaskList);
                }
                // This is an exact, case-sensitive match of the Host text against the host box.
                // Selecting Value.Any() gives true for a match with non-empty text. FirstOrDefault
                // gives false when nothing matches, so false means the entry can be added.
                bool duplicate = source.Elements(Constants.Resource).Where(hosts => (string)hosts.Element(Constants.Host) == (host.Text)).Select(hosts => hosts.Element(Constants.Host).Value.Any()).FirstOrDefault();
                if (!duplicate)
                {
                    // The stored host is the host box text only, without the scheme text, so the
                    // download later rebuilds the URL from the current scheme box.
                    source.Add(new XElement(Constants.Resource,
                        new XElement(Constants.Host, host.Text),
                        new XElement(Constants.DownloadLocationXML, downloadLocation.Content.ToString())));
                    source.Save(Constants.PrivibexResourceFile);
                    LoadPrivibexConfigurationFile();
                }
                else
                {

                    MessageBox.Show(ResourceManager.GetString("Duplicate_entry"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Load Privibex Configuration File
        /// </summary>
        private void LoadPrivibexConfigurationFile()
        {
            // First run: the call creates an empty file, and the tree is not populated.
            if (!File.Exists(Constants.PrivibexResourceFile))
            {
                CreatePrivibexConfigurationFile();
            }
            else
            {
                // A new collection is assigned on each load, so entries from earlier loads never
                // linger.
                if (TreeviewSource != null && TreeviewSource.Count > 0)
                {
                    TreeviewSource = null;
                }
                TreeviewSource = new ObservableCollection<string>();
                XmlDocument document = new XmlDocument();
                // With a null resolver, external resources such as DTDs referenced by the file are
                // not fetched while loading.
                document.XmlResolver = null;
                document.Load(Constants.PrivibexResourceFile);
                foreach (XmlNode node in document.SelectNodes("/" + Constants.TaskList + "/" + Constants.Resource))
                {
                    // The indexer returns the first child element named Host of this Resource.
                    string hostname = node[Constants.Host].InnerText;
                    TreeviewSource.Add(hostname);
                }
                treeView.ItemsSource = TreeviewSource;
            }
        }

        /// <summary>
        /// Create Privibex Configuration File
        /// </summary>
        private void CreatePrivibexConfigurationFile()
        {
            // This folder must match the one in Constants.PrivibexResourceFile, or the Save below
            // fails because the directory is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ObdaVel");
            // This writes a root with no entries, replacing any file already at that path.
            XDocument xml = new XDocument(
                new XElement(Constants.TaskList)
                );
            xml.Save(Constants.PrivibexResourceFile);
        }

        /// <summary>
        /// Update Configuration File
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdatePrivibexConfigurationFile(object sender, RoutedEventArgs e)
        {
            if (PerformCheck())
            {
                try
                {
                    // The duplicate check ignores the selected entry's own host. For example, with
                    // "A" selected, saving "A" again is allowed, but changing it to "B" when "B"
                    // already exists is refused.
                    XElement xElement = XElement.Load(Constants.PrivibexResourceFile);
                    // The new host text must not already exist in the file, except as the selected
                    // entry's own host. Renaming onto another entry's host is refused as a duplicate.
                    bool duplicate = xElement.Elements(Constants.Resource).Where(hosts => (string)hosts.Element(Constants.Host) == (host.Text) && (string)hosts.Element(Constants.Host) != this.HostName).Select(hosts => hosts.Element(Constants.Host).Value.Any()).FirstOrDefault();
                    if (!duplicate)
                    {
                        XDocument document = XDocument.Load(Constants.PrivibexResourceFile);
                        // If nothing was ever selected, HostName is null, no entry matches, and
                        // the "No_entry" alert is shown.
                        if (document.Descendants(Constants.TaskList).DescendantsAndSelf(Constants.Resource).Any(datatoUpdate => datatoUpdate.Element(Constants.Host).Value == this.HostName))
                        {
                            // This updates every entry whose host equals HostName, which is
                            // normally one because adds reject duplicates.
                            foreach (var el in document.Descendants(Constants.TaskList).Descendants(Constants.Resource).Where(datatoUpdate => datatoUpdate.Element(Constants.Host).Value == this.HostName))
                            {
                                el.Element(Constants.Host).SetValue(host.Text);
                                el.Element(Constants.DownloadLocationXML).SetValue(downloadLocation.Content.ToString());
                            }
                            document.Save(Constants.PrivibexResourceFile);
                            MessageBox.Show(ResourceManager.GetString("Update_Success_msg"), ResourceManager.GetString("Update_Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                            LoadPrivibexConfigurationFile();
                        }
                        else
                        {
                            MessageBox.Show(ResourceManager.GetString("No_entry"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                    else
                    {
                        MessageBox.Show(ResourceManager.GetString("Duplicate_entry"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                catch (Exception)
                {
                    // A missing or malformed file, or an entry lacking a Host or DownloadLocation
                    // element, ends up here as a general update failure.
                    MessageBox.Show(ResourceManager.GetString("Update_Fail_msg"), ResourceManager.GetString("Update_Fail"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Abort Task
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AbortTask(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer closes the application's main window; No leaves everything
            // unchanged.
            if (MessageBox.Show(ResourceManager.GetString("Confirmation_msg"), ResourceManager.GetString("Confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Question).Equals(MessageBoxResult.Yes))
            {
                System.Windows.Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Browse File Location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseFileLocation(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                downloadLocation.Content = fbd.SelectedPath;
            }
            else if (downloadLocation.Content == null)
            {
                downloadLocation.Content = string.Empty;
            }
        }

        /// <summary>
        /// Download Logs from the Controller
        /// </summary>
        private void DownloadLogsfromController(object sender, RoutedEventArgs e)
        {
            if (PerformCheck())
            {
                // The URL is the scheme text, the host text and the fixed remote path joined
                // together. The last argument is passed as an empty string.
                string strStatus = FTPFileDownloader.DownloadFileViaFTP(ftp.Text + host.Text + Constants.FileName, Constants.UserName, Constants.Pwd, downloadLocation.Content.ToString(), "");
                // Any returned text other than the localized success string is shown to the user
                // as the error message.
                if (!(strStatus.Equals(ResourceManager.GetString("Success"))))
                {
                    MessageBox.Show(strStatus, ResourceManager.GetString("Fail"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageBox.Show(ResourceManager.GetString("Success_Msg"), ResourceManager.GetString("Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// GetPrivibexConfigurations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPrivibexConfigurations(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Replacing the tree's source can change the selection to nothing. A null NewValue
                // then throws here, the catch swallows it, and HostName keeps its previous value.
                HostName = e.NewValue.ToString();
                XDocument doc = XDocument.Load(Constants.PrivibexResourceFile);
                var taskListObjects = from x in doc.Descendants(Constants.TaskList).Descendants(Constants.Resource)
                                      where x.Element(Constants.Host).Value == this.HostName
                                      select new
                                      {
                                          host = x.Element(Constants.Host).Value,
                                          downloadLocation = x.Element(Constants.DownloadLocationXML).Value
                                      };
                // If no entry matches, the host box and folder label keep their current contents.
                var resource = taskListObjects.FirstOrDefault();
                if (resource != null)
                {
                    host.Text = resource.host;
                    downloadLocation.Content = resource.downloadLocation;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Delete Privibex Resource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeletePrivibexResource(object sender, RoutedEventArgs e)
        {
            // Deletion matches the typed host text, not HostName, so editing the box before
            // deleting targets a different entry.
            if (!string.IsNullOrEmpty(host.Text))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(Constants.PrivibexResourceFile);
                // The list is built from every Resource element in the document, wherever it sits,
                // unlike the root-only XPath used when loading.
                XmlNodeList elementsByTagName = xmlDoc.GetElementsByTagName(Constants.Resource);
                try
                {
                    foreach (XmlNode xmlNode in elementsByTagName)
                    {
                        for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                        {
                            if (xmlNode.ChildNodes[i].Name.Equals(Constants.Host) && xmlNode.ChildNodes[i].InnerText.Equals(host.Text))
                            {
                                // Removing the parent removes the whole Resource entry, including
                                // its DownloadLocation.
                                xmlNode.ParentNode.RemoveChild(xmlNode);
                                xmlDoc.Save(Constants.PrivibexResourceFile);
                                LoadPrivibexConfigurationFile();
                                // The break ends only the scan of this entry's children. The outer
                                // loop continues over later entries, and any exception it raises
                                // is swallowed by the catch below.
                                break;

                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            else
            {
                MessageBox.Show(ResourceManager.GetString("Select_Host"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Validate Textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // A key passes when its virtual-key code, cast to a char, is a digit. For example,
            // Key.D5 has code 0x35, which is '5', so it passes. Numpad digits have codes 0x60 to
            // 0x69, which are not digit characters, so they are blocked. Backspace, Shift, period,
            // Left, Right and Delete are also let through, while Space is always blocked. Every
            // other key, including Tab, is marked handled and swallowed.
            if ((!((char.IsDigit((char)KeyInterop.VirtualKeyFromKey(e.Key))) || (e.Key == Key.Back)) || (e.Key == Key.Space)) &&
                 (e.Key != Key.LeftShift) && (e.Key != Key.RightShift) && (e.Key != Key.OemPeriod) && (e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.Delete))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Validate Textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(string.IsNullOrEmpty(host.Text)))
            {
                // Non-empty host text must parse as an IP address. Otherwise an alert is shown and
                // focus is returned to the host box, keeping the user there until the text is
                // valid or cleared.
                if (!IPAddress.TryParse(host.Text, out _))
                {
                    MessageBox.Show(ResourceManager.GetString("ValidIP"), ResourceManager.GetString("Alert"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    host.Focus();
                }
            }
        }
    }
}
