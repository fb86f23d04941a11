// Stand-in for the robot controller (a device) and its communication library DRAVEVIO.Robotics.Dcl.
// It keeps the controller's whole state in the folder named by CONTROLLER_DIR: the settings file
// controller.cfg (type, mode, running system, granted rights, inbox state, installed product
// versions), its own disk hd0a (systems in hd0a/systems, the system inbox in hd0a/inbox) and the
// other folders as its storage devices. /USB… and /temp/… are this machine's own paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
    public enum ControllerType
    {
        RealController,
        VirtualController
    }

    public enum StorageDeviceType
    {
        RemovableDisk,
        StorageDisk
    }

    public class StorageDeviceInfo
    {
        public string Name { get; set; }
        public StorageDeviceType Type { get; set; }
    }

    /// <summary>
    /// The panel compares the inbox under two sets of names; each pair stands for the same state.
    /// </summary>
    public enum SystemInboxState
    {
        empty = 0,
        SystemInboxNew = empty,
        contains_package = 1,
        SystemInboxNoEmpty = contains_package,
        ExtensionPackageInboxOk = contains_package,
        SystemInboxOkMissingDevice = 2,
        SystemInboxOkSingleDevice = 3,
        SystemInboxOkMultipleDevices = 4,
        SystemInboxMissingDevice = 5
    }

    public enum UpdateInboxOperation
    {
        QueryUpdatePackageInfo,
        CreateNew,
        PreCheck,
        PreCheckFiles,
        CopyPackageFiles,
        ApplyUpdate,
        Delete
    }

    public class Controller : IDisposable
    {
        public enum OperatingModeType
        {
            Auto,
            Manual
        }

        public class Grant
        {
        }

        private const string InboxPath = "/hd0a/inbox";
        private readonly string _dir = Environment.GetEnvironmentVariable("CONTROLLER_DIR");
        private readonly Dictionary<string, string> _settings;

        public Controller()
        {
            _settings = KeyValueFile.Read(new StreamReader(SettingsFile));
        }

        public ControllerType Type
        {
            get { return (ControllerType)Enum.Parse(typeof(ControllerType), _settings["type"]); }
        }

        public OperatingModeType OperatingMode
        {
            get { return (OperatingModeType)Enum.Parse(typeof(OperatingModeType), _settings["mode"]); }
        }

        /// <summary>
        /// The running system.
        /// </summary>
        public string SystemName
        {
            get { return _settings["system"]; }
        }

        public string[] Systems
        {
            get { return Directory.GetDirectories(SystemFolder(string.Empty)).Select(Path.GetFileName).OrderBy(s => s).ToArray(); }
        }

        private string SettingsFile
        {
            get { return Path.Combine(_dir, "controller.cfg"); }
        }

        private string Inbox
        {
            get { return _dir + InboxPath; }
        }

        public Grant CheckUASRights(string name)
        {
            return _settings["rights"].Split(',').Contains(name) ? new Grant() : null;
        }

        /// <summary>
        /// Restarts the controller into the system.
        /// </summary>
        public void Restart(string system)
        {
            if (!Directory.Exists(SystemFolder(system)))
                throw new DirectoryNotFoundException("No system " + system);
            Save("system", system);
        }

        public void DeleteSystem(string system)
        {
            Directory.Delete(SystemFolder(system), true);
        }

        /// <summary>
        /// The controller's device folders other than its own disk, and this machine's /USB… folders.
        /// </summary>
        public List<StorageDeviceInfo> GetStorageDevices(bool refresh)
        {
            List<StorageDeviceInfo> devices = new List<StorageDeviceInfo>();
            foreach (string dir in Directory.GetDirectories(_dir))
            {
                if (Path.GetFileName(dir) != "hd0a")
                    devices.Add(new StorageDeviceInfo { Name = "/" + Path.GetFileName(dir), Type = StorageDeviceType.StorageDisk });
            }
            foreach (string dir in Directory.GetDirectories("/", "USB*"))
                devices.Add(new StorageDeviceInfo { Name = dir, Type = StorageDeviceType.RemovableDisk });
            return devices;
        }

        public string GetInboxPath()
        {
            return InboxPath;
        }

        public SystemInboxState GetSysInboxState()
        {
            string state;
            return _settings.TryGetValue("inbox", out state) ? (SystemInboxState)Enum.Parse(typeof(SystemInboxState), state) : SystemInboxState.empty;
        }

        /// <summary>
        /// Every operation is done before InvokeInboxOperation returns.
        /// </summary>
        public bool IsInboxBusy()
        {
            return false;
        }

        public void InvokeInboxOperation(UpdateInboxOperation op)
        {
            switch (op)
            {
                case UpdateInboxOperation.CreateNew:
                case UpdateInboxOperation.Delete:
                    EmptyInbox();
                    break;
                case UpdateInboxOperation.PreCheckFiles:
                    PreCheckFiles();
                    break;
                case UpdateInboxOperation.CopyPackageFiles:
                    Save("inbox", "contains_package");
                    break;
                case UpdateInboxOperation.ApplyUpdate:
                    ApplyUpdate();
                    EmptyInbox();
                    break;
            }
        }

        public void Dispose()
        {
        }

        private string SystemFolder(string system)
        {
            return Path.Combine(_dir + "/hd0a/systems", system);
        }

        private void Save(string key, string value)
        {
            _settings[key] = value;
            KeyValueFile.Write(SettingsFile, _settings);
        }

        private void EmptyInbox()
        {
            if (Directory.Exists(Inbox))
                Directory.Delete(Inbox, true);
            Directory.CreateDirectory(Inbox);
            Save("inbox", "empty");
        }

        /// <summary>
        /// Writes update_summary.xml from the manifest in the inbox: one Product for each product of
        /// the manifest whose version is not the installed one.
        /// </summary>
        private void PreCheckFiles()
        {
            XDocument manifest = XDocument.Load(Path.Combine(Inbox, "updatepackage_manifest.xml"));
            List<XElement> products = new List<XElement>();
            foreach (XElement product in manifest.Descendants("Product"))
            {
                string installed;
                _settings.TryGetValue("product." + (string)product.Attribute("id"), out installed);
                if ((string)product.Attribute("version") != installed)
                {
                    products.Add(new XElement("Product", product.Attribute("id"), product.Attribute("name"),
                        new XAttribute("currentVersion", installed ?? string.Empty),
                        new XAttribute("newVersion", (string)product.Attribute("version")), product.Attribute("file")));
                }
            }
            new XDocument(new XElement("UpdateSummary",
                manifest.Descendants("UpdatePackage").First(),
                manifest.Descendants("Backup").First(),
                new XElement("Products", new XAttribute("updateRequired", products.Count > 0 ? "YES" : "NO"), products)))
                .Save(Path.Combine(Inbox, "update_summary.xml"));
        }

        /// <summary>
        /// Installs the products of update_summary.xml, once each product's file is in the inbox.
        /// </summary>
        private void ApplyUpdate()
        {
            List<XElement> products = XDocument.Load(Path.Combine(Inbox, "update_summary.xml")).Descendants("Product").ToList();
            foreach (XElement product in products)
            {
                if (Directory.GetFiles(Inbox, (string)product.Attribute("file"), SearchOption.AllDirectories).Length == 0)
                    throw new FileNotFoundException("Missing in the inbox", (string)product.Attribute("file"));
            }
            foreach (XElement product in products)
                _settings["product." + (string)product.Attribute("id")] = (string)product.Attribute("newVersion");
        }
    }

    public class DclFileInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// The containing folder.
        /// </summary>
        public string Path { get; set; }

        public string FullName { get; set; }

        public FileAttributes Attributes { get; set; }
    }

    /// <summary>
    /// The controller's file system. Controller paths (/hd0a/…, /bd0/…) lie in the controller folder.
    /// </summary>
    public class FileSystem : IDisposable
    {
        private readonly string _dir = Environment.GetEnvironmentVariable("CONTROLLER_DIR");

        public string CurrentDirectory { get; set; }

        /// <summary>
        /// The files and folders of the current folder; a folder's attributes are just Directory.
        /// </summary>
        public void GetFiles(string filter, out DclFileInfo[] files)
        {
            files = Directory.GetFileSystemEntries(Local(CurrentDirectory), filter.Length == 0 ? "*" : filter)
                .Select(entry => new DclFileInfo
                {
                    Name = Path.GetFileName(entry),
                    Path = CurrentDirectory,
                    FullName = CurrentDirectory.TrimEnd('/') + "/" + Path.GetFileName(entry),
                    Attributes = Directory.Exists(entry) ? FileAttributes.Directory : FileAttributes.Normal
                }).ToArray();
        }

        public bool FileExists(string path)
        {
            return File.Exists(Local(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Local(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(Local(path));
        }

        public void CopyFile(string source, string destination)
        {
            File.Copy(Local(source), Local(destination), true);
        }

        public void CopyDirectory(string source, string destination)
        {
            Directory.CreateDirectory(Local(destination));
            foreach (string file in Directory.GetFiles(Local(source)))
                File.Copy(file, Local(destination) + "/" + Path.GetFileName(file), true);
            foreach (string dir in Directory.GetDirectories(Local(source)))
                CopyDirectory(source + "/" + Path.GetFileName(dir), destination + "/" + Path.GetFileName(dir));
        }

        /// <summary>
        /// Copies a file of the controller to a path of this machine.
        /// </summary>
        public void GetFileUsingPath(string controllerPath, string localPath)
        {
            File.Copy(Local(controllerPath), localPath, true);
        }

        public void Dispose()
        {
        }

        private string Local(string path)
        {
            return path.StartsWith("/USB") || path.StartsWith("/temp") ? path : _dir + path;
        }
    }
}
