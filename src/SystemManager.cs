using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Lists the systems installed on the controller, and activates or deletes one of them.
    /// </summary>
    public class SystemManager : UserControl
    {
        private Controller _c;
        private ListView _list;

        public SystemManager()
        {
            _list = new ListView();
            _list.Dock = DockStyle.Fill;
            _list.View = View.List;
            _list.SelectedIndexChanged += new EventHandler(_list_SelectedIndexChanged);
            Controls.Add(_list);
        }

        /// <summary>
        /// Occurs when another system is selected, or the selection is cleared.
        /// </summary>
        public event EventHandler SelectedSystemChanged;

        /// <summary>
        /// The name of the selected system, or null when none is selected.
        /// </summary>
        public string SelectedSystem
        {
            get { return _list.SelectedItem != null ? _list.SelectedItem.Text : null; }
        }

        public void Init(Controller c)
        {
            _c = c;
        }

        public bool Install(object site, object data)
        {
            UpdateList();
            return true;
        }

        public void Uninstall()
        {
            _list.Items.Clear();
            _c = null;
        }

        /// <summary>
        /// Restarts the controller into the system.
        /// </summary>
        public void ActivateSystem(string system)
        {
            _c.Restart(system);
            UpdateList();
        }

        /// <summary>
        /// Deletes the system on the controller. It is called on a worker thread, so the list is
        /// refreshed on the UI thread.
        /// </summary>
        public void DeleteSystem(string system)
        {
            _c.DeleteSystem(system);
            Invoke(new MethodInvoker(UpdateList));
        }

        /// <summary>
        /// Fills the list anew; the selection is cleared.
        /// </summary>
        private void UpdateList()
        {
            _list.Items.Clear();
            foreach (string system in _c.Systems)
            {
                _list.Items.Add(new ListViewItem(system));
            }
            _list_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void _list_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedSystemChanged != null)
                SelectedSystemChanged(this, e);
        }
    }
}
