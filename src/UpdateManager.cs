/*
 * Lists update packages in a dialog and drives installing one. Choosing a package folder copies
 * its manifest and the files the manifest names into the system inbox, asks the controller to
 * pre-check them, then reads the inbox's summary XML and opens an UpdateInstaller window. The slow
 * steps run on background threads that only set bool fields. A one-second Windows Forms timer
 * polls those fields on the UI thread and closes the progress window, whose Closed handler then
 * updates the list or shows the summary. The "/hd0a" row is handled as the system inbox itself: it
 * can be deleted, or opened straight into the summary.
 */
using System.IO;
using DRAVEVIO.Robotics.Dcl;
using System.Xml;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Dialog with one row per UpdatePackageInfo; the rows appear once Init has been given the
    /// package list, and the Action button acts on the selected row.
    /// </summary>
    public class UpdateManager : GTPUMasterDialog_Input1
    {
        /// <summary>
        /// Created once; it is added to or removed from the menu as the selection moves onto or off
        /// the "/hd0a" row.
        /// </summary>
        DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miDelete;
        /// <summary>
        /// StartTimer replaces this field and DisableTimer clears it.
        /// </summary>
        System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Rows are built from this list; it is the same reference passed to Init, so removals here
        /// also change the caller's list.
        /// </summary>
        List<UpdatePackageInfo> _lstPackageInfo;
        DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lstView;
        /// <summary>
        /// Filled anew by each GetUpdateSummary call and handed to the UpdateInstaller.
        /// </summary>
        UpdateSummaryInfo _updateReport;
        TpsCtrlMessageFrm _replaceWnd;
        TpsCtrlProgressWnd _prgWnd;
        UpdateInstaller _smryWnd;
        /// <summary>
        /// These flags are written by the background threads and read on the UI thread by
        /// OnTimerTick and _prgWnd_Closed, which clear them once acted on; _deleteInbox goes the
        /// other way: the UI sets it before starting ValidatePackage, which clears it after a
        /// successful delete.
        /// </summary>
        private bool _isInboxDeleted;
        private bool _precheckDone;
        private bool _deleteInbox;
        private bool _preCheckError;
        private bool _deleteError;

        /// <summary>
        /// Any exception while building the dialog is passed to ExceptionHelp rather than thrown,
        /// so the constructor still returns an instance.
        /// </summary>
        public UpdateManager()
        {
            try
            {
                // Must run first because it creates _lstView, which the call below sets a name on;
                // in the other order that access would throw and be swallowed by the catch.
                this.InitializeComponent();
                _lstPackageInfo = new List<UpdatePackageInfo>();
                ABBinit();
                this.Name = "UpdatePackageWnd";
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "TpsCtrlUpdatePackages", e);
            }
        }

        /// <summary>
        /// Disposes the child windows and timer it created, drops the report and package list, and
        /// clears the flags.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check makes a second Dispose call do nothing, base.Dispose
                // included.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_lstView != null)
                        {
                            _lstView.Dispose();
                            _lstView = null;
                        }

                        if (_smryWnd != null)
                        {
                            _smryWnd.Dispose();
                            _smryWnd = null;
                        }

                        if (_prgWnd != null)
                        {
                            _prgWnd.Dispose();
                            _prgWnd = null;
                        }

                        if (_replaceWnd != null)
                        {
                            _replaceWnd.Dispose();
                            _replaceWnd = null;
                        }

                        if (_updateReport != null)
                        {
                            _updateReport = null;
                        }

                        if (_lstPackageInfo != null)
                        {
                            _lstPackageInfo = null;
                        }

                        if (_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }

                        _isInboxDeleted = false;
                        _precheckDone = false;
                        _deleteInbox = false;
                        // Waiting is shared state on UpdateHelper rather than a field of this
                        // dialog, so it has to be reset explicitly.
                        UpdateHelper.Waiting = false;
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Initialize the View
        /// </summary>
        /// <param name="lst">list of update packages installed</param>
        internal void Init(List<UpdatePackageInfo> lst)
        {
            try
            {
                // The list reference is kept as given, not copied, so the removal of the "/hd0a"
                // entry in UpdateListView also changes the caller's list.
                _lstPackageInfo = lst;
                UpdateListView();
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "Init", e);
            }
        }

        /// <summary>
        /// Runs once per second on the UI thread while the timer is on and turns the flags left by
        /// the worker threads into UI actions; the first branch only stops the timer and closes the
        /// progress window, and _prgWnd_Closed, hooked to that window's Closed event, does the
        /// rest.
        /// </summary>
        private void OnTimerTick(Object sender, EventArgs e)
        {
            try
            {
                // ValidatePackage sets _preCheckError to the negation of _precheckDone, so one
                // pre-check run never triggers both this branch and the error branch below.
                if (_isInboxDeleted || _precheckDone)
                {
                    // The timer is stopped before closing, so a later tick cannot act on a flag
                    // that _prgWnd_Closed has not yet cleared.
                    DisableTimer();

                    _prgWnd.CloseMe();
                }

                // _preCheckError is set when the package could not be pre-checked or the inbox
                // pre-check throws an UpdateException. The error message is shown here on the UI
                // thread, and the buttons are enabled again because no summary window follows.
                if (_preCheckError)
                {
                    _preCheckError = false;
                    _prgWnd.CloseMe();
                    DisableTimer();

                    UpdateHelper.ShowErrorMessage(this, UpdateInboxOperation.PreCheck);
                    EnableButtons(true);
                }

                // A failed inbox delete leaves the entry in the list and gives the buttons back.
                if (_deleteError)
                {
                    _deleteError = false;
                    _prgWnd.CloseMe();
                    DisableTimer();
                    EnableButtons(true);
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnClick", ex);
            }
        }

        private void DisableTimer()
        {
            // Interlocked.Exchange takes the timer out and leaves null in one step, so a second
            // call finds null and does nothing instead of disposing the same timer twice.
            System.Windows.Forms.Timer timer = Interlocked.Exchange(ref _timer, null);
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Dispose();
            }
        }

        #region Events

        /// <summary>
        /// Offers the Delete menu item only while the "/hd0a" row is selected, and enables the
        /// Action button after any selection change, even one that leaves nothing selected.
        /// </summary>
        private void _list_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this._lstView.SelectedItem != null && this._lstView.SelectedItem.Text == "/hd0a")
                {
                    Menu.MenuItems.Add(_miDelete);
                }
                else
                {
                    Menu.MenuItems.Remove(_miDelete);
                }

                ActionItem.Enabled = true;
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_list_SelectedIndexChanged", ex);
            }
        }

        /// <summary>
        /// Only asks for confirmation; ShowDeleteMsgWnd, passed as the callback, starts the actual
        /// delete.
        /// </summary>
        private void _miDelete_Click(object sender, EventArgs e)
        {
            try
            {
                string msg = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_DELETE_CTRLPACKAGEMSGBOX");

                string headerText = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_DELETEUPDATE_PRGWNDHEADER");
                // The OK label comes from the same resource key that ShowDeleteMsgWnd compares
                // against, which is how it recognises the OK press.
                string[] buttons = { UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_OKBUTTON_TEXT"), UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_CANCELBUTTON_TEXT") };

                GTPUMessageBox.Show(this, ShowDeleteMsgWnd, msg, headerText, MessageBoxIcon.Exclamation, buttons);
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_miDelete_Click", ex);
            }
        }

        /// <summary>
        /// Acts only on _isInboxDeleted or _precheckDone; when the window is closed for an error,
        /// neither flag is set and nothing happens here.
        /// </summary>
        private void _prgWnd_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_isInboxDeleted)
                {
                    if (_prgWnd != null)
                    {
                        _prgWnd.Dispose();
                        _prgWnd = null;
                    }
                    // The list is copied to an array so the match can be removed from
                    // _lstPackageInfo during the loop; removing from a List<T> inside its own
                    // foreach makes the next step throw InvalidOperationException.
                    UpdatePackageInfo[] ar = new UpdatePackageInfo[_lstPackageInfo.Count];
                    _lstPackageInfo.CopyTo(ar);
                    foreach (UpdatePackageInfo pi in ar)
                    {
                        // Matches any location that contains "/hd0a", unlike the exact comparison
                        // in UpdateListView, and removes only the first match.
                        if (pi.Location.IndexOf("/hd0a") > -1)
                        {
                            _lstPackageInfo.Remove(pi);
                            break;
                        }
                    }
                    UpdateListView();
                    this.CancelItem.Enabled = true;
                    // The deleted row can no longer be selected, so the Delete item is taken off
                    // the menu without waiting for a selection change.
                    this.Menu.MenuItems.Remove(_miDelete);
                    _isInboxDeleted = false;
                }

                if (_precheckDone)
                {
                    // Cleared like _isInboxDeleted, so that a later close does not show it again.
                    _precheckDone = false;
                    ShowSummaryWindow(false);
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_prgWnd_Closed", ex);
            }
        }

        /// <summary>
        /// The buttons come back only when a row is still selected; otherwise they keep the state
        /// they had.
        /// </summary>
        private void _updateSummary_Closed(object sender, EventArgs e)
        {
            if (_lstView.SelectedItem != null)
            {
                EnableButtons(true);
            }
        }

        /// <summary>
        /// Action and Cancel are always switched together.
        /// </summary>
        private void EnableButtons(bool state)
        {
            ActionItem.Enabled = state;
            CancelItem.Enabled = state;
        }
        /// <summary>
        /// Starts an install for the selected row, whose text becomes
        /// UpdateHelper.UpdatePackageRootFolder. For a package folder, a non-empty inbox first asks
        /// whether it may be replaced, and any other inbox state goes straight to the background
        /// pre-check; the "/hd0a" row skips copying and pre-check and opens the summary already in
        /// the inbox.
        /// </summary>
        protected override void ActionItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                UpdateHelper.UpdatePackageRootFolder = _lstView.SelectedItem.Text;

                if (_lstView.SelectedItem.Text != "/hd0a")
                {
                    // Only SystemInboxNoEmpty asks first; any other state proceeds without
                    // deleting the inbox.
                    if (UpdateHelper.SystemInboxState == SystemInboxState.SystemInboxNoEmpty)
                    {
                        _replaceWnd = new TpsCtrlMessageFrm();
                        _replaceWnd.DRAVEVIOInit(UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_REPLACE_CTRLPACKAGEMSG"), true);

                        _replaceWnd.Text =
                            UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_TOPMOST_HEADERTEXT");
                        _replaceWnd.Closed += new EventHandler(_replaceWnd_Closed);
                        _replaceWnd.IsEventEnabled = true;
                        _replaceWnd.Icon = Icon;
                        _replaceWnd.ShowMe(this);
                    }
                    else
                    {
                        string msgText = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_PRECHECK_MSGDLGTEXT");
                        string msgHeader = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_PRECHECK_MSGDLGHEADERTEXT");
                        ShowProgressMessage(msgText, msgHeader);

                        // The timer is started and _deleteInbox set before the thread starts,
                        // because ValidatePackage reads the flag as soon as it runs and the timer
                        // must already be polling when it finishes.
                        StartTimer();
                        _deleteInbox = false;
                        Thread th = new Thread(new ThreadStart(ValidatePackage));
                        // A background thread does not keep the process alive once the foreground
                        // threads end.
                        th.IsBackground = true;
                        th.Start();
                    }
                }
                else
                {
                    ShowSummaryWindow(true);
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }


        protected override void CancelItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.CloseMe();
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
            }

        }

        /// <summary>
        /// OK runs the same pre-check as ActionItem_Click, but with _deleteInbox true so the worker
        /// deletes the current inbox first; any other result does nothing.
        /// </summary>
        private void _replaceWnd_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_replaceWnd.DialogResult == DialogResult.OK)
                {
                    string msgText = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_PRECHECK_MSGDLGTEXT");
                    string msgHeader = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_PRECHECK_MSGDLGHEADERTEXT");
                    ShowProgressMessage(msgText, msgHeader);

                    StartTimer();
                    _deleteInbox = true;
                    Thread th = new Thread(new ThreadStart(ValidatePackage));
                    th.IsBackground = true;
                    th.Start();
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_replaceWnd_Closed", ex);
            }
        }

        #endregion
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so OnTimerTick can touch controls
        /// directly; with the 1000 ms interval, a finished worker is noticed up to about a second
        /// later.
        /// </summary>
        private void StartTimer()
        {
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 1000;
            _timer.Tick += new EventHandler(OnTimerTick);

            _timer.Enabled = true;
        }

        /// <summary>
        /// Builds the menu, the buttons (Action stays off until the selection changes) and the
        /// details list. The three columns, 190 + 190 + 350 = 730 wide, hold location, type and
        /// name, in the same order that UpdateListView adds the item text and sub-items.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

                this.ActionItemEnabled = true;
                this.ActionItem.Enabled = false;

                this.CancelItemEnabled = true;
                this.CancelItem.Enabled = true;

                this._lstView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();

                this._lstView.Size = new Size(640, 225);

                this._lstView.View = System.Windows.Forms.View.Details;
                this._lstView.Enabled = true;
                this._lstView.ShowSelection = true;
                this._lstView.Scrollable = true;
                this._lstView.ShowNumberOfItems = true;
                this._lstView.SelectedIndexChanged += new EventHandler(_list_SelectedIndexChanged);


                DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader cHeader0 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
                cHeader0.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_COLHEAD0_TEXT");
                cHeader0.Width = 190;
                this._lstView.Columns.Add(cHeader0);

                DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader cHeader1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
                cHeader1.Text = UpdateHelper.ResourceManager.GetString("VIEWEXP_TXT_TYPECOLHEAD");
                cHeader1.Width = 190;
                this._lstView.Columns.Add(cHeader1);

                DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader cHeader2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
                cHeader2.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_COLHEAD1_TEXT");
                cHeader2.Width = 350;
                this._lstView.Columns.Add(cHeader2);

                this.MainPanel.Controls.Add(this._lstView);
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "InitializeComponent", e);
            }


        }

        /// <summary>
        /// Initialize the fram elements to default and linked to events
        /// </summary>
        private void ABBinit()
        {
            try
            {
                LabelAction.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_ACTION_LABELTEXT");
                LabelDescription.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_DESC_LABELTEXT");

                LabelItem.Visible = false;
                LabelItemType.Visible = false;


                ActionItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_ACTIONTEXT");
                CancelItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_CANCELTEXT");

                this.Text =
                    UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_TOPMOST_HEADERTEXT");

                // The Delete item is built here but not put on the menu;
                // _list_SelectedIndexChanged adds it when the "/hd0a" row is selected.
                _miDelete = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem(UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_BUTTONDELETE"));
                _miDelete.Enabled = true;
                _miDelete.Click += new EventHandler(_miDelete_Click);

                this._lstView.Name = "UpdatePackageInfo";
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ABBinit", e);
            }
        }

        /// <summary>
        /// Callback for the delete confirmation; any button other than OK ends here. On OK it shows
        /// progress, disables the buttons and starts DeleteInbox, whose outcome OnTimerTick picks
        /// up.
        /// </summary>
        private void ShowDeleteMsgWnd(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.ButtonText == UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_OKBUTTON_TEXT"))
                {
                    string msg = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_DELETE_UPDATEPACKTEXT");
                    string headerText = UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_DELETEUPDATE_PRGWNDHEADER");
                    ShowProgressMessage(msg, headerText);

                    EnableButtons(false);
                    StartTimer();
                    Thread th = new Thread(new ThreadStart(DeleteInbox));
                    th.IsBackground = true;
                    th.Start();
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ShowDeleteMsgWnd", ex);
            }
        }

        /// <summary>
        /// Runs on a background thread. _isInboxDeleted is set only after Wait returns without
        /// throwing, so a failed delete never removes the inbox entry from the list; it sets
        /// _deleteError instead.
        /// </summary>
        private void DeleteInbox()
        {
            try
            {
                UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.Delete);
                // Waiting is set after the request is issued and before Wait, and the finally
                // block clears it whether Wait returns or throws.
                UpdateHelper.Waiting = true;
                UpdateHelper.Wait();
                this._isInboxDeleted = true;
            }
            catch (UpdateException upEx)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "DeleteInbox", upEx);
                this._deleteError = true;
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "DeleteInbox", ex);
                this._deleteError = true;
            }
            finally
            {
                UpdateHelper.Waiting = false;
            }
        }

        /// <summary>
        /// Clears the view and rebuilds every row from _lstPackageInfo.
        /// </summary>
        private void UpdateListView()
        {
            try
            {
                // In any state but SystemInboxNoEmpty, the "/hd0a" entry is removed from the list
                // itself, not only from the view, so it stays gone on later rebuilds; the break
                // right after Remove keeps the foreach from stepping on after the list has
                // changed.
                if (UpdateHelper.SystemInboxState != SystemInboxState.SystemInboxNoEmpty)
                {
                    foreach (UpdatePackageInfo pi in _lstPackageInfo)
                    {
                        if (pi.Location == "/hd0a")
                        {
                            _lstPackageInfo.Remove(pi);
                            break;
                        }
                    }
                }
                _lstView.Items.Clear();
                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem it;
                foreach (UpdatePackageInfo pi in _lstPackageInfo)
                {
                    it = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(pi.Location);
                    it.SubItems.Add(pi.Type);
                    it.SubItems.Add(pi.Name);
                    _lstView.Items.Add(it);
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "UpdateListView", e);
            }
        }

        /// <summary>
        /// Each call disposes the previous progress window, makes a new one and hooks its Closed
        /// event to _prgWnd_Closed. The buttons stay disabled until the timer or a closed event
        /// enables them again.
        /// </summary>
        private void ShowProgressMessage(string message, string header)
        {
            // The old window is disposed before the field is replaced, so only one progress window
            // is held at a time.
            if (_prgWnd != null)
            {
                _prgWnd.Dispose();
            }
            _prgWnd = new TpsCtrlProgressWnd();
            _prgWnd.Init(message, header, false);
            _prgWnd.Enabled = true;
            _prgWnd.Closed += new EventHandler(_prgWnd_Closed);
            _prgWnd.ShowMe(this);
            this.EnableButtons(false);
        }

        /// <summary>
        /// Background worker behind the Action button. It may first delete the current inbox; then,
        /// if the inbox is in the SystemInboxNew state, it creates it, copies the manifest and
        /// pre-check files, and runs the controller pre-check. It reports only through
        /// _precheckDone and _preCheckError.
        /// </summary>
        private void ValidatePackage()
        {
            try
            {
                // Both result flags are cleared first, so values left by an earlier run are not
                // taken for this one.
                this._precheckDone = false;
                this._preCheckError = false;
                try
                {
                    if (this._deleteInbox)
                    {
                        UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.Delete);
                        UpdateHelper.Waiting = true;
                        UpdateHelper.Wait();
                        this._deleteInbox = false;
                    }
                }
                catch (UpdateException upEx)
                {
                    // A failed delete is only logged, and the run goes on with the inbox state as
                    // it now is.
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", upEx);
                }
                catch (Exception ex)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", ex);
                }
                finally
                {
                    UpdateHelper.Waiting = false;
                }

                // For any state other than SystemInboxNew, nothing is copied or checked, and the
                // run is marked done so the summary already in the inbox is shown.
                if (UpdateHelper.SystemInboxState == SystemInboxState.SystemInboxNew)
                {
                    try
                    {
                        // A failure to create the inbox is only logged; the send step below still
                        // runs and decides the result.
                        UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.CreateNew);
                    }
                    catch (UpdateException upEx)
                    {
                        DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", upEx);
                    }
                    catch (Exception ex)
                    {
                        DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnClick", ex);
                    }

                    string inboxPath = UpdateHelper.SystemInboxPath;
                    using (DRAVEVIO.Robotics.Dcl.FileSystem fs = new DRAVEVIO.Robotics.Dcl.FileSystem())
                    {
                        // The controller pre-check runs only when SendPreCheckFiles returns true;
                        // otherwise _precheckDone stays false.
                        if (SendPreCheckFiles(fs))
                        {
                            try
                            {
                                if (PreCheckFiles())
                                {
                                    this._precheckDone = true;
                                }
                            }
                            catch (SystemException sysEx)
                            {
                                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", sysEx);
                            }
                        }
                        // A package that could not be sent or pre-checked is reported as a failed
                        // pre-check.
                        this._preCheckError = !this._precheckDone;
                    }
                }
                else
                {
                    this._precheckDone = true;
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", e);
            }
        }

        /// <summary>
        /// Returns true only when the selected folder holds the manifest and the send for the last
        /// PreCheckFiles element read succeeded; a missing manifest, a manifest with no such
        /// element, or any exception gives false.
        /// </summary>
        private bool SendPreCheckFiles(DRAVEVIO.Robotics.Dcl.FileSystem fs)
        {
            bool flag = false;
            try
            {
                if (UpdateHelper.FileExists(fs, _lstView.SelectedItem.Text + "/" + UpdateHelper.UpdateManifest))
                {
                    UpdateHelper.CreateDirectory(UpdateHelper.LocalPath);

                    string manifestFileUriRemote = String.Format("{0}/{1}", _lstView.SelectedItem.Text, UpdateHelper.UpdateManifest);
                    string manifestFileUriLocal = String.Format("{0}/{1}", UpdateHelper.LocalPath, UpdateHelper.UpdateManifest);
                    // A local source is copied with File.Copy, overwriting an earlier local copy;
                    // otherwise the FileSystem fetches it from the remote path.
                    if (UpdateHelper.IsLocal(manifestFileUriRemote))
                    {
                        System.IO.File.Copy(manifestFileUriRemote, manifestFileUriLocal, true);
                    }
                    else
                    {
                        fs.GetFileUsingPath(manifestFileUriRemote, manifestFileUriLocal);
                    }
                    using (XmlReader mReader = XmlReader.Create(manifestFileUriLocal))
                    {
                        while (mReader.Read())
                        {
                            // ReadToFollowing jumps to the next PreCheckFiles element after the
                            // reader's position; each one found triggers its own copy and send,
                            // and flag keeps the result of the last.
                            if (mReader.ReadToFollowing("PreCheckFiles"))
                            {
                                string values = mReader.ReadString();
                                // The text is split on ';' and every '*' is removed, so
                                // "*.cfg;*.xml" becomes ".cfg" and ".xml", which
                                // SendFilesToController matches as substrings of file names; an
                                // empty piece, such as one after a trailing ';', stays "", and
                                // IndexOf("") returns 0, so it matches every file.
                                string[] ar = values.Split(';');
                                for (int i = 0; i < ar.Length; i++)
                                {
                                    if (ar[i].IndexOf('*') > -1)
                                    {
                                        ar[i] = ar[i].Replace("*", "");
                                    }
                                }
                                // The manifest is placed in the system inbox next to the files it
                                // lists.
                                fs.CopyFile(manifestFileUriRemote, string.Format("{0}/{1}", UpdateHelper.SystemInboxPath, UpdateHelper.UpdateManifest));
                                flag = StartSendFilesToController(fs, _lstView.SelectedItem.Text, ar);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "SendPreCheckFiles", e);
            }
            return flag;
        }

        /// <summary>
        /// Starts the folder walk at level 1, the package root.
        /// </summary>
        private bool StartSendFilesToController(DRAVEVIO.Robotics.Dcl.FileSystem fs, string path, string[] filesformat)
        {
            return SendFilesToController(fs, path, filesformat, 1);
        }

        /// <summary>
        /// Copies matching files from path and its subfolders into the system inbox, flattened,
        /// because the target uses only the file name. With a MaxFileSearchLevel of 3, level 1 is
        /// the root and levels 2 and 3 are its subfolders and their subfolders; folders found at
        /// level 3 are not entered, since 3 &lt; 3 is false.
        /// </summary>
        private bool SendFilesToController(DRAVEVIO.Robotics.Dcl.FileSystem fs, string path, string[] filesformat, int level)
        {
            bool flag = false;
            try
            {
                fs.CurrentDirectory = path;
                DclFileInfo[] fis;
                // An empty filter lists the whole directory, and the Directory bit in Attributes
                // tells folders from files.
                fs.GetFiles(string.Empty, out fis);
                foreach (DclFileInfo fi in fis)
                {
                    if ((fi.Attributes & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory)
                    {
                        if (Array.Exists(filesformat, f => fi.Name.IndexOf(f) > -1))
                        {
                            fs.CopyFile(fi.FullName, UpdateHelper.SystemInboxPath + "/" + fi.Name);
                        }
                    }
                    else
                    {
                        if (level < UpdateHelper.MaxFileSearchLevel)
                        {
                            // The nested call's result is not used; a failure in a subfolder is
                            // logged there and does not make this level return false.
                            SendFilesToController(fs, fi.Path + "/" + fi.Name, filesformat, level + 1);
                        }
                    }
                }
                // Reached only when the listing and every copy at this level succeeded.
                flag = true;
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "SendFilesToController", e);
            }
            return flag;
        }

        /// <summary>
        /// Asks the controller to pre-check the files now in the inbox and blocks in Wait. An
        /// UpdateException sets _preCheckError at once; any other exception only returns false,
        /// which ValidatePackage also reports as a pre-check error.
        /// </summary>
        private bool PreCheckFiles()
        {
            bool flag = false;
            try
            {
                UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.PreCheckFiles);
                UpdateHelper.Waiting = true;
                UpdateHelper.Wait();
                flag = true;
            }
            catch (UpdateException upEx)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ValidatePackage", upEx);
                this._preCheckError = true;
            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "PreCheckFiles", e);
            }
            finally
            {
                UpdateHelper.Waiting = false;
            }
            return flag;
        }

        /// <summary>
        /// inbox is true only when called for the "/hd0a" row and is passed on to
        /// UpdateInstaller.Init; the result is one of three outcomes: up to date, installer window,
        /// or file-not-found message.
        /// </summary>
        private void ShowSummaryWindow(bool inbox)
        {
            try
            {
                if (GetUpdateSummary())
                {
                    // Either RequiresUpdate being false or an empty product list counts as up to
                    // date: the user is told, the buttons return, the inbox is deleted and waited
                    // on here on the UI thread, and the list is rebuilt, which drops the "/hd0a"
                    // row unless the inbox state is still SystemInboxNoEmpty.
                    if (!_updateReport.RequiresUpdate || _updateReport.ProductInfo.Count == 0)
                    {
                        GTPUMessageBox.Show(this, null, UpdateHelper.ResourceManager.GetString("VIEWUPDATE_PRODUCTS_UPTODATETEXT"),
                            UpdateHelper.ResourceManager.GetString("VIEWUPDATE_UPDATEPRGWND_TEXT"), MessageBoxIcon.Warning, MessageBoxButtons.OK);

                        EnableButtons(true);
                        UpdateHelper.InvokeInboxOperation(UpdateInboxOperation.Delete);
                        UpdateHelper.Waiting = true;
                        UpdateHelper.Wait();
                        UpdateHelper.Waiting = false;

                        UpdateListView();
                    }
                    else
                    {
                        // Otherwise the installer window gets the parsed report, and
                        // _updateSummary_Closed gives the buttons back when it closes.
                        _smryWnd = new UpdateInstaller();
                        _smryWnd.Text =
                            UpdateHelper.ResourceManager.GetString("VIEWUPDATEPACK_TOPMOST_HEADERTEXT");
                        _smryWnd.Closed += new EventHandler(_updateSummary_Closed);
                        _smryWnd.Init(_updateReport, inbox);
                        _smryWnd.ShowMe(this);
                    }
                }
                else
                {
                    // Reached when the summary file is absent from the inbox or could not be
                    // fetched or parsed.
                    GTPUMessageBox.Show(this, null, UpdateHelper.ResourceManager.GetString("VIEWCPSP_TXT_E_FILE_NOT_FOUND"),
                           UpdateHelper.ResourceManager.GetString("VIEWUPDATE_UPDATEPRGWND_TEXT"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    EnableButtons(true);
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ShowSummaryWindow", ex);
            }
        }

        /// <summary>
        /// Copies the summary XML from the system inbox to UpdateHelper.LocalPath and parses it
        /// into a fresh _updateReport. Returns true only when the file existed and was read without
        /// an exception; when the file is absent, the report's ProductInfo list is never created.
        /// </summary>
        private bool GetUpdateSummary()
        {
            bool ok = false;
            try
            {
                _updateReport = new UpdateSummaryInfo();
                string inboxSummary = UpdateHelper.SystemInboxPath;
                using (DRAVEVIO.Robotics.Dcl.FileSystem fs = new DRAVEVIO.Robotics.Dcl.FileSystem())
                {
                    fs.CurrentDirectory = inboxSummary;

                    string systemInboxUri = String.Format("{0}/{1}", inboxSummary, UpdateHelper.UpdateSummaryXml);
                    string targetUri = String.Format("{0}/{1}", UpdateHelper.LocalPath, UpdateHelper.UpdateSummaryXml);
                    if (fs.FileExists(systemInboxUri))
                    {
                        UpdateHelper.CreateDirectory(UpdateHelper.LocalPath);
                        fs.GetFileUsingPath(systemInboxUri, targetUri);
                        _updateReport.ProductInfo = new List<ProductInfo>();

                        using (XmlReader uReader = XmlReader.Create(targetUri))
                        {
                            // Elements are matched by name wherever they sit: each Product adds
                            // one entry, and a repeated UpdatePackage, Backup or Products element
                            // overwrites the earlier values.
                            while (uReader.Read())
                            {
                                if (uReader.NodeType == XmlNodeType.Element)
                                {
                                    if (uReader.Name == "UpdatePackage")
                                    {
                                        _updateReport.PackageName =
                                            XmlAttributeReader.ReadAttributeValue(uReader, "name");
                                    }
                                    else if (uReader.Name == "Backup")
                                    {
                                        // The comparison with "YES" is exact, so any other value,
                                        // "yes" included, gives false.
                                        _updateReport.RequestRestore = XmlAttributeReader.ReadAttributeValue(uReader, "restore") == "YES";
                                        _updateReport.BackupMode =
                                            XmlAttributeReader.ReadAttributeValue(uReader, "mode");
                                        _updateReport.BackupPath =
                                            XmlAttributeReader.ReadAttributeValue(uReader, "path");
                                    }
                                    else if (uReader.Name == "Product")
                                    {
                                        ProductInfo pi = new ProductInfo()
                                        {
                                            ID = XmlAttributeReader.ReadAttributeValue(uReader, "id"),
                                            Name = XmlAttributeReader.ReadAttributeValue(uReader, "name"),
                                            CurrentVersion = XmlAttributeReader.ReadAttributeValue(uReader, "currentVersion"),
                                            NewVersion = XmlAttributeReader.ReadAttributeValue(uReader, "newVersion"),
                                            FileName = XmlAttributeReader.ReadAttributeValue(uReader, "file")
                                        };

                                        _updateReport.ProductInfo.Add(pi);
                                    }
                                    else if (uReader.Name == "Products" && uReader.HasAttributes)
                                    {
                                        // A Products element without attributes leaves
                                        // RequiresUpdate as the new UpdateSummaryInfo set it. For
                                        // example, <Products updateRequired="YES"> with two
                                        // Product elements gives RequiresUpdate true and a count
                                        // of 2, so ShowSummaryWindow opens the installer.
                                        _updateReport.RequiresUpdate =
                                            XmlAttributeReader.ReadAttributeValue(uReader, "updateRequired") == "YES";
                                    }
                                }
                            }
                        }
                        ok = true;
                    }
                }


            }
            catch (Exception e)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "GetUpdateSummary", e);
            }
            return ok;
        }
    }
}
