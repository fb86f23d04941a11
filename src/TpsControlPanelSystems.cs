/*
 * Control panel page that lists the controller's systems, lets the user activate (restart into) or
 * delete the selected one, and searches storage for update packages. Install must run first: it
 * creates the Controller, passes it and the resource manager to the static UpdateHelper, reads the
 * user's UAS grants, and initializes the SystemManager. When all three grants exist and the
 * controller is in Auto mode, Install starts SearchForUpdates on a background thread and shows a
 * progress window. A one-second timer polls _searchcompleted and closes that window, and the
 * window's Closed handler adds the Update menu item only when packages were found.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using System.Xml;
using System.IO;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
	/// Summary description for TpsControlPanelSystems.
	/// </summary>
	[TacAttribute(TacContainerType.DataModel)]
    [TacControlPanelInfoAttribute("VIEWCPL_TXT_SYSTEMS",
                                  "VIEWCPSYS_TXT_COMMENT",
                                  "TpsControlPanelSystems.dll",
                                  "DRAVEVIO.Robotics.Tps.Controls.TpsControlPanelSystems",
                                  ImagePath = "tpu-controlPanel32.png")]
    public class TpsControlPanelSystems : GTPUMasterDialog, ITacSetup
	{
		/// <summary>
		/// Created in Install and null until then; GetUASInfo, IsVirtual, SearchForUpdates and the
		/// selection handler all use it.
		/// </summary>
		private Controller _c;
		private SystemManager _systems;
		private object _initData;
        private ITafSite _itafSite;
        private MenuItem _miDelete;
        private TpsResourceManager _tpsRM;
        /// <summary>
        /// Read from system settings in GetUASInfo and compared with UASViewLevelTypes.Low in
        /// HideCommands.
        /// </summary>
        private string _uasViewLevel = string.Empty;
        /// <summary>
        /// Deletion progress dialog, replaced by each SystemDeletionProgressCtrlCreate call and
        /// closed and nulled by the Delete worker.
        /// </summary>
        private ProgressDialog _progress;
        /// <summary>
        /// Null when the user lacks UAS_SYSTEM_ADMINISTRATION; it gates activate and delete and,
        /// together with the next two grants, the update search.
        /// </summary>
        private Controller.Grant _grant;
        private Controller.Grant _grantBackup;
        private Controller.Grant _grantRestore;
        /// <summary>
        /// Written by the search thread and read on the UI thread by the timer and the handlers;
        /// the finally block of SearchForUpdates sets it true whatever the outcome, and Dispose
        /// sets it too.
        /// </summary>
        private bool _searchcompleted;
        private TpsCtrlProgressWnd prgWnd;
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Packages found by SearchForUpdates; they are handed to UpdateManager.Init when Update is
        /// chosen.
        /// </summary>
        private List<UpdatePackageInfo> _lst;
        private UpdateManager _updatePackageWnd;
        /// <summary>
        /// Created in the constructor but added to the menu only by prgWnd_Closed, after a search
        /// that found packages.
        /// </summary>
        private MenuItem _miUpdate;
        /// <summary>
        /// Occurs when the required object has been instantiated.
        /// </summary>
        public TpsControlPanelSystems()
		{
			try
			{
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
                _lst = new List<UpdatePackageInfo>();
                
                Menu = new MainMenu();
                // The Delete item goes into the menu at once but starts disabled; selection
                // changes enable it.
                _miDelete = new MenuItem(_tpsRM.GetString("VIEWRDA_TXT_CMDDEL"));
                _miDelete.Click += new System.EventHandler(_miDelete_Click);
                Menu.MenuItems.Add(_miDelete);
                // The Update item is wired here but not added to the menu.
                _miUpdate = new MenuItem(_tpsRM.GetString("VIEWUPDATE_BUTTON_UPDATETEXT"));
                _miUpdate.Click += new System.EventHandler(_miUpdate_Click);
                
                // Both stay disabled until _systems_SelectedSystemChanged sees a selection other
                // than the running system.
                EnableMenuItem(MenuItemDelete, false);
                EnableMenuItem(MenuItemActivate, false);

                _systems = new SystemManager();
                _systems.Size = new Size(640, 325);
	            // Selection changes drive the enabled state of the Delete, Activate and Update
	            // items.
	            _systems.SelectedSystemChanged += new EventHandler(_systems_SelectedSystemChanged);
                MainPanel.Controls.Add(_systems);
            }
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				// GeneralException is rethrown through ExceptionHelp, and any other exception is
				// wrapped by GenerateException; the same pattern recurs in Dispose and GetUASInfo.
				ExceptionHelp.ReThrowException(this, "TpsControlPanelSystems", ex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsControlPanelSystems", ex);
			}
		}

        private void StartTimer()
        {
            try
            {
                // Each call creates a new timer, and only the newest one is kept in _timer.
                _timer = new System.Windows.Forms.Timer();
                _timer.Interval = 1000;
                _timer.Tick += new EventHandler(OnTimerTick);
                _timer.Enabled = true;
            }
            catch (Exception)
            {
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Ticks do nothing until the search thread sets the flag; the first tick after that
            // stops the timer and closes the progress window, which raises prgWnd_Closed.
            if (_searchcompleted)
            {
                _timer.Enabled = false;
                _timer = null;
                prgWnd.CloseMe();
            }
        }

        /// <summary>
        /// Runs on the background thread started by Install. It collects packages from two sources
        /// into _lst: first the controller's system inbox, chosen by UpdateHelper.SystemInboxState,
        /// then every removable or storage disk that holds the update manifest.
        /// </summary>
        private void SearchForUpdates()
        {
            try
            {
                // Cleared first, so a repeated search does not duplicate entries.
                _lst.Clear();
                DRAVEVIO.Robotics.Dcl.SystemInboxState state = UpdateHelper.SystemInboxState;

                try
                {
                    switch (state)
                    {
                        case SystemInboxState.SystemInboxOkMissingDevice:
                        case SystemInboxState.SystemInboxOkSingleDevice:
                        case SystemInboxState.SystemInboxOkMultipleDevices:
                            try
                            {
                                // For inbox states that have a device, a query is started and the
                                // thread blocks in UpdateHelper.Wait with Waiting set. Any
                                // exception is handled here, so the disk scan below still runs.
                                UpdateHelper.InvokeInboxOperation(DRAVEVIO.Robotics.Dcl.UpdateInboxOperation.QueryUpdatePackageInfo);
                                UpdateHelper.Waiting = true;
                                UpdateHelper.Wait();
                            }
                            catch (UpdateException ex)
                            {
                                ExceptionHelp.HandleException(this, "SearchForUpdates", ex);
                                // On an UpdateException the wait flag is cleared; the search is
                                // marked done in the finally block, once the devices are scanned.
                                UpdateHelper.Waiting = false;
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException(this, "SearchForUpdates", ex);
                            }
                            break;
                        // An extension package in the inbox yields one entry, named by
                        // ReadPackageName, with the fixed location "/hd0a".
                        case SystemInboxState.ExtensionPackageInboxOk:
                            {
                                UpdatePackageInfo pkg = new UpdatePackageInfo()
                                {
                                    Name = ReadPackageName(),
                                    Type = _tpsRM.GetString("VIEWUPDATE_CONTROLLERPACKAGE_TEXT"),
                                    Location = "/hd0a"
                                };
                                _lst.Add(pkg);
                                break;
                            }
                        // With no device, and in any state not listed, the inbox adds nothing and
                        // the code goes on to the disk scan.
                        case SystemInboxState.SystemInboxMissingDevice:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "SearchForUpdates", ex);
                }

                List<StorageDeviceInfo> devices = _c.GetStorageDevices(true);
                if (devices.Count > 0)
                {
                    foreach (StorageDeviceInfo info in devices)
                    {
                        // Storage devices of any other type are skipped.
                        if (info.Type == StorageDeviceType.RemovableDisk || info.Type == StorageDeviceType.StorageDisk)
                        {
                            bool found = false;
                            //check for updatepackage manifest
                            string manifestePath = info.Name + "/" + UpdateHelper.UpdateManifest;
                            // Paths that start with "/USB" are checked with System.IO directly.
                            // Any other path goes through the Dcl FileSystem, and a manifest found
                            // there is first copied into UpdateHelper.LocalPath so that XmlReader
                            // can open it. For example, a device named "/USB1" gives "/USB1/"
                            // followed by the manifest name.
                            if (manifestePath.StartsWith("/USB"))
                            {
                                if (System.IO.File.Exists(manifestePath))
                                    found = true;
                            }
                            else
                            {
                                using (FileSystem fs = new FileSystem())
                                {
                                    if (fs.FileExists(manifestePath))
                                    {
                                        String localpath = UpdateHelper.LocalPath + "/" + UpdateHelper.UpdateManifest;

                                        // The local folder must exist before GetFileUsingPath
                                        // copies into it.
                                        if (!System.IO.Directory.Exists(UpdateHelper.LocalPath))
                                            System.IO.Directory.CreateDirectory(UpdateHelper.LocalPath);

                                        fs.GetFileUsingPath(manifestePath, localpath);
                                        manifestePath = localpath;
                                        found = true;
                                    }
                                }
                            }

                            if (found)
                            {
                                using (XmlReader reader = XmlReader.Create(manifestePath))
                                {
                                    while (reader.Read())
                                    {
                                        // It needs an UpdatePackageManifest element with
                                        // attributes whose version string equals
                                        // UpdateHelper.Version exactly. Only then is the next
                                        // UpdatePackage element with attributes read for the
                                        // package name.
                                        if (reader.ReadToFollowing("UpdatePackageManifest")
                                            && reader.HasAttributes)
                                        {
                                            string version = XmlAttributeReader.ReadAttributeValue(reader, "version");

                                            if (version == UpdateHelper.Version)
                                            {
                                                if (reader.ReadToFollowing("UpdatePackage") && reader.HasAttributes)
                                                {
                                                    UpdatePackageInfo pkg = new UpdatePackageInfo()
                                                    {
                                                        Name = XmlAttributeReader.ReadAttributeValue(reader, "name"),
                                                        Type = info.Name.StartsWith("/USB") ? _tpsRM.GetString("COMMON_TXT_REMOVABLE") : _tpsRM.GetString("COMMON_TXT_USBDISK"),
                                                        Location = info.Name
                                                    };
                                                    _lst.Add(pkg);
                                                    // Leaves the read loop, so each device adds at most
                                                    // one package.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // Set here when packages were found; the finally block sets it in every case
                // anyway.
                if (_lst.Count > 0)
                {
                    _searchcompleted = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "SearchForUpdates", ex);
            }
            finally
            {
                // Runs even after a failure or an empty result, so the timer always sees
                // completion and closes the progress window.
                UpdateHelper.Waiting = false;
                _searchcompleted = true;
            }
        }

        /// <summary>
        /// Copies the update summary XML from the system inbox to the local path and returns the
        /// name attribute of its first UpdatePackage element. It returns an empty string when no
        /// such element exists or when any exception is handled.
        /// </summary>
        public string ReadPackageName()
        {
            string packagename = string.Empty;
            try
            {
                string _inboxpath = UpdateHelper.SystemInboxPath;

                using (DRAVEVIO.Robotics.Dcl.FileSystem fs = new DRAVEVIO.Robotics.Dcl.FileSystem())
                {
                    //check preconditions of localrepository
                    UpdateHelper.CreateDirectory(UpdateHelper.LocalPath);

                    string remPath = string.Format("{0}/{1}", _inboxpath, UpdateHelper.UpdateSummaryXml);
                    string localPath = string.Format("{0}/{1}", UpdateHelper.LocalPath, UpdateHelper.UpdateSummaryXml);
                    // The summary is copied locally before it is parsed, because XmlReader opens
                    // the local path.
                    fs.GetFileUsingPath(remPath, localPath);

                    using (XmlReader reader = XmlReader.Create(localPath))
                    {
                        while (reader.Read())
                        {
                            if (reader.ReadToFollowing("UpdatePackage"))
                            {
                                packagename = XmlAttributeReader.ReadAttributeValue(reader, "name");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ReadPackageName", ex);
            }
            return packagename;
        }

        /// <summary>
        /// Shown on the UI thread right after the search thread starts. Action and Cancel are
        /// disabled while it is open, and prgWnd_Closed re-enables only Cancel.
        /// </summary>
        private void ShowProgressWindow()
        {
            prgWnd = new TpsCtrlProgressWnd();
            prgWnd.Init(_tpsRM.GetString("VIEWUPDATE_SEARCHINGUPDATES_TEXT"), 
                        _tpsRM.GetString("VIEWUPDATE_SEARCHINGUPDATES_HEADERTEXT"), 
                        false);
            prgWnd.Enabled = true;
            prgWnd.Closed += new EventHandler(prgWnd_Closed);
            prgWnd.ShowMe(this);
            ActionItem.Enabled = false;
            CancelItem.Enabled = false;
        }

        /// <summary>
        /// Adds the Update item only for a completed search with results; otherwise removes it if
        /// it is present.
        /// </summary>
        void prgWnd_Closed(object sender, EventArgs e)
        {
            if (_searchcompleted && _lst.Count > 0)
            {
                Menu.MenuItems.Add(_miUpdate);
                EnableMenuItem(MenuItemUpdate, true);
            }
            else if (Menu.MenuItems.Contains(_miUpdate))
                Menu.MenuItems.Remove(_miUpdate);

            CancelItem.Enabled = true;
        }
        
        /// <summary>
        /// Opens UpdateManager with the packages found; its Closed handler clears the reference.
        /// </summary>
        private void _miUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                _updatePackageWnd = new UpdateManager();
                _updatePackageWnd.Text = _tpsRM.GetString("VIEWUPDATEPACK_TOPMOST_HEADERTEXT");
                _updatePackageWnd.Icon = base.Icon;
                _updatePackageWnd.Closed += new EventHandler(_updatePackageWnd_Closed);
                _updatePackageWnd.Init(_lst);
                _updatePackageWnd.ShowMe(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miUpdate_Click", ex);
            }
        }

        void _updatePackageWnd_Closed(object sender, EventArgs e)
        {
            _updatePackageWnd = null;
        }

        /// <summary>
        /// Overloaded. Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if it is called by the user or false when called from the finalizer thread.</param>
        protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed check makes a second Dispose call do nothing; owned objects are
				// released only when disposing is true.
				if (!IsDisposed)
				{					
					if (disposing)
					{
						if (_progress != null)
                        {
                            _progress.Dispose();
                            _progress = null;
                        }
						if (_c != null)
						{
							_c.Dispose();
							_c = null;
						}
                        if (prgWnd != null)
                        {
                            prgWnd.Dispose();
                            prgWnd = null;
                        }
                        if(_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }
                        if (_lst != null)
                        {
                            _lst = null;
                        }
                        if (_updatePackageWnd != null)
                        {
                            _updatePackageWnd.Dispose();
                            _updatePackageWnd = null;
                        }
                        if (_miUpdate != null)
                        {
                            _miUpdate.Dispose();
                            _miUpdate = null;
                        }
                    }
                    _searchcompleted = true;
                    base.Dispose(disposing);
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", ex);
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}
		}

        /// <summary>
        /// Returns true, after showing an access-denied box, when the administration grant is
        /// missing; callers go on only when it returns false.
        /// </summary>
        private bool ShowGrantMessage()
        {
            bool ret = _grant == null;

            if (ret)
                GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), _tpsRM.GetString("VIEWUAS_TXT_ACCDENIED"), 
                    MessageBoxIcon.Asterisk, MessageBoxButtons.OK);

            return ret;
        }

        /// <summary>
        /// Asks for confirmation; Restart runs as the message box callback once the user answers.
        /// </summary>
        private void ShowRestartMessage(string system)
        {
            if (!ShowGrantMessage())
            {
                string message = string.Format(_tpsRM.GetString("SYSTEM_TXT_RESTART"), system);
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(Restart), message, _tpsRM.GetString("VIEWRST_TXT_TITLE"), MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
        }

        private void ShowDeleteMessage(string system)
        {
            if (!ShowGrantMessage())
            {
                string message = string.Format(_tpsRM.GetString("VIEWRDA_TXT_DELETE_DATA"), system);
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(DeleteSystem), message, _tpsRM.GetString("VIEWRDA_TXT_CMDDEL"), MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
            }
        }
        
        /// <summary>
        /// On Yes it takes the selected system name, opens the progress dialog on the UI thread,
        /// then queues Delete on the thread pool with that name as state, so deletion does not
        /// block the UI.
        /// </summary>
        private void DeleteSystem(object sender, MessageBoxEventArgs args)
        {
            if (args.DialogResult == DialogResult.Yes)
            {
                string system = _systems.SelectedSystem;
                SystemDeletionProgressCtrlCreate(system);
                ThreadPool.QueueUserWorkItem(new WaitCallback(Delete), system);
            }
        }

        /// <summary>
        /// Activates the selected system only on Yes with a non-empty selection; any failure shows
        /// a message instead.
        /// </summary>
        private void Restart(object sender, MessageBoxEventArgs args)
        {
            if (!string.IsNullOrEmpty(_systems.SelectedSystem) && args.DialogResult == DialogResult.Yes)
            {
                try
                {
                    _systems.ActivateSystem(_systems.SelectedSystem);
                }
                catch (System.Exception)
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWRST_TXT_RESTARTFAILED"), _tpsRM.GetString("VIEWRST_TXT_RHWARNING"), MessageBoxIcon.Question, 
                        MessageBoxButtons.YesNo);
                }
            }
        }

        private void _miDelete_Click(object sender, EventArgs e)
        {
            if (_systems != null)
            {
                ShowDeleteMessage(_systems.SelectedSystem);
            }
        }

        /// <summary>
        /// Closes and disposes any earlier dialog before creating a new one. The dialog opens in
        /// Parent through the iTaf site, so Install must already have set _itafSite.
        /// </summary>
        private void SystemDeletionProgressCtrlCreate(string system)
        {
            if (_progress != null)
            {
                _progress.Close();
                _progress.Dispose();
            }

            _progress = new ProgressDialog(_itafSite);
            // For system "SYS1" the message is the deleting text, a blank line, then 'SYS1' in
            // quotes.
            _progress.Message = string.Format("{0}\n\n'{1}'", _tpsRM.GetString("SYSTEM_TXT_DELETING"), system);
            _progress.TimerInterval = 1000;
            _progress.Title = _tpsRM.GetString("VIEWRDA_TXT_CMDDEL");
            _progress.Open(Parent);
        }
  
        /// <summary>
        /// Runs on a thread-pool thread with the system name as state, and a null or empty name
        /// skips the deletion. The finally block always closes the dialog, and ProgressDialog.Close
        /// uses Invoke to reach its own thread when it is called from this one.
        /// </summary>
        private void Delete(object state)
        {
            try
            {
                if (state != null)
                {
                    string system = state as string;
                    if (!string.IsNullOrEmpty(system))
                    {
                        _systems.DeleteSystem(system);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Delete", ex);
            }
            finally
            {
                if(_progress != null)
                {
                    _progress.Close();
                    _progress.Dispose();
                    _progress = null;
                }
            }
        }

		/// <summary>
		/// Occurs when an action (OK) is clicked.
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">An EventArgs that contains no event data.</param>
		protected override void ActionItem_Click(object sender, System.EventArgs e)
		{
			try
			{
                // Action means activating the selected system, after a confirmation.
                if (_systems != null)
                {
                    if (string.IsNullOrEmpty(_systems.SelectedSystem) == false)
                    {
                        ShowRestartMessage(_systems.SelectedSystem);
                    }
                }
			}
			catch (System.Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

        /// <summary>
        /// Determines whether the controller is virtual.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the controller is virtual; otherwise, <c>false</c>.
        /// </returns>
        private bool IsVirtual()
        {
             // On a virtual controller it shows a message and closes the page, and Install then
             // skips _systems.Install.
             bool go = false;

             // The comparison result is assigned to go inside the condition.
             if ( go = (_c.Type == ControllerType.VirtualController))
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_VIRTUALCONTROLLER"), _tpsRM.GetString("VIEWCPL_TXT_SYSTEMS"), 
                        MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                    CloseMe();
                }

                return go;
        }
        /// <summary>
        /// A null item is ignored, so callers need not check whether the Update item exists.
        /// </summary>
        private void EnableMenuItem(MenuItem item, bool value)
        {
            if(item != null)
                item.Enabled = value;
        }

		private void InitializeComponent()
		{
			
			this.ActionItemEnabled = true;
			this.CancelItemEnabled = true;
		}

        private void GetUASInfo()
        {
            try
            {
                // A null grant means the right is missing; ShowGrantMessage, HideCommands and
                // HasUpdateGrants all test for null.
                _grant = _c.CheckUASRights("UAS_SYSTEM_ADMINISTRATION");
                _grantBackup = _c.CheckUASRights("UAS_BACKUP");
                _grantRestore = _c.CheckUASRights("UAS_RESTORE");
                TpsFPSystemSettings tss = new TpsFPSystemSettings(string.Empty);
                _uasViewLevel = tss.GetProperty("UASViewLevel", "level");
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetUASInfo", ex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetUASInfo", ex);
            }

        }

        private MenuItem MenuItemDelete
        {
            get { return _miDelete; }
        }

        private MenuItem MenuItemActivate
        {
            get { return ActionItem; }
        }

        private MenuItem MenuItemUpdate
        {
            get { return _miUpdate; }
        }

        private bool HideCommands
        {
            get { 
                // True only when the administration grant is missing and the view level string
                // equals UASViewLevelTypes.Low.ToString().
                bool b = false;
                if (_grant == null)
                {
                    b = UASViewLevelTypes.Low.ToString() == _uasViewLevel;
                }
                return b;
            }
        }

        /// <summary>
        /// Delete and Activate are enabled only for a non-empty selection that is not the running
        /// system, and never when HideCommands is true. For example, with the grant and running
        /// system "A", selecting "B" enables them and selecting "A" disables them. Once the search
        /// is complete, Update is enabled only while the running system is selected.
        /// </summary>
        void _systems_SelectedSystemChanged(object sender, EventArgs e)
        {
	        bool b= false;
            string selSystem = _systems.SelectedSystem;
            if(string.IsNullOrEmpty(selSystem) == false)
            {
                if (selSystem != _c.SystemName)
		            b = true;

                if (HideCommands)
                    b = false;

                if (_searchcompleted && _c.SystemName == _systems.SelectedSystem)
                {
                    EnableMenuItem(MenuItemUpdate, true);
                }
                else if (_searchcompleted)
                {
                    EnableMenuItem(MenuItemUpdate, false);
                }
            }

	        EnableMenuItem(MenuItemDelete, b);
	        EnableMenuItem(MenuItemActivate, b);
        }

        private bool HasUpdateGrants()
        {
            // The update search needs all three grants: administration, backup and restore.
            return _grant != null && _grantBackup != null && _grantRestore != null;
        }

		/// <summary>
		/// Clears the static UpdateHelper state so that it does not keep this page's controller and
		/// resources.
		/// </summary>
		public void Uninstall()
		{
			_systems.Uninstall();
            UpdateHelper.Waiting = false;
            UpdateHelper.Controller = null;
            UpdateHelper.ResourceManager = null;

		}
		public bool Install(object site, object data)
		{
			// A controller that already exists is reused.
			if (_c == null)
				_c = new Controller();
            // UpdateHelper is static and shared; TpsCtrlMessageFrm, for example, reads
            // UpdateHelper.ResourceManager.
            UpdateHelper.Controller = _c;
            UpdateHelper.ResourceManager = _tpsRM;
            
            GetUASInfo();
            
            // InitializeComponent already set this to true, so this line never turns it off.
            if (_grant != null || HideCommands)
				ActionItemEnabled = true;

			CancelItemEnabled = true;

            Icon = _tpsRM.GetImage("tpu-controlPanel16.png");


			_miDelete.Text = _tpsRM.GetString("VIEWRDA_TXT_CMDDEL");
			ActionItem.Text = _tpsRM.GetString("SYSTEM_TXT_ACTIVATE");

			_initData = data;
            // The site must be stored before SystemDeletionProgressCtrlCreate passes it to
            // ProgressDialog.
            _itafSite = site as ITafSite;

			// The SystemManager gets the controller before the IsVirtual check and before its own
			// Install.
			_systems.Init(_c);
		    
			if (!IsVirtual())
			{
				_systems.Install(site, data);
			}

            if (HasUpdateGrants())
            {
                // The search runs only when the controller is in Auto mode.
                if (_c.OperatingMode == Controller.OperatingModeType.Auto)
                {
                    Thread t = new Thread(new ThreadStart(SearchForUpdates));
                    // A background thread does not keep the process alive; the progress window and
                    // the timer are started afterwards on the UI thread.
                    t.IsBackground = true;
                    t.Start();
                    ShowProgressWindow();
                    StartTimer();
                }
            }

            // Returns true on every path.
            return true;
        }
	}
}
