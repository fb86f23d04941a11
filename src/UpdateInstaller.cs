/*
 * Dialog that lists the products of an update summary and takes the operator through copying the
 * package into the controller's system inbox and applying it. Init supplies the summary and
 * whether the package is already in the inbox; Action then either asks at once whether to update
 * now, or first copies the files. The long steps run on background threads that only set
 * _copyFinished or _updateDone, and a two-second UI timer watches those flags and closes the
 * progress window, whose Closed handler moves on. The full chain is copy, completion message,
 * apply-now question, backup notice, apply, and finally the menu items enabled again.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
    using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
    using Timer = System.Windows.Forms.Timer;

    public class UpdateInstaller : GTPUMasterDialog_Input1
    {
        #region DRAVEVIO Declarations

        ListView _list;

        Timer _timer;

        /// <summary>
        /// Static, so all dialog instances share one list: the static DirSearch adds found package
        /// folders to it and CopyFilesToController clears it before each copy.
        /// </summary>
        static List<string> _paths;

        TpsCtrlMessageFrm _copyFilesWnd;
        TpsCtrlMessageFrm _backUpDlg;

        UpdateSummaryInfo _smry;

        TpsCtrlProgressWnd _prgWnd;

        /// <summary>
        /// Set by Init; true means the package is already in the system inbox, so Action skips the
        /// copy.
        /// </summary>
        bool _systemInboxSelected;
        /// <summary>
        /// These two flags are written by the copy or apply thread and read by _timer_Tick on the
        /// UI thread; prgWnd_Closed clears whichever one it acts on.
        /// </summary>
        bool _copyFinished;

        bool _updateDone;

        #endregion

        public UpdateInstaller()
        {
            try
            {
                InitializeComponent();
                // Each new dialog starts a fresh shared list, which also replaces one an earlier
                // Dispose set to null.
                _paths = new List<string>();
                ABBinit();
                Name = "UpdateSmyWnd";
            }
            catch (Exception e)
            {
                this.HandleException("TpsCtrlUpdateSummary", e);
            }
        }
        #region Dispose

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {

                    if (disposing)
                    {

                        if (_list != null)
                        {
                            _list.Dispose();
                            _list = null;
                        }

                        if (_paths != null)
                        {
                            _paths = null;
                        }

                        if (_copyFilesWnd != null)
                        {
                            _copyFilesWnd = null;
                        }

                        if (_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }

                        if (_backUpDlg != null)
                        {
                            _backUpDlg = null;
                        }

                        if (_smry != null)
                        {
                            _smry = null;
                        }

                        if (_prgWnd != null)
                        {
                            _prgWnd = null;
                        }

                        _systemInboxSelected = false;
                        _copyFinished = false;
                        _updateDone = false;
                        // Clearing Waiting stops a running UpdateHelper.Wait loop on the apply
                        // thread after its current sleep, so a disposed dialog does not leave it
                        // polling the inbox.
                        UpdateHelper.Waiting = false;

                    }


                    base.Dispose(disposing);
                }
            }
            catch (Exception e)

            {
                this.HandleException("Dispose", e);
            }

        }
        #endregion

        #region DRAVEVIO Functions

        /// <summary>
        /// Builds the Action and Cancel menu and a details list with three columns that
        /// UpdateProductsSummary fills with name, current and new version; the widths 260 + 170 +
        /// 170 = 600 fit inside the 640-wide list.
        /// </summary>
        void InitializeComponent()
        {
            try
            {
                this.Menu = new MainMenu();
                ActionItemEnabled = true;
                ActionItem.Enabled = true;
                CancelItemEnabled = true;
                CancelItem.Enabled = true;
                ActionItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_ACTIONTEXT");
                CancelItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_CANCELTEXT");

                _list = new ListView();
                _list.Size = new Size(640, 225);
                _list.View = View.Details;
                _list.Enabled = true;
                _list.ShowSelection = false;
                _list.Scrollable = true;
                _list.ShowNumberOfItems = true;

                ColumnHeader col0 = new ColumnHeader();
                col0.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COLHEAD0_TEXT");
                col0.Width = 260;
                _list.Columns.Add(col0);

                ColumnHeader col1 = new ColumnHeader();
                col1.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COLHEAD1_TEXT");
                col1.Width = 170;
                _list.Columns.Add(col1);

                ColumnHeader col2 = new ColumnHeader();
                col2.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COLHEAD2_TEXT");
                col2.Width = 170;
                _list.Columns.Add(col2);

                MainPanel.Controls.Add(_list);
            }
            catch (Exception e)
            {
                this.HandleException("InitializeComponent", e);
            }
        }
        /// <summary>
        /// Sets the summary texts and hides the item labels this dialog leaves empty.
        /// </summary>
        void ABBinit()
        {
            try
            {
                LabelAction.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_SUMMARY_ACTIONTEXT");
                LabelDescription.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_SUMMARY_DESC");
                LabelItem.Visible = false;
                LabelItemType.Visible = false;
                _list.Name = "ProdUpdateSmry";
            }
            catch (Exception e)
            {
                this.HandleException("ABBinit", e);
            }

        }

        /// <summary>
        /// Runs on the background thread started by _backUpDlg_Closed. Only a package already in
        /// the inbox is applied, and after ApplyUpdate is invoked the thread blocks in
        /// UpdateHelper.Wait until the controller stops reporting the inbox busy. The finally block
        /// sets _updateDone in every case, so the timer closes the progress window even when
        /// nothing was applied or the call failed.
        /// </summary>
        void ApplyUpdates()
        {
            try
            {
                if (UpdateHelper.SystemInboxState == SystemInboxState.contains_package)
                {
                    UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.ApplyUpdate);
                    UpdateHelper.Waiting = true;
                    UpdateHelper.Wait();
                }
            }
            catch (UpdateException e)
            {
                // The exception carries the failed operation, so the error box shows the text for
                // ApplyUpdate.
                this.HandleException("ApplyUpdates", e);
                UpdateHelper.ShowErrorMessage(this, e.InboxOperationType);
            }

            catch (Exception e)
            {
                this.HandleException("StartUpdate", e);
            }
            finally
            {
                UpdateHelper.Waiting = false;
                _updateDone = true;
            }
        }

        /// <summary>
        /// Rebuilds the list with one row per product, name first and then current and new version
        /// as sub-items; a null summary or product list throws here and reaches Init's handlers.
        /// </summary>
        void UpdateProductsSummary()
        {
            _list.Items.Clear();
            Windows.Forms.ListViewItem itm;

            foreach (ProductInfo info in _smry.ProductInfo)
            {
                itm = new Windows.Forms.ListViewItem(info.Name);
                itm.SubItems.Add(info.CurrentVersion);
                itm.SubItems.Add(info.NewVersion);
                _list.Items.Add(itm);
            }
        }
        /// <summary>
        /// The answer goes to ShowBackupMessage, which acts only on the Yes button text; any other
        /// answer gives the menu items back.
        /// </summary>
        void CheckIfApplyUdpateNow()
        {
            try
            {
                // ShowBackupMessage compares the clicked text with this same Yes resource string,
                // so both reads need to return the same text.
                MessageBoxEventHandler mbeh = new MessageBoxEventHandler(ShowBackupMessage);
                string text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_NOWLATERTEXT");
                string header = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_NOWLATERHEADER");
                string[] buttons = new string[] { UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_BUTTONYES"), UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_BUTTONNO") };
                GTPUMessageBox.Show(this, mbeh, text, header, MessageBoxIcon.Warning, buttons);
            }
            catch (Exception e)
            {
                this.HandleException("CheckIfApplyUdpateNow", e);
            }

        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so _timer_Tick can close the progress
        /// window directly; each copy or apply run gets a new timer that checks the flags every
        /// 2000 ms.
        /// </summary>
        void StartTimer()
        {
            _timer = new Timer();
            _timer.Interval = 2000;
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Enabled = true;
        }

        /// <summary>
        /// Both menu items stay disabled until prgWnd_Closed, _copyFilesWnd_Closed or the apply and
        /// backup answers enable them again, which blocks a second copy or update from starting
        /// while one runs.
        /// </summary>
        void ShowProgressMessage(string message, string header, bool state)
        {
            // A new progress window for each run; its Closed event leads to the next step through
            // prgWnd_Closed.
            _prgWnd = new TpsCtrlProgressWnd();
            _prgWnd.Init(message, header, state);

            _prgWnd.Enabled = true;
            _prgWnd.Closed += new EventHandler(prgWnd_Closed);
            _prgWnd.ShowMe(this);

            ActionItem.Enabled = false;
            CancelItem.Enabled = false;
        }
        /// <summary>
        /// Runs on a background thread and copies only into an empty inbox. In any other state, or
        /// when the copy fails, _copyFinished stays false and _updateDone is set instead, so the
        /// timer closes the progress window and prgWnd_Closed gives the menu items back.
        /// </summary>
        void CopyFilesToController()
        {
            try
            {
                if (UpdateHelper.SystemInboxState == SystemInboxState.empty)
                {
                    string path = UpdateHelper.SystemInboxPath;
                    try
                    {
                        // Cleared so folders found by an earlier copy, from this or another
                        // dialog, are not sent again.
                        _paths.Clear();

                        using (FileSystem fs = new FileSystem())
                        {
                            // The manifest goes into the inbox before any product folder.
                            string src = string.Format("{0}/{1}", UpdateHelper.UpdatePackageRootFolder, UpdateHelper.UpdateManifest);
                            fs.CopyFile(src, string.Format("{0}/{1}", UpdateHelper.SystemInboxPath, UpdateHelper.UpdateManifest));

                            foreach (ProductInfo pi in _smry.ProductInfo)
                            {
                                // DirSearch moves CurrentDirectory into subfolders as it descends,
                                // so each product search starts again from the package root.
                                fs.CurrentDirectory = UpdateHelper.UpdatePackageRootFolder;
                                GetPaths(fs, pi.FileName);
                            }

                            // The inbox is told to take the package only after every folder
                            // copied; because InvokeInboxOperation returns true or throws,
                            // _copyFinished becomes true only on success.
                            if (SendUpdatePackageFiles(fs, _paths))
                            {
                                _copyFinished = UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.CopyPackageFiles);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.HandleException("CopyFilesToController", e);

                    }
                }
            }
            catch (Exception e)
            {
                this.HandleException("CopyFilesToController", e);

            }
            finally
            {
                if (!_copyFinished)
                {
                    _updateDone = true;
                }
            }
        }

        /// <summary>
        /// Searches the current directory of fs, which the caller sets to the package root,
        /// counting it as level 1.
        /// </summary>
        public static void GetPaths(FileSystem fs, string filename)
        {
            try
            {
                DirSearch(fs, filename, 1);
            }
            catch (Exception e)
            {
                //log the exception
                ExceptionHelp.HandleException("[TpsCtrlUpdateSummary]", "GetPaths", e);
            }
        }
        /// <summary>
        /// Depth-first search of fs.CurrentDirectory for an entry named filename. Subfolders are
        /// entered only while level is below MaxFileSearchLevel: with the limit 4, folders at
        /// levels 1 to 4 are searched but subfolders found at level 4 are not. On a match the
        /// entry's Path with the package root text removed is added to _paths, e.g. root R and Path
        /// R/a/b give /a/b, and the rest of that folder is skipped. An error is logged and ends
        /// only the search of the folder where it happened.
        /// </summary>
        public static void DirSearch(FileSystem fs, string filename, int level)
        {
            try
            {
                DclFileInfo[] files;
                fs.GetFiles(string.Empty, out files);
                foreach (DclFileInfo info in files)
                {
                    if ((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        if (level < UpdateHelper.MaxFileSearchLevel)
                        {
                            fs.CurrentDirectory = info.FullName;
                            DirSearch(fs, filename, level + 1);
                        }
                    }
                    else
                    {
                        if (info.Name == filename)
                        {
                            _paths.Add(info.Path.Replace(UpdateHelper.UpdatePackageRootFolder, string.Empty));
                            break;
                        }
                        else //skip
                            continue;
                    }
                }


            }
            catch (Exception e)
            {
                //log the exception
                ExceptionHelp.HandleException("[TpsCtrlUpdateSummary]", "DirSearch", e);
            }
        }
        /// <summary>
        /// Copies each relative folder from the package root to the same relative place in the
        /// system inbox, creating missing inbox folders first through CreateFolderStructure.
        /// Returns true only when the loop finishes; the first exception from a copy stops the
        /// remaining copies and returns false.
        /// </summary>
        bool SendUpdatePackageFiles(FileSystem fs, List<string> paths)
        {
            bool status = false;
            try
            {
                string src;
                string dest;
                foreach (string rel in paths)
                {
                    if (!fs.DirectoryExists(rel))
                    {
                        UpdateHelper.CreateFolderStructure(fs, rel);
                    }
                    src = string.Format("{0}/{1}", UpdateHelper.UpdatePackageRootFolder, rel);
                    dest = string.Format("{0}/{1}", UpdateHelper.SystemInboxPath, rel);
                    fs.CopyDirectory(src, dest);
                }
                status = true;
            }
            catch (Exception e)
            {
                this.HandleException("SendUpdatePackageFiles", e);
            }
            return status;
        }

        void ShowBackupMessage(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.ButtonText == UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_BUTTONYES"))
                {
                    _backUpDlg = new TpsCtrlMessageFrm();
                    // A period directly after {0} or {1} is removed before formatting, e.g. "at
                    // {0}." becomes "at {0}"; {0} receives the backup path and {1} one of two
                    // restore texts chosen by RequestRestore.
                    string template = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BACKUP_MSGTEXT").Replace("{0}.", "{0}").Replace("{1}.", "{1}");
                    _backUpDlg.DRAVEVIOInit(string.Format(template, _smry.BackupPath, _smry.RequestRestore ? UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BACKUPRESTOREDONEAUTO_MSGTEXT") : UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BACKUP_NORESTOREAUTO_MSGTEXT")), true);
                    _backUpDlg.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_TOPMOST_HEADERTEXT");
                    _backUpDlg.Icon = this.Icon;

                    // Its Closed handler decides whether the update starts.
                    _backUpDlg.Closed += new EventHandler(_backUpDlg_Closed);
                    _backUpDlg.ShowMe(this);
                }
                else
                {
                    ActionItem.Enabled = true;
                    CancelItem.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                this.HandleException("ShowBackupMessage", ex);
            }
        }

        /// <summary>
        /// Needs to run before Action is clicked, since the copy and message steps read the stored
        /// summary; failures are passed on through ReThrowException and GenerateException instead
        /// of being handled here.
        /// </summary>
        internal void Init(UpdateSummaryInfo summary, bool inbox)
        {
            try
            {
                _smry = summary;
                UpdateProductsSummary();
                _systemInboxSelected = inbox;
            }
            catch (GeneralException gEx)
            {
                this.ReThrowException("Init", gEx);
            }
            catch (Exception e)
            {
                this.GenerateException("Init", e);
            }
        }

        #endregion



        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                // With the package already in the inbox, the copy is skipped and the apply-now
                // question comes first.
                if (_systemInboxSelected)
                {
                    CheckIfApplyUdpateNow();
                }
                else
                {
                    string text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COPYFILES_TEXT");
                    string header = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COPYFILES_HEADERTEXT");
                    // The progress window disables both menu items, the timer watches the flags,
                    // and the copy runs on a background thread so the UI thread stays free to
                    // process the timer ticks.
                    ShowProgressMessage(text, header, false);
                    StartTimer();
                    Thread thread = new Thread(CopyFilesToController);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (GeneralException gEx)
            {
                this.ReThrowException("ActionItem_Click", gEx);
            }
            catch (Exception ex)
            {
                this.GenerateException("ActionItem_Click", ex);
            }
        }
        void _timer_Tick(object sender, EventArgs e)
        {
            // Either flag ends the run: the timer is stopped, and closing the progress window
            // raises prgWnd_Closed, which picks the next step.
            if (_copyFinished || _updateDone)
            {
                _timer.Enabled = false;
                _timer = null;
                _prgWnd.CloseMe();
            }
        }

        /// <summary>
        /// Only OK starts the update; any other result gives both menu items back.
        /// </summary>
        void _backUpDlg_Closed(object sender, EventArgs e)
        {
            if (_backUpDlg.DialogResult == DialogResult.OK)
            {
                string text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_UPDATEINPRGSTEXT");
                string header = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PGRSWND_PLAESEWAITTEXT");
                ShowProgressMessage(text, header, true);
                StartTimer();
                // ApplyUpdates can block in UpdateHelper.Wait for a long time, so it runs off the
                // UI thread.
                Thread thread = new Thread(ApplyUpdates);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                ActionItem.Enabled = true;
                CancelItem.Enabled = true;
            }
        }

        void prgWnd_Closed(object sender, EventArgs e)
        {
            // A successful copy leads to the completion message, whose Closed handler offers the
            // update; the flag is cleared first so the next run starts with it false.
            if (_copyFinished)
            {
                _copyFinished = false;
                _copyFilesWnd = new TpsCtrlMessageFrm();
                _copyFilesWnd.DRAVEVIOInit(UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COPYFILES_COMPLETEDTEXT"), false);
                _copyFilesWnd.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_COPYFILES_COMPLETEDTEXT");
                _copyFilesWnd.Icon = this.Icon;
                _copyFilesWnd.Closed += new EventHandler(_copyFilesWnd_Closed);
                _copyFilesWnd.ShowMe(this);
            }
            else if (_updateDone)
            {
                // Reached after an apply or a failed copy; clearing the flag and enabling the
                // items readies the dialog for another Action.
                _updateDone = false;
                ActionItem.Enabled = true;
                CancelItem.Enabled = true;
            }
        }

        void _copyFilesWnd_Closed(object sender, EventArgs e)
        {
            // OK leads on to the apply-now question; any other result gives the menu items back.
            if (_copyFilesWnd.DialogResult == DialogResult.OK)
            {
                CheckIfApplyUdpateNow();
            }
            else
            {
                ActionItem.Enabled = true;
                CancelItem.Enabled = true;
            }
        }

        protected override void CancelItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Closes the dialog without copying or applying anything.
                CloseMe();
            }
            catch (Exception ex)
            {
                this.HandleException("CancelItem_Click", ex);
            }
        }
    }
}
