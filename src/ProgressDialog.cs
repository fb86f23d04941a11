using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A custom implementation of a iTaf TP dialog 
	/// for presenting indeterminate progress for lengthy tasks.
	/// </summary>
	internal class ProgressDialog : TpsControl, ITacDialog
	{
        /// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components = null;

        private DRAVEVIO.Robotics.Tps.Windows.Forms.TpsCtrlTitlePanel title;
        /// <summary>
        /// The site is kept as object and cast on each use. Open casts it to ITafSite and
        /// ITafTPDialogSite, so it must implement both.
        /// </summary>
        private object _iTafSite;
        /// <summary>
        /// Stays null until Open succeeds. Close uses that null to skip CloseDialog on a dialog
        /// that was never opened.
        /// </summary>
        private DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.TacContainerContext _tacContainerContxt = null;
        private TpsLabel msg;
        private System.Windows.Forms.Timer timer;
        private ProgressBar bar;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ProgressDialog"/> class.
        /// </summary>
        /// <param name="site">The current iTaf site.</param>
		public ProgressDialog(object site)
		{
			_iTafSite = site;

            InitializeComponent();
		}


        /// <summary>
        /// Opens this dialog in the specified parent.
        /// </summary>
        /// <param name="parent">The parent control.</param>
        public void Open(Control parent)
		{
            // start a timacontainercontext with registred sender and the control to shown in dialog.
            ((ITafSite)_iTafSite).GetContainerContext(parent, out _tacContainerContxt);
            // get the dialog site
            TacDialogStatus status;
            ((ITafTPDialogSite)_iTafSite).OpenDialog(ref _tacContainerContxt, this, out status);
            // The timer starts only once the dialog is open, so the bar sits still until then.
            timer.Enabled = true;     //start timer
		}

        /// <summary>
        /// Closes the current instance.
        /// </summary>
		public void Close()
		{
			// Close may be called from a worker thread. Delete runs on the thread pool, so the
			// call is marshalled to the UI thread here.
			if (this.InvokeRequired)
			{
                Invoke(new EventHandler(Close), new object[] { this, EventArgs.Empty });
			}
			else
			{
                Close(this, EventArgs.Empty);
			}
		}


        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
		{
			get
			{
				return msg.Text;
			}
			set
			{
				msg.Text = value;
			}
		}

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
		public string Title
		{
			get
			{
				return title.Text;
			}
			set
			{
				title.Text = value;
			}
		}

        /// <summary>
        /// Gets or sets the timer interval.
        /// </summary>
        /// <value>The timer interval.</value>
		public int TimerInterval
		{
			get
			{
                return timer.Interval;
			}
			set
			{
                timer.Interval = value;
			}
		}


        /// <summary>
        /// Stops the timer, closes the dialog in the site if one was opened, and then disposes this
        /// control. Do not use the instance after this.
        /// </summary>
        private void Close(object sender, EventArgs args)
        {	
            timer.Enabled = false;  //stop timer

            object data;
            
            // close the form, if active is closed all open dialogs.
            if (_tacContainerContxt != null)
            ( (ITafTPDialogSite)_iTafSite).CloseDialog(ref _tacContainerContxt, this, out data);

            Dispose();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Steps the bar by 5 on each tick and wraps to Minimum after Maximum. With the default
            // range of 0 to 100, that is 20 ticks per sweep, or 20 s at a 1000 ms interval.
            int vNext = bar.Value + 5;

            if (vNext > bar.Maximum)
                bar.Value = bar.Minimum;
            else
                bar.Value = vNext; 
        }

        #region ITacDialog Members
        /// <summary>
        /// The site drives opening and closing, so these interface members do nothing and return no
        /// result.
        /// </summary>
        void ITacDialog.OpenDialog()
        {
        }

        void ITacDialog.CloseDialog(out object dialogResultObject)
        {
            dialogResultObject = null;
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.title = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsCtrlTitlePanel();
            this.msg = new DRAVEVIO.Robotics.Tps.Windows.Forms.TpsLabel();
            this.timer = new System.Windows.Forms.Timer();
            this.bar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            //
            // title

            this.title.BackColor = System.Drawing.Color.Blue;
            this.title.Font = TpsFont.Font12b;
            this.title.FormAppearance = true;
            this.title.Icon = null;
            this.title.Location = new System.Drawing.Point(0, 0);
            this.title.Size = new System.Drawing.Size(300, 24);
            this.title.TabIndex = 1;
            this.title.Title = "Title";
            //
            // msg
            //
            this.msg.Font = TpsFont.Font12b;
            this.msg.Location = new System.Drawing.Point(30, 40);
            this.msg.Size = new System.Drawing.Size(240, 80);
            this.msg.TabIndex = 1;
            this.msg.TextAlignment = System.Drawing.ContentAlignment.TopLeft;
            this.msg.Title = "Message...";
            this.msg.WordWrap = true;
            //
            // timer
            //
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // bar
            // 
            this.bar.Location = new System.Drawing.Point(29, 150);
            this.bar.Name = "bar";
            this.bar.Size = new System.Drawing.Size(242, 20);
            //
            // ProgressDialog
            //

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.bar);
            this.Controls.Add(this.title);
            this.Controls.Add(this.msg);
            this.Size = new System.Drawing.Size(300, 200);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
