using System.IO;
using Xunit;
using static DRAVEVIO.Robotics.Tests.Pendant;

namespace DRAVEVIO.Robotics.Tests
{
    public class SystemsTests
    {
        [Fact]
        public void J1_OpenShowsTheSystemsWithActivateAndDeleteDisabled()
        {
            using (Pendant p = new Pendant())
            {
                Assert.True(p.Shows(T("VIEWCPL_TXT_SYSTEMS")));
                Assert.Equal(new[] { "System1", "System2", "System3" }, p.Rows());
                Assert.False(p.Button(T("SYSTEM_TXT_ACTIVATE")).Enabled);
                Assert.False(p.Button(T("VIEWRDA_TXT_CMDDEL")).Enabled);
                Assert.True(p.Button("Cancel").Enabled);
            }
        }

        [Fact]
        public void J1_VirtualControllerShowsAMessageAndClosesThePanel()
        {
            using (Pendant p = new Pendant(c => c.Set("controller.cfg", "type", "VirtualController")))
            {
                Assert.True(p.Shows(T("COMMON_TXT_VIRTUALCONTROLLER")));
                Assert.Null(p.Button("Cancel"));
                p.Click("OK");
                Assert.False(p.Host.Visible);
            }
        }

        [Fact]
        public void J2_OnlyAnotherSystemThanTheRunningOneCanBeActivatedOrDeleted()
        {
            using (Pendant p = new Pendant())
            {
                p.Select("System2");
                Assert.True(p.Button(T("SYSTEM_TXT_ACTIVATE")).Enabled);
                Assert.True(p.Button(T("VIEWRDA_TXT_CMDDEL")).Enabled);
                Assert.False(p.Button(T("VIEWUPDATE_BUTTON_UPDATETEXT")).Enabled);
                p.Select("System1");
                Assert.False(p.Button(T("SYSTEM_TXT_ACTIVATE")).Enabled);
                Assert.False(p.Button(T("VIEWRDA_TXT_CMDDEL")).Enabled);
                Assert.True(p.Button(T("VIEWUPDATE_BUTTON_UPDATETEXT")).Enabled);
            }
        }

        [Fact]
        public void J2_WithoutTheRightAndViewLevelLowBothStayDisabled()
        {
            using (Pendant p = new Pendant(c =>
            {
                c.Set("controller.cfg", "rights", "UAS_BACKUP");
                c.Set("pendant.cfg", "UASViewLevel.level", "Low");
            }))
            {
                p.Select("System2");
                Assert.False(p.Button(T("SYSTEM_TXT_ACTIVATE")).Enabled);
                Assert.False(p.Button(T("VIEWRDA_TXT_CMDDEL")).Enabled);
            }
        }

        [Fact]
        public void J3_ActivateRestartsTheControllerIntoTheSystemOnYesOnly()
        {
            using (Pendant p = new Pendant())
            {
                p.Select("System2");
                p.Click(T("SYSTEM_TXT_ACTIVATE"));
                Assert.True(p.Shows(string.Format(T("SYSTEM_TXT_RESTART"), "System2")));
                p.Click("No");
                Assert.Equal("System1", p.Setting("system"));
                p.Click(T("SYSTEM_TXT_ACTIVATE"));
                p.Click("Yes");
                Assert.Equal("System2", p.Setting("system"));
            }
        }

        [Fact]
        public void J3_WithoutTheRightActivateAndDeleteAreDenied()
        {
            using (Pendant p = new Pendant(c => c.Set("controller.cfg", "rights", "UAS_BACKUP")))
            {
                p.Select("System2");
                p.Click(T("SYSTEM_TXT_ACTIVATE"));
                Assert.True(p.Shows(T("VIEWUAS_TXT_ACCDENIEDMSG")));
                p.Click("OK");
                p.Click(T("VIEWRDA_TXT_CMDDEL"));
                Assert.True(p.Shows(T("VIEWUAS_TXT_ACCDENIEDMSG")));
                p.Click("OK");
                Assert.Equal("System1", p.Setting("system"));
                Assert.True(Directory.Exists(p.InFolder("hd0a/systems/System2")));
            }
        }

        [Fact]
        public void J3_AFailedRestartIsReported()
        {
            using (Pendant p = new Pendant())
            {
                p.Select("System2");
                Directory.Delete(p.InFolder("hd0a/systems/System2"), true);
                p.Click(T("SYSTEM_TXT_ACTIVATE"));
                p.Click("Yes");
                Assert.True(p.Shows(T("VIEWRST_TXT_RESTARTFAILED")));
                Assert.Equal("System1", p.Setting("system"));
            }
        }

        [Fact]
        public void J4_DeleteRemovesTheSystemBehindAProgressDialog()
        {
            using (Pendant p = new Pendant())
            {
                p.Select("System3");
                p.Click(T("VIEWRDA_TXT_CMDDEL"));
                Assert.True(p.Shows(string.Format(T("VIEWRDA_TXT_DELETE_DATA"), "System3")));
                p.Click("Yes");
                Assert.Contains(p.Added, c => c.GetType().Name == "ProgressDialog");
                Assert.False(Directory.Exists(p.InFolder("hd0a/systems/System3")));
                Assert.Equal(new[] { "System1", "System2" }, p.Rows());
                Assert.False(p.Button(T("VIEWRDA_TXT_CMDDEL")).Enabled);
            }
        }
    }
}
