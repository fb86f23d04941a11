/*
 * Shows a small progress dialog over a parent control, with an action line, a header and an
 * optional wait line. The constructor builds the labels, sets their fonts and loads the default
 * texts from resources. Init then replaces the texts and picks the layout, and ShowMe centres the
 * dialog on its parent before the base class shows it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsCtrlProgressWnd : GTPUMasterDialog
    {
        public TpsCtrlProgressWnd()
        {
            try
            {
                // This must run first because it creates both labels; setting their fonts or texts
                // before it would hit null fields.
                InitializeComponent();
                LabelAction.Font = TpsFont.Font14;
                _lbWait.Font = TpsFont.Font14;
                InitializeText();
            }
            catch (Exception ex)
            {
                // A failure during setup is passed on together with the name of this type as
                // context.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlProgressWnd", ex);
            }
        }

        System.Windows.Forms.Label LabelAction;
        System.Windows.Forms.Label _lbWait;
        protected void InitializeText()
        {
            this.Text =
                    UpdateHelper.ResourceManager.GetString("VIEWCAL_TXT_PROGRESSWND");
            // Replaces the placeholder text set in InitializeComponent.
            _lbWait.Text =
                        UpdateHelper.ResourceManager.GetString("VIEWCAL_TXT_PROGRESSWND_WAIT");
        }

        /// <summary>
        /// to display
        /// </summary>
        /// <param name="newParent">mdi parent</param>
        public void ShowMe(Control newParent)
        {
            try
            {
                // Integer division centres the dialog: for a 640x480 parent and this 288x152
                // dialog, the location is (176, 164).
                this.Location = new Point((newParent.Width - this.Width) / 2, (newParent.Height - this.Height) / 2);
                base.ShowMe(newParent);
            }
            catch (DRAVEVIO.Robotics.GeneralException)
            {
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ShowMe", ex);
            }
        }

        public void Init(string actionText, string headerText, bool hideWait)
        {
            LabelAction.Text = actionText;
            this.Text = headerText;

            // When the wait line is hidden, the action label grows from 48 to 70 pixels. It starts
            // at y 22, so it takes over the area where the wait label begins, at y 78.
            if (hideWait)
            {
                _lbWait.Visible = false;
                LabelAction.Size = new System.Drawing.Size(272, 70);
            }
            else
            {
                _lbWait.Visible = true;
                LabelAction.Size = new System.Drawing.Size(272, 48);
            }
        }

        private void InitializeComponent()
        {
            this._lbWait = new System.Windows.Forms.Label();
            this.LabelAction = new System.Windows.Forms.Label();

            this.MainPanel.Controls.Add(this._lbWait);
            this.MainPanel.Controls.Add(this.LabelAction);

            // 
            // MainPanel
            // 
            this.MainPanel.Size = new System.Drawing.Size(286, 124);
            // 
            // _lbWait
            // 
            this._lbWait.Location = new System.Drawing.Point(7, 78);
            this._lbWait.Size = new System.Drawing.Size(272, 48);
            this._lbWait.Text = "Please wait!";
            this._lbWait.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LabelAction
            // 
            this.LabelAction.Location = new System.Drawing.Point(8, 22);
            this.LabelAction.Size = new System.Drawing.Size(272, 48);
            this.LabelAction.Text = "LabelAction";
            this.LabelAction.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TpsCtrlProgressWnd
            // 
            this.Size = new System.Drawing.Size(288, 152);
            this.FormAppearance = true;
        }


    }
}
