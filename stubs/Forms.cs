// Stand-in for the teach pendant's UI toolkit (DRAVEVIO.Robotics.Tps.Windows.Forms), built on
// System.Windows.Forms with only the members that src/ calls. A pendant dialog is a UserControl
// laid over its parent in the same host window; its menu items are shown as command buttons.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public static class TpsFont
    {
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold, GraphicsUnit.Pixel);
        public static readonly Font Font14 = new Font(FontFamily.GenericSansSerif, 14, GraphicsUnit.Pixel);
    }

    public class TpsControl : UserControl
    {
    }

    public class TpsLabel : Label
    {
        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public ContentAlignment TextAlignment
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }

        public bool WordWrap { get; set; }

        public bool FormAppearance { get; set; }

        public Image Icon
        {
            get { return Image; }
            set { Image = value; }
        }
    }

    public class TpsCtrlTitlePanel : TpsLabel
    {
    }

    public class MenuItem : Component
    {
        private string _text;
        private bool _enabled = true;

        public MenuItem()
        {
        }

        public MenuItem(string text)
        {
            _text = text;
        }

        public event EventHandler Click;

        /// <summary>
        /// Raised when Text or Enabled changes, so the command bar that shows the item keeps in step.
        /// </summary>
        internal event EventHandler Changed;

        public string Text
        {
            get { return _text; }
            set { _text = value; OnChanged(); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; OnChanged(); }
        }

        public void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    public class MainMenu
    {
        private readonly MenuItemCollection _items = new MenuItemCollection();

        public MenuItemCollection MenuItems
        {
            get { return _items; }
        }
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        internal event EventHandler Changed;

        /// <summary>
        /// An item already in the menu is not added twice.
        /// </summary>
        protected override void InsertItem(int index, MenuItem item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
                OnChanged();
            }
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    public class ListView : System.Windows.Forms.ListView
    {
        public ListView()
        {
            FullRowSelect = true;
            MultiSelect = false;
            HideSelection = false;
        }

        private ListViewItem _selectedItem;

        /// <summary>
        /// Kept from the last selection change, so that worker threads can read it too; null once
        /// the item has left the list.
        /// </summary>
        public ListViewItem SelectedItem
        {
            get { return _selectedItem != null && _selectedItem.ListView == this ? _selectedItem : null; }
        }

        public bool ShowSelection { get; set; }

        public bool ShowNumberOfItems { get; set; }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            _selectedItem = SelectedItems.Count > 0 ? SelectedItems[0] as ListViewItem : null;
            base.OnSelectedIndexChanged(e);
        }
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem
    {
        public ListViewItem(string text)
            : base(text)
        {
        }
    }

    public class ColumnHeader : System.Windows.Forms.ColumnHeader
    {
    }

    /// <summary>
    /// A full-screen pendant dialog: title, main panel and command bar.
    /// </summary>
    public class GTPUMasterDialog : UserControl
    {
        private readonly TpsCtrlTitlePanel _title = new TpsCtrlTitlePanel();
        private readonly FlowLayoutPanel _commands = new FlowLayoutPanel();
        private readonly Panel _mainPanel = new Panel();
        private readonly MenuItem _actionItem = new MenuItem("OK");
        private readonly MenuItem _cancelItem = new MenuItem("Cancel");
        private MainMenu _menu;
        private bool _actionItemEnabled;
        private bool _cancelItemEnabled;
        private bool _closed;

        public GTPUMasterDialog()
        {
            _actionItem.Click += delegate(object sender, EventArgs e) { ActionItem_Click(sender, e); };
            _cancelItem.Click += delegate(object sender, EventArgs e) { CancelItem_Click(sender, e); };
            _title.Dock = DockStyle.Top;
            _title.Height = 28;
            _title.BackColor = Color.SteelBlue;
            _title.ForeColor = Color.White;
            _title.Font = TpsFont.Font14;
            _title.ImageAlign = ContentAlignment.MiddleLeft;
            _commands.Dock = DockStyle.Bottom;
            _commands.Height = 40;
            _commands.FlowDirection = FlowDirection.RightToLeft;
            _commands.BackColor = Color.Gainsboro;
            _mainPanel.Dock = DockStyle.Fill;
            // Docking goes from the last control added to the first: title, command bar, main panel.
            Controls.Add(_mainPanel);
            Controls.Add(_commands);
            Controls.Add(_title);
            BackColor = Color.White;
            BorderStyle = BorderStyle.FixedSingle;
            Size = new Size(640, 480);
        }

        public event EventHandler Closed;

        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        public MenuItem ActionItem
        {
            get { return _actionItem; }
        }

        public MenuItem CancelItem
        {
            get { return _cancelItem; }
        }

        public bool ActionItemEnabled
        {
            get { return _actionItemEnabled; }
            set { _actionItemEnabled = value; RefreshCommands(this, EventArgs.Empty); }
        }

        public bool CancelItemEnabled
        {
            get { return _cancelItemEnabled; }
            set { _cancelItemEnabled = value; RefreshCommands(this, EventArgs.Empty); }
        }

        public MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != null)
                    _menu.MenuItems.Changed -= RefreshCommands;
                _menu = value;
                if (_menu != null)
                    _menu.MenuItems.Changed += RefreshCommands;
                RefreshCommands(this, EventArgs.Empty);
            }
        }

        public Image Icon
        {
            get { return _title.Icon; }
            set { _title.Icon = value; }
        }

        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// A dialog with the form appearance keeps its own size and place; the others fill the parent.
        /// </summary>
        public bool FormAppearance { get; set; }

        public bool IsEventEnabled { get; set; }

        public void ShowMe(Control parent)
        {
            _closed = false;
            if (!FormAppearance)
                Bounds = parent.ClientRectangle;
            parent.Controls.Add(this);
            BringToFront();
        }

        public void CloseMe()
        {
            if (_closed)
                return;
            _closed = true;
            if (Parent != null)
                Parent.Controls.Remove(this);
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            CloseMe();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _title.Text = Text;
            base.OnTextChanged(e);
        }

        private void RefreshCommands(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(RefreshCommands), sender, e);
                return;
            }
            _commands.Controls.Clear();
            if (_cancelItemEnabled)
                AddCommand(_cancelItem);
            if (_actionItemEnabled)
                AddCommand(_actionItem);
            if (_menu != null)
            {
                foreach (MenuItem item in _menu.MenuItems)
                    AddCommand(item);
            }
        }

        private void AddCommand(MenuItem item)
        {
            item.Changed -= RefreshCommands;
            item.Changed += RefreshCommands;
            Button button = new Button();
            button.Text = item.Text;
            button.Enabled = item.Enabled;
            button.AutoSize = true;
            button.Click += delegate { item.PerformClick(); };
            _commands.Controls.Add(button);
        }
    }

    /// <summary>
    /// A pendant dialog with a row of labels above its main panel.
    /// </summary>
    public class GTPUMasterDialog_Input1 : GTPUMasterDialog
    {
        private readonly Label _labelAction = new Label();
        private readonly Label _labelDescription = new Label();
        private readonly Label _labelItem = new Label();
        private readonly Label _labelItemType = new Label();

        public GTPUMasterDialog_Input1()
        {
            FlowLayoutPanel labels = new FlowLayoutPanel();
            labels.Dock = DockStyle.Top;
            labels.Height = 50;
            labels.FlowDirection = FlowDirection.TopDown;
            foreach (Label label in new Label[] { _labelAction, _labelDescription, _labelItem, _labelItemType })
            {
                label.AutoSize = true;
                labels.Controls.Add(label);
            }
            Controls.Add(labels);
            // Docked after the title and the command bar, before the main panel.
            Controls.SetChildIndex(labels, 1);
        }

        public Label LabelAction
        {
            get { return _labelAction; }
        }

        public Label LabelDescription
        {
            get { return _labelDescription; }
        }

        public Label LabelItem
        {
            get { return _labelItem; }
        }

        public Label LabelItemType
        {
            get { return _labelItemType; }
        }
    }

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string buttonText, DialogResult dialogResult)
        {
            ButtonText = buttonText;
            DialogResult = dialogResult;
        }

        public string ButtonText { get; private set; }

        public DialogResult DialogResult { get; private set; }
    }

    /// <summary>
    /// A message box laid over the parent's window. It closes when a button is pressed and then
    /// calls the handler. It may be called from any thread.
    /// </summary>
    public static class GTPUMessageBox
    {
        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            DialogResult[] results = buttons == MessageBoxButtons.YesNo
                ? new DialogResult[] { DialogResult.Yes, DialogResult.No }
                : new DialogResult[] { DialogResult.OK };
            Show(parent, handler, text, caption, Array.ConvertAll(results, r => r.ToString()), results);
        }

        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption, MessageBoxIcon icon, string[] buttons)
        {
            Show(parent, handler, text, caption, buttons, new DialogResult[buttons.Length]);
        }

        private static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption, string[] buttons, DialogResult[] results)
        {
            Control window = parent.TopLevelControl ?? parent;
            if (window.InvokeRequired)
            {
                window.BeginInvoke(new MethodInvoker(delegate { Show(parent, handler, text, caption, buttons, results); }));
                return;
            }
            Panel box = new Panel();
            box.BorderStyle = BorderStyle.FixedSingle;
            box.BackColor = Color.WhiteSmoke;
            box.Size = new Size(440, 220);
            box.Location = new Point((window.ClientSize.Width - box.Width) / 2, (window.ClientSize.Height - box.Height) / 2);
            Label message = new Label();
            message.Text = text;
            message.Dock = DockStyle.Fill;
            message.Padding = new Padding(10);
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Bottom;
            bar.Height = 40;
            bar.FlowDirection = FlowDirection.RightToLeft;
            Label title = new TpsLabel();
            title.Text = caption;
            title.Dock = DockStyle.Top;
            title.BackColor = Color.SteelBlue;
            title.ForeColor = Color.White;
            box.Controls.Add(message);
            box.Controls.Add(bar);
            box.Controls.Add(title);
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                MessageBoxEventArgs args = new MessageBoxEventArgs(buttons[i], results[i]);
                Button button = new Button();
                button.Text = buttons[i];
                button.Click += delegate
                {
                    window.Controls.Remove(box);
                    box.Dispose();
                    if (handler != null)
                        handler(parent, args);
                };
                bar.Controls.Add(button);
            }
            window.Controls.Add(box);
            box.BringToFront();
        }
    }
}
