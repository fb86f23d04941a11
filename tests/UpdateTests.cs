using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static DRAVEVIO.Robotics.Tests.Pendant;

namespace DRAVEVIO.Robotics.Tests
{
    /// <summary>
    /// Drives the update view through a Pendant. The optional callback given to each Pendant edits
    /// the controller's folders and settings before any button is clicked.
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Leaves the sample's package in the controller's inbox, copied and pre-checked.
        /// </summary>
        static void PackageInInbox(Pendant c)
        {
            Pendant.Copy(c.InFolder("bd0"), c.InFolder("hd0a/inbox"));
            // Writing the summary makes the staged package count as already pre-checked.
            File.WriteAllText(c.InFolder("hd0a/inbox/update_summary.xml"),
                "<?xml version=\"1.0\"?><UpdateSummary><UpdatePackage name=\"Maintenance 6.12\" />" +
                "<Backup restore=\"YES\" mode=\"auto\" path=\"/hd0a/BACKUP/before_update\" /><Products updateRequired=\"YES\">" +
                "<Product id=\"RW\" name=\"RobotWare\" currentVersion=\"6.11\" newVersion=\"6.12\" file=\"RobotWare.rpk\" /></Products></UpdateSummary>");
            // Without this state the controller would not report an inbox entry, even with files
            // present.
            c.Set("controller.cfg", "inbox", "contains_package");
        }

        static string[] InboxFiles(Pendant p)
        {
            // Only names are compared, sorted, so assertions depend neither on the temporary root
            // nor on enumeration order.
            return Directory.GetFileSystemEntries(p.InFolder("hd0a/inbox")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void J5_SearchFindsThePackagesInTheInboxAndOnDevices()
        {
            // A fresh name under the filesystem root keeps runs from colliding. It lies outside
            // the controller folders, so the finally block removes it even when an assertion
            // fails.
            string usb = "/USB" + Guid.NewGuid().ToString("N");
            try
            {
                using (Pendant p = new Pendant(c =>
                {
                    PackageInInbox(c);
                    Directory.CreateDirectory(usb);
                    File.Copy(c.InFolder("bd0/updatepackage_manifest.xml"), usb + "/updatepackage_manifest.xml");
                    // bd1 differs from bd0 only in manifest version 2.0. The expected rows leave
                    // it out, so a manifest with that version must not be listed.
                    Directory.CreateDirectory(c.InFolder("bd1"));
                    File.WriteAllText(c.InFolder("bd1/updatepackage_manifest.xml"),
                        File.ReadAllText(c.InFolder("bd0/updatepackage_manifest.xml")).Replace("version=\"1.0\">", "version=\"2.0\">"));
                }))
                {
                    p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                    // Rows come in a fixed order: the inbox entry, then the USB disk, then the
                    // removable device.
                    Assert.Equal(new[]
                    {
                        "/hd0a | " + T("VIEWUPDATE_CONTROLLERPACKAGE_TEXT") + " | Maintenance 6.12",
                        "/bd0 | " + T("COMMON_TXT_USBDISK") + " | Maintenance 6.12",
                        usb + " | " + T("COMMON_TXT_REMOVABLE") + " | Maintenance 6.12"
                    }, p.Rows());
                }
            }
            finally
            {
                Directory.Delete(usb, true);
            }
        }

        [Fact]
        public void J5_NoSearchInManualModeOrWithoutTheBackupRight()
        {
            using (Pendant p = new Pendant(c => c.Set("controller.cfg", "mode", "Manual")))
            {
                Assert.Null(p.Button(T("VIEWUPDATE_BUTTON_UPDATETEXT")));
            }
            // Two rights are granted here, but not the backup right.
            using (Pendant p = new Pendant(c => c.Set("controller.cfg", "rights", "UAS_SYSTEM_ADMINISTRATION,UAS_RESTORE")))
            {
                Assert.Null(p.Button(T("VIEWUPDATE_BUTTON_UPDATETEXT")));
            }
        }

        [Fact]
        public void J6_TheInboxPackageCanBeDeleted()
        {
            using (Pendant p = new Pendant(PackageInInbox))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                // Action stays disabled, and Delete is hidden, until the inbox entry itself is
                // selected.
                Assert.False(p.Button(T("VIEWUPDATE_BUTTON_ACTIONTEXT")).Enabled);
                Assert.Null(p.Button(T("VIEWUPDATE_PRODUCTS_BUTTONDELETE")));
                p.Select("/hd0a");
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_ACTIONTEXT")).Enabled);
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONDELETE"));
                p.Click(T("VIEWUPDATEPACK_OKBUTTON_TEXT"));
                Assert.Equal(new[] { "/bd0 | " + T("COMMON_TXT_USBDISK") + " | Maintenance 6.12" }, p.Rows());
                Assert.Empty(InboxFiles(p));
                // A completed delete also resets the controller's inbox state.
                Assert.Equal("empty", p.Setting("inbox"));
            }
        }

        [Fact]
        public void J6_AFailedInboxDeleteKeepsTheEntryAndGivesTheButtonsBack()
        {
            using (Pendant p = new Pendant(PackageInInbox))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/hd0a");
                // The controller cannot empty an inbox that is a file.
                Directory.Delete(p.InFolder("hd0a/inbox"), true);
                File.WriteAllText(p.InFolder("hd0a/inbox"), string.Empty);
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONDELETE"));
                p.Click(T("VIEWUPDATEPACK_OKBUTTON_TEXT"));
                // Both rows remain after the failed delete.
                Assert.Equal(2, p.Rows().Length);
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_CANCELTEXT")).Enabled);
            }
        }

