/*
 * Keeps the shared state and helpers that the update dialogs use to work with the controller's
 * system inbox, plus the plain data types that describe a package and its products. UpdateHelper
 * stores the Controller, the resource manager, the package root and a lazily cached inbox path in
 * static fields, so every caller shares them and they need values before the inbox members are
 * used. Most UpdateHelper members catch their own exceptions and return a fallback such as false,
 * empty text or the default state. InvokeInboxOperation instead wraps a failure in an
 * UpdateException that records the operation. UpdateTimer wraps a threading timer that fires once
 * each time it is armed.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using DRAVEVIO.Robotics.Dcl;

    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    using Timer = System.Threading.Timer;

    internal class UpdatePackageInfo
    {
        public string Type;
        public string Location;
        public string Name;
    }
    /// <summary>
    /// Summary of a package as the installer dialog uses it: ProductInfo gives one list row per
    /// product and the names searched for before copying, and BackupPath and RequestRestore fill
    /// the backup message.
    /// </summary>
    internal class UpdateSummaryInfo
    {
        public string PackageName;
        public List<ProductInfo> ProductInfo;
        public bool RequestRestore;
        public string BackupPath;
        public string BackupMode;
        public bool RequiresUpdate;
    }
    /// <summary>
    /// One product; Name, CurrentVersion and NewVersion fill the three list columns, and FileName
    /// is the entry name UpdateInstaller.DirSearch looks for in the package folders.
    /// </summary>
    internal class ProductInfo
    {
        public string ID;
        public string Name;
        public string CurrentVersion;
        public string NewVersion;
        public string FileName;
    }

    internal class UpdateHelper
    {

        #region Constants

        public const string LocalPath = "/temp/boottemp";
        /// <summary>
        /// Copied from the package root into the system inbox by
        /// UpdateInstaller.CopyFilesToController, before the product folders.
        /// </summary>
        public const string UpdateManifest = "updatepackage_manifest.xml";
        public const string UpdateSummaryXml = "update_summary.xml";
        public const string Version = "1.0";
        /// <summary>
        /// The folder depth limit of UpdateInstaller.DirSearch and UpdateManager.SendFilesToController.
        /// </summary>
        public const int MaxFileSearchLevel = 4;

        #endregion

        /// <summary>
        /// Static, so one controller is shared by all helpers and dialogs; every inbox query and
        /// operation goes through it, and while it is null those calls fail like any other
        /// controller error.
        /// </summary>
        static Controller _c;
        public static Controller Controller
        {
            get { return _c; }
            set { _c = value; }
        }

        /// <summary>
        /// Supplies every message, button and column text; UpdateInstaller reads it in its
        /// constructor, so it needs a value before a dialog is created.
        /// </summary>
        static TpsResourceManager _tpsRM;
        public static TpsResourceManager ResourceManager
        {
            get { return _tpsRM; }
            set { _tpsRM = value; }
        }

        /// <summary>
        /// Cache for SystemInboxPath; an empty value means not loaded yet.
        /// </summary>
        static string _inboxPath = string.Empty;
        /// <summary>
        /// Returns the system inbox path. Loads and initializes the value on first call.
        /// </summary>
        public static string SystemInboxPath
        {
            get
            {
                try
                {
                    // The lookup runs again whenever the cache is still empty, so a failed or
                    // empty first lookup is retried on the next read; after an exception the
                    // getter returns the empty string.
                    if (string.IsNullOrEmpty(_inboxPath))
                    {
                        _inboxPath = _c.GetInboxPath();
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException("[UpdateHelper]", "SystemInboxPath", e);
                }
                return _inboxPath;
            }
        }

        /// <summary>
        /// Source root for the copy: the manifest and product folders are read below it, and
        /// DirSearch strips it from found paths so they become relative to the package.
        /// </summary>
        static string _updateRootfolder = string.Empty;
        /// <summary>
        /// Root folder path of the update package
        /// </summary>
        public static string UpdatePackageRootFolder
        {
            get { return _updateRootfolder; }
            set { _updateRootfolder = value; }
        }

        public static SystemInboxState SystemInboxState
        {
            get
            {
                // On failure the getter returns default(SystemInboxState) instead of throwing, and
                // callers such as ApplyUpdates compare that value like any real state.
                SystemInboxState state = default(SystemInboxState);
                try
                {
                    state = _c.GetSysInboxState();
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException("[UpdateHelper]", "SysInboxState", e);
                }
                return state;
            }
        }

        /// <summary>
        /// Polling switch for Wait; clearing it from another thread, as UpdateInstaller.Dispose
        /// does, ends the wait after the current two-second sleep.
        /// </summary>
        static bool _waiting = false;
        public static bool Waiting
        {
            get { return _waiting; }
            set { _waiting = value; }
        }

        /// <summary>
        /// Blocks the calling thread while Waiting is set and the controller reports the inbox
        /// busy, checking every 2000 ms; e.g. an inbox that frees up after five seconds gives
        /// checks at 0, 2, 4 and 6 seconds and returns after about six. If Waiting is false on
        /// entry it returns at once, and a normal exit clears Waiting, so callers set it just
        /// before calling.
        /// </summary>
        internal static void Wait()
        {
            try
            {
                bool wait = false;
                do
                {
                    wait = false;
                    if (_waiting)
                    {
                        wait = _c.IsInboxBusy();
                        if (wait)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                }
                while (wait);
                _waiting = false;
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "Wait", e);
            }


        }

        internal static bool IsLocal(string path)
        {
            bool local = false;
            try
            {
                // Paths starting with "/USB" count as local, so FileExists checks them through
                // System.IO instead of the controller file system; a null path is not local.
                if (path != null && path.StartsWith("/USB"))
                {
                    local = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "IsLocal", e);
            }
            return local;
        }
        internal static void CreateDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "CreateDirectory", e);
            }
        }
        /// <summary>
        /// Builds each folder of a slash-separated relative path under the system inbox, one level
        /// at a time: e.g. "a/b" with inbox root R creates R/a, then R/a/b. Empty segments from
        /// leading, trailing or doubled slashes are skipped. Returns true for a null or empty path
        /// as well; false only when a step throws.
        /// </summary>
        internal static bool CreateFolderStructure(FileSystem fs, string path)
        {
            bool created = false;
            try
            {
                string root = SystemInboxPath;
                if (!string.IsNullOrEmpty(path))
                {
                    string[] folders = path.Split('/');
                    foreach (string fl in folders)
                    {
                        if (!string.IsNullOrEmpty(fl))
                        {
                            root = root + "/" + fl;
                            if (!fs.DirectoryExists(root))
                            {
                                fs.CreateDirectory(root);
                            }

                        }
                    }
                }
                created = true;
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "CreateFolderStructure", e);
            }
            return created;
        }

        /// <summary>
        /// Local paths go to System.IO.File, all others to the controller FileSystem passed in; any
        /// failure reads as not existing.
        /// </summary>
        internal static bool FileExists(FileSystem fs, string path)
        {
            bool exists = false;
            try
            {
                if (IsLocal(path))
                {
                    exists = File.Exists(path);
                }
                else
                {
                    exists = fs.FileExists(path);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "IsFileExists", e);
            }
            return exists;
        }

        internal static void ShowErrorMessage(Control parent, UpdateInboxOperation op)
        {
            try
            {
                string msg = string.Empty;
                // Only PreCheck and ApplyUpdate have their own text; any other operation shows the
                // box with an empty message.
                if (op == UpdateInboxOperation.PreCheck)
                {
                    msg = ResourceManager.GetString("VIEWUPDATE_PRECHECKFAILED_ERRORTEXT");
                }
                else if (op == UpdateInboxOperation.ApplyUpdate)
                {
                    msg = ResourceManager.GetString("VIEWUPDATE_UPDATEFAILED_ERRORTEXT");
                }

                GTPUMessageBox.Show(parent, null, msg, ResourceManager.GetString("VIEWUPDATE_UPDATEPRGWND_TEXT"), MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("[UpdateHelper]", "ShowErrorMessage", e);
            }
        }
        /// <summary>
        /// Returns true or throws, never false: a controller failure becomes an UpdateException
        /// that carries the operation, so UpdateInstaller.ApplyUpdates can pick the matching error
        /// text through ShowErrorMessage.
        /// </summary>
        internal static bool InvokeInboxOperation(UpdateInboxOperation op)
        {
            bool success = false;
            try
            {
                _c.InvokeInboxOperation(op);
                success = true;
            }
            catch (Exception e)
            {
                // Other operations, such as CopyPackageFiles, get an empty description.
                string des = string.Empty;
                if (op == UpdateInboxOperation.PreCheck)
                {
                    des = "PreCheck";
                }
                else if (op == UpdateInboxOperation.ApplyUpdate)
                {
                    des = "ApplyUpdate";
                }
                throw new UpdateException(e, "InvokeInboxOperation", "UpdateHelper", des, op);
            }
            return success;


        }
    }
    /// <summary>
    /// Lazy XML attribute reader
    /// </summary>
    static class XmlAttributeReader
    {
        /// <summary>
        /// Returns the named attribute's value, or an empty string when the element has no
        /// attributes or the attribute is missing or empty, so callers cannot tell those cases
        /// apart.
        /// </summary>
        public static string ReadAttributeValue(System.Xml.XmlReader reader, string attr)
        {
            if (reader.HasAttributes)
            {
                try
                {
                    string value = reader.GetAttribute(attr);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            return string.Empty;
        }

        public static string GetString(System.Xml.XmlReader reader)
        {
            try
            {
                return reader.ReadString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
    /// <summary>
    /// Exception class for errors that occured while fetching information from the SystemInBox
    /// </summary>
    public class UpdateException : BaseException
    {
        public UpdateException(string message, string method, string location, string additionalinfo)
            : base(message, method, location, additionalinfo)
        {

        }
        public UpdateException(Exception exception, string method, string location, string additionalinfo)
            : base(exception, method, location, additionalinfo)
        {

        }
        /// <summary>
        /// Only this constructor records the operation; the other two leave InboxOperationType at
        /// its default value.
        /// </summary>
        public UpdateException(Exception exception, string method, string location, string additionalinfo, UpdateInboxOperation operation)
            : base(exception, method, location, additionalinfo)
        {
            InboxOperationType = operation;
        }
        UpdateInboxOperation _type;
        public UpdateInboxOperation InboxOperationType
        {
            get { return _type; }
            private set { _type = value; }
        }
    }

    /// <summary>
    /// One-shot wrapper around a threading timer: each ActivateTimer schedules a single call of the
    /// callback after 500 ms on a pool thread, and the owner arms it again for another poll.
    /// </summary>
    class UpdateTimer
    {
        Timer _timer;
        TimerCallback _callback;
        int _pollTime = 500;
        public UpdateTimer(TimerCallback callback)
        {
            _callback = callback;
            // Created disarmed; nothing fires until ActivateTimer.
            _timer = new Timer(Callback, null, Timeout.Infinite, Timeout.Infinite);
            DeactivateTimer();
        }

        internal void ActivateTimer()
        {
            try
            {
                ChangeTimer(_pollTime);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "ActivateTimer", e);
            }
        }
        void Callback(object state)
        {
            try
            {
                // Exceptions from the supplied callback are handled here so they do not escape on
                // the timer thread.
                _callback(state);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Callback", e);
            }

        }

        internal void DeactivateTimer()
        {
            try
            {
                ChangeTimer(Timeout.Infinite);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "DeactivateTimer", e);
            }
        }

        internal void ChangeTimer(int timeout)
        {
            if (_timer != null)
            {
                // A period of Infinite makes each arm fire at most once, and Infinite as the due
                // time cancels a pending call.
                _timer.Change(timeout, Timeout.Infinite);

            }

        }
    }
}
