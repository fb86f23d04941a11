using System;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Message form for create system.
    /// </summary>
    public class TpsCtrlMessageFrm : GTPUMasterDialog
    {
        /// <summary>
        /// Message label placed on MainPanel at (80, 80); DRAVEVIOInit can move it up to (80, 50).
        /// </summary>
        private System.Windows.Forms.Label tbMsg;
        /// <summary>
        /// Constructor
        /// </summary>
        public TpsCtrlMessageFrm()
        {
            try
            {
                // GeneralException is passed on through ReThrowException, and any other exception
                // is wrapped by GenerateException.
                InitializeComponent();
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsControlPanelTouchScreen", ex);
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsControlPanelTouchScreen", ex);
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            tbMsg = new System.Windows.Forms.Label();
            tbMsg.Location = new System.Drawing.Point(80, 80);
            tbMsg.Size = new System.Drawing.Size(475, 200);
            tbMsg.Font = TpsFont.Font12b;
            MainPanel.Controls.Add(tbMsg);

            ActionItemEnabled = true;
            CancelItemEnabled = true;

            ActionItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_ACTIONTEXT");
            CancelItem.Text = UpdateHelper.ResourceManager.GetString("VIEWUPDATE_BUTTON_CANCELTEXT");

            Menu = new MainMenu();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The base dispose runs first, and only afterwards is the label reference dropped. The
            // label itself belongs to MainPanel's control collection.
            base.Dispose(disposing);
            
            if (disposing)
            {
                if (tbMsg != null)
                {
                    this.tbMsg = null;
                }
            }
        }

        /// <summary>
        /// Occurs when an action (OK) is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ActionItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The OK result has to be set before CloseMe so the caller sees it once the dialog
                // closes.
                DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }
        /// <summary>
        /// Function to fill the text box with message and offset setting.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="offset"></param>
        public void DRAVEVIOInit(string text, bool offset) 
        {
            // When offset is true the label starts 30 pixels higher, at y = 50 instead of 80,
            // which leaves room for longer text. The label is only ever moved up, never back down.
            if (offset)
              tbMsg.Location = new System.Drawing.Point(80, 50);

            tbMsg.Text = text;
        }
    }


}
