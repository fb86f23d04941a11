// Stand-in for the pendant's application framework (DRAVEVIO.Robotics.Taf.Base and
// DRAVEVIO.Robotics.WinCore.TPAppFwk.Base): declarations only. The host program implements the
// sites and hands them to the panel.
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Taf.Base
{
    public interface ITacSetup
    {
        bool Install(object site, object data);
        void Uninstall();
    }

    public enum TacContainerType
    {
        DataModel
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacControlPanelInfoAttribute : Attribute
    {
        public TacControlPanelInfoAttribute(string name, string comment, string assembly, string type)
        {
            Name = name;
        }

        /// <summary>
        /// The resource key of the panel's title.
        /// </summary>
        public string Name { get; private set; }
        public string ImagePath { get; set; }
    }
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
    public class TacContainerContext
    {
        /// <summary>
        /// The control that a dialog opened with this context is shown in.
        /// </summary>
        public Control Container { get; set; }
    }

    public enum TacDialogStatus
    {
        Open
    }

    public interface ITacDialog
    {
        void OpenDialog();
        void CloseDialog(out object dialogResultObject);
    }

    public interface ITafSite
    {
        void GetContainerContext(Control sender, out TacContainerContext context);
    }

    public interface ITafTPDialogSite
    {
        void OpenDialog(ref TacContainerContext context, ITacDialog dialog, out TacDialogStatus status);
        void CloseDialog(ref TacContainerContext context, ITacDialog dialog, out object dialogResultObject);
    }
}