        [Fact]
        public void J6_DeletingTheInboxPackageAfterAPreCheckShowsNoSummaryAgain()
        {
            using (Pendant p = new Pendant(PackageInInbox))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                // The first Action asks to replace the inbox package, the second agrees and
                // pre-checks, and Cancel leaves the new summary behind.
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_BUTTON_CANCELTEXT"));
                p.Select("/hd0a");
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONDELETE"));
                p.Click(T("VIEWUPDATEPACK_OKBUTTON_TEXT"));
                Assert.Equal(new[] { "/bd0 | " + T("COMMON_TXT_USBDISK") + " | Maintenance 6.12" }, p.Rows());
                // Once the inbox entry is deleted, its summary is gone, and the view must not try
                // to read it again.
                Assert.False(p.Shows(T("VIEWCPSP_TXT_E_FILE_NOT_FOUND")));
            }
        }

        [Fact]
        public void J7_ActionPreChecksThePackageAndOpensTheSummary()
        {
            using (Pendant p = new Pendant(c =>
            {
                string manifest = c.InFolder("bd0/updatepackage_manifest.xml");
                // The pattern is widened so that notes.txt is also copied by the pre-check.
                File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("*.cfg", "*.cfg;*.txt"));
                File.WriteAllText(c.InFolder("bd0/notes.txt"), "checked too");
            }))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                // No RobotWare folder appears: the pre-check copies no product files into the
                // inbox.
                Assert.Equal(new[] { "notes.txt", "precheck.cfg", "update_summary.xml", "updatepackage_manifest.xml" }, InboxFiles(p));
                Assert.Equal(new[] { "RobotWare | 6.11 | 6.12" }, p.Rows());
            }
        }

        [Fact]
        public void J7_APackageInTheInboxIsReplacedOnlyWhenTheUserAgrees()
        {
            using (Pendant p = new Pendant(PackageInInbox))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATEPACK_REPLACE_CTRLPACKAGEMSG")));
                // Cancel on the replace prompt must leave the old package folder in place.
                p.Click(T("VIEWUPDATE_BUTTON_CANCELTEXT"));
                Assert.Contains("RobotWare", InboxFiles(p));
                // The first Action shows the prompt again and the second accepts it.
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                // Accepting the replace removed the old RobotWare folder.
                Assert.Equal(new[] { "precheck.cfg", "update_summary.xml", "updatepackage_manifest.xml" }, InboxFiles(p));
                Assert.Equal(new[] { "RobotWare | 6.11 | 6.12" }, p.Rows());
            }
        }

        [Fact]
        public void J7_AnUpToDateControllerGetsItsInboxEmptied()
        {
            // The installed version already equals newVersion, so nothing needs updating.
            using (Pendant p = new Pendant(c => c.Set("controller.cfg", "product.RW", "6.12")))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_PRODUCTS_UPTODATETEXT")));
                Assert.Empty(InboxFiles(p));
            }
        }

        [Fact]
        public void J7_APreCheckFailureIsReportedAndTheButtonsComeBack()
        {
            // A manifest the controller cannot read, and one without PreCheckFiles.
            foreach (Func<string[], IEnumerable<string>> edit in new Func<string[], IEnumerable<string>>[]
                { lines => lines.Take(4), lines => lines.Where(l => !l.Contains("PreCheckFiles")) })
            using (Pendant p = new Pendant(c =>
            {
                string manifest = c.InFolder("bd0/updatepackage_manifest.xml");
                File.WriteAllLines(manifest, edit(File.ReadAllLines(manifest)));
            }))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_PRECHECKFAILED_ERRORTEXT")));
                p.Click("OK");
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_ACTIONTEXT")).Enabled);
                // A failed pre-check leaves no summary in the inbox.
                Assert.False(File.Exists(p.InFolder("hd0a/inbox/update_summary.xml")));
            }
        }

        [Fact]
        public void J7_AMissingSummaryIsReported()
        {
            // From the inbox entry, and from a device in an inbox state where its package is not
            // pre-checked and the summary is read from the inbox.
            foreach (string location in new[] { "/hd0a", "/bd0" })
            using (Pendant p = new Pendant(c =>
            {
                PackageInInbox(c);
                File.Delete(c.InFolder("hd0a/inbox/update_summary.xml"));
                if (location == "/bd0")
                    c.Set("controller.cfg", "inbox", "SystemInboxOkSingleDevice");
            }))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select(location);
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWCPSP_TXT_E_FILE_NOT_FOUND")));
                p.Click("OK");
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_CANCELTEXT")).Enabled);
            }
        }

        [Fact]
        public void J8_InstallCopiesThePackageIntoTheInboxAndAppliesIt()
        {
            using (Pendant p = new Pendant())
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_COPYFILES_COMPLETEDTEXT")));
                // The copy step moves the product files into the inbox and marks it as holding a
                // package.
                Assert.True(File.Exists(p.InFolder("hd0a/inbox/RobotWare/RobotWare.rpk")));
                Assert.Equal("contains_package", p.Setting("inbox"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_PRODUCTS_NOWLATERTEXT")));
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONYES"));
                // The path comes from the summary's Backup element. restore="YES" selects the
                // restore-done message.
                Assert.True(p.Shows("/hd0a/BACKUP/before_update " + T("VIEWUPDATE_BACKUPRESTOREDONEAUTO_MSGTEXT")));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.Equal("6.12", p.Setting("product.RW"));
                // A finished apply empties the inbox and enables Action again.
                Assert.Empty(InboxFiles(p));
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_ACTIONTEXT")).Enabled);
            }
        }

        [Fact]
        public void J8_TheButtonsComeBackWhenNoUpdateFollowsTheCopy()
        {
            // The copy fails (null), No to applying now, or Cancel on the backup message.
            foreach (string answer in new[] { null, T("VIEWUPDATE_PRODUCTS_BUTTONNO"), T("VIEWUPDATE_PRODUCTS_BUTTONYES") })
            using (Pendant p = new Pendant())
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/bd0");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                if (answer == null)
                    File.Delete(p.InFolder("bd0/updatepackage_manifest.xml"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.Equal(answer != null, p.Shows(T("VIEWUPDATE_COPYFILES_COMPLETEDTEXT")));
                if (answer != null)
                {
                    p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                    p.Click(answer);
                }
                // Yes leads on to the backup message, which is then cancelled.
                if (answer == T("VIEWUPDATE_PRODUCTS_BUTTONYES"))
                    p.Click(T("VIEWUPDATE_BUTTON_CANCELTEXT"));
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_CANCELTEXT")).Enabled);
                // Action again: after a finished copy the inbox is no longer empty, and nothing is copied.
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_CANCELTEXT")).Enabled);
                // No path through this loop applies the update.
                Assert.Equal("6.11", p.Setting("product.RW"));
            }
        }

        [Fact]
        public void J8_FromTheInboxEntryTheCopyIsSkipped()
        {
            using (Pendant p = new Pendant(c =>
            {
                PackageInInbox(c);
                string summary = c.InFolder("hd0a/inbox/update_summary.xml");
                // restore="NO" switches the backup message at 291 to its no-restore variant.
                File.WriteAllText(summary, File.ReadAllText(summary).Replace("restore=\"YES\"", "restore=\"NO\""));
            }))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/hd0a");
                // From the inbox entry, the first Action shows the summary straight away. The
                // second goes directly to the now/later prompt, with no copy step.
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.Equal(new[] { "RobotWare | 6.11 | 6.12" }, p.Rows());
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_PRODUCTS_NOWLATERTEXT")));
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONYES"));
                Assert.True(p.Shows("/hd0a/BACKUP/before_update " + T("VIEWUPDATE_BACKUP_NORESTOREAUTO_MSGTEXT")));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.Equal("6.12", p.Setting("product.RW"));
            }
        }

        [Fact]
        public void J8_AFailedApplyIsReported()
        {
            using (Pendant p = new Pendant(c =>
            {
                PackageInInbox(c);
                // Without the product folder in the inbox, the apply step fails and the version
                // stays at 6.11.
                Directory.Delete(c.InFolder("hd0a/inbox/RobotWare"), true);
            }))
            {
                p.Click(T("VIEWUPDATE_BUTTON_UPDATETEXT"));
                p.Select("/hd0a");
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                p.Click(T("VIEWUPDATE_PRODUCTS_BUTTONYES"));
                p.Click(T("VIEWUPDATE_BUTTON_ACTIONTEXT"));
                Assert.True(p.Shows(T("VIEWUPDATE_UPDATEFAILED_ERRORTEXT")));
                Assert.Equal("6.11", p.Setting("product.RW"));
            }
        }
    }
}
