// The host's part: the shortest program that plays the pendant's application framework. It loads
// the Systems control panel into a pendant-sized window, and is the site that opens its dialogs.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Example
{
    /// <summary>
    /// Host implements both site interfaces, so the panel installed below asks this form for
    /// containers and for opening and closing its dialogs.
    /// </summary>
    public class Host : Form, ITafSite, ITafTPDialogSite
    {
        public Host()
        {
            Text = "Teach pendant";
            ClientSize = new Size(640, 480);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            TpsControlPanelSystems panel = new TpsControlPanelSystems();
            // The panel type's TacControlPanelInfoAttribute supplies a resource key, and the next
            // line turns it into the panel's title.
            TacControlPanelInfoAttribute info = (TacControlPanelInfoAttribute)Attribute.GetCustomAttribute(panel.GetType(), typeof(TacControlPanelInfoAttribute));
            panel.Text = new TpsResourceManager().GetString(info.Name);
            panel.Dock = DockStyle.Fill;
            // The window closes once the panel, and any message it left behind, have closed.
            ControlRemoved += delegate { if (Controls.Count == 0) Close(); };
            // Uninstall on close pairs with the Install call below.
            FormClosed += delegate { panel.Uninstall(); };
            Controls.Add(panel);
            panel.Install(this, null);
        }

        /// <summary>
        /// The requesting control itself becomes the container, so its dialogs are placed inside
        /// it.
        /// </summary>
        public void GetContainerContext(Control sender, out TacContainerContext context)
        {
            context = new TacContainerContext();
            context.Container = sender;
        }

        public void OpenDialog(ref TacContainerContext context, ITacDialog dialog, out TacDialogStatus status)
        {
            Control control = (Control)dialog;
            Control parent = context.Container;
            // Centers the dialog in the container; for example, 640x480 with a 400x200 dialog
            // gives (120, 140).
            control.Location = new Point((parent.ClientSize.Width - control.Width) / 2, (parent.ClientSize.Height - control.Height) / 2);
            parent.Controls.Add(control);
            // Added controls go to the back of the z-order, so this raises the dialog above the
            // docked panel.
            control.BringToFront();
            dialog.OpenDialog();
            status = TacDialogStatus.Open;
        }

        public void CloseDialog(ref TacContainerContext context, ITacDialog dialog, out object dialogResultObject)
        {
            // If the container is this form and this was its last control, ControlRemoved closes
            // the window.
            context.Container.Controls.Remove((Control)dialog);
            dialog.CloseDialog(out dialogResultObject);
        }

        [STAThread]
        private static void Main()
        {
            Application.Run(new Host());
        }
    }
}
