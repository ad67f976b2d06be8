/*
 * Shows a modal trial notice that reports the remaining trial days on a progress bar and makes the
 * user sit through a short countdown before it closes. ShowTrialDialog checks a re-entrancy flag
 * and a days-left threshold, then builds the dialog. The constructor splits the packed trial state
 * into days left and total days, and fills the labels, links and progress bar from the product
 * info. Pressing Close starts a timer that counts elapsed seconds, and when they reach waitSeconds
 * the tick sets DialogResult to OK. The Closing handler cancels every close that does not carry
 * that result.
 */
namespace TrialNotice {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using DevExpress.Utils;
    using System.Drawing;
    using Formatting;
    using DevExpress.XtraEditors;
    using DevExpress.LookAndFeel;
    using Devart.Shell.Common.Utils;
    using System.Runtime.CompilerServices;
    using Devart.Shell;
    using Devart.Shell.Controls;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;

    internal sealed class TrialDialog : SizeableDialog
    {
        #region Designer generated code

        private System.ComponentModel.IContainer components;
        private SimpleButton closeButton;
        private LabelControl productNameLabel;
        private System.Windows.Forms.Timer countdownTimer;
        private LabelControl secondsLabel;
        private Devart.Shell.Controls.LinkLabel feedbackLink;
        private LabelControl copyrightLabel;
        private LabelControl trialLeftLabel;
        private Devart.Shell.Controls.LinkLabel orderLink;
        private LabelControl trialCenterLabel;
        private LabelControl trialRightLabel;
        private PictureBox logoPictureBox;
        private LabelControl separatorLabel;
        private LabelControl trialFinishedLabel;
        private ProgressBarControl trialProgressBar;
        /// <summary>
        /// Seconds the countdown must run after Close is pressed; 6 while trial days remain,
        /// otherwise left at 0 so the first tick closes the dialog.
        /// </summary>
        private int waitSeconds;
        /// <summary>
        /// Incremented once per timer tick and compared against waitSeconds.
        /// </summary>
        private int elapsedSeconds;
        /// <summary>
        /// Static flag shared by all calls, so a second ShowTrialDialog issued while one dialog is
        /// already open returns at once instead of stacking another modal window.
        /// </summary>
        private static bool isShowing;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowTrialDialog(IProductInfo productInfo, int showThreshold, int trialState)
        {
            if (isShowing)
                return;
            isShowing = true;
            try
            {
                // Only the low 16 bits (days left) are compared. For example, with trialState =
                // (30 << 16) | 12 and showThreshold 14, 12 <= 14 so the dialog appears; with 20
                // days left it would not.
                if ((trialState & ushort.MaxValue) <= showThreshold)
                {
                    using (TrialDialog dialog = new TrialDialog(productInfo, trialState))
                    {
                        IWindowService windowService = ServiceManager.TryGetService<IWindowService>();
                        // Falls back to no owner when no window service is registered, and
                        // ShowDialog then picks its default owner.
                        IWin32Window owner = windowService == null ? null : windowService.DialogOwner;
                        dialog.ShowDialog(owner);
                    }
                }
            }
            finally
            {
                // Reset in finally so that an exception while building or showing the dialog does
                // not block every later call.
                isShowing = false;
            }
        }

        /// <summary>
        /// A 1 ms first interval makes the first tick fire almost as soon as Close is pressed.
        /// </summary>
        private readonly static int InitialInterval = 1;

        /// <summary>
        /// Later ticks run about a second apart.
        /// </summary>
        private readonly static int TickInterval = 998;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TrialDialog(IProductInfo productInfo, int trialState)
        {
            InitializeComponent();
            ApplyLocalization();
            this.SuspendLayout();
            // trialState packs days left in the low 16 bits and total trial days in the high 16
            // bits.
            int daysLeft = trialState & ushort.MaxValue;
            int
                totalDays = trialState >> 16;
            // An expired trial swaps the day labels and progress bar for the single finished
            // message.
            if (daysLeft == 0)
            {
                trialCenterLabel.Visible = false;
                trialLeftLabel.Visible = false;
                trialRightLabel.Visible = false;
                trialFinishedLabel.Visible = true;
                trialProgressBar.Visible = false;
            }

            trialCenterLabel.Font = VisualStyleConstants.FontUIBold;
            trialFinishedLabel.Font = VisualStyleConstants.FontUIBold;
            Devart.Shell.Common.Utils.WinUtils.FixFPU();
            productNameLabel.Font = new Font(VisualStyleConstants.FontUI.FontFamily, 13f);
            trialProgressBar.Font = new Font(trialProgressBar.Font.FontFamily, 10, FontStyle.Bold);

            // Leaves no control focused when the dialog opens; the Close button is also excluded
            // from tab order.
            this.ActiveControl = null;

            string
                copyright = productInfo.GetString(ProductInfoString.Copyright);
            if (string.IsNullOrEmpty(copyright))
                copyright = GetLocalizedString("Q29weXJpZ2h0");
            copyrightLabel.Text = copyright;

            if (productInfo != null)
                logoPictureBox.Image = productInfo.GetImage(ProductImage.Logo);
            productNameLabel.Text = productInfo.GetString(ProductInfoString.ProductName);
            productNameLabel.AutoSize = true;

            // Each link spans its whole text, and its LinkData holds the target string that
            // LinkLabelLinkClicked opens.
            orderLink.Links.Add(0, orderLink.Text.Length, productInfo.GetString(ProductInfoString.Order));
            feedbackLink.Links.Add(0, feedbackLink.Text.Length, productInfo.GetString(ProductInfoString.FeedBack));

            if (daysLeft > 0)
                waitSeconds = 6;

            trialProgressBar.Properties.Maximum = totalDays;
            IFormatProvider formatter =
                new DaysLeftFormatter(daysLeft, totalDays);
            // The bar fills with days used: 30 total and 12 left gives Position 18 of Maximum 30.
            trialProgressBar.Position = totalDays - daysLeft;
            // FormatType.Custom with DaysLeftFormatter as provider means the bar's title text
            // comes from that formatter in both display and edit modes.
            trialProgressBar.Properties.DisplayFormat.FormatType = FormatType.Custom;
            trialProgressBar.Properties.DisplayFormat.Format = formatter;
            trialProgressBar.Properties.EditFormat.FormatType = FormatType.Custom;
            trialProgressBar.Properties.EditFormat.Format = formatter;

            this.ResumeLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The dialog disposes the logo image it was given along with its own components.
                if (logoPictureBox.Image != null)
                {
                    logoPictureBox.Image.Dispose();
                }

                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.closeButton = new SimpleButton();
            this.productNameLabel = new LabelControl();
            this.orderLink = new Devart.Shell.Controls.LinkLabel();
            this.countdownTimer = new System.Windows.Forms.Timer(this.components);
            this.secondsLabel = new LabelControl();
            this.feedbackLink = new Devart.Shell.Controls.LinkLabel();
            this.copyrightLabel = new LabelControl();
            this.trialLeftLabel = new LabelControl();
            this.trialCenterLabel = new LabelControl();
            this.trialRightLabel = new LabelControl();
            this.logoPictureBox = new PictureBox();
            this.separatorLabel = new LabelControl();
            this.trialFinishedLabel = new LabelControl();
            this.trialProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)(this.trialProgressBar.Properties)).BeginInit();
            this.SuspendLayout();
            this.closeButton.Location = new Point(176, 165);
            this.closeButton.Name = "button1";
            this.closeButton.Size = new Size(75, 25);
            this.closeButton.TabIndex = 0;
            this.closeButton.TabStop = false;
            this.closeButton.Click += CloseButtonClick;
            // 
            // label1
            // 
            this.productNameLabel.AutoSize = true;
            this.productNameLabel.Location = new Point(83, 16);
            this.productNameLabel.Name = "label1";
            this.productNameLabel.TabIndex = 1;
            // 
            // label2
            // 
            this.orderLink.Location = new Point(82, 111);
            this.orderLink.Name = "label2";
            this.orderLink.Size = new Size(250, 14);
            this.orderLink.TabStop = false;
            this.orderLink.LinkClicked += LinkLabelLinkClicked;
            this.orderLink.LinkBehavior = LinkBehavior.HoverUnderline;
            this.orderLink.TextAlign = ContentAlignment.TopCenter;
            // 
            // timer1
            // 
            this.countdownTimer.Interval = InitialInterval;
            this.countdownTimer.Tick += CountdownTimerTick;
            // 
            // label3
            // 
            this.secondsLabel.AutoSize = true;
            this.secondsLabel.Location = new Point(260, 172);
            this.secondsLabel.Name = "label3";
            this.secondsLabel.Size = new Size(67, 14);
            this.secondsLabel.TabIndex = 2;
            this.secondsLabel.Visible = false;
            // 
            // label4
            // 
            this.feedbackLink.Location = new Point(82, 128);
            this.feedbackLink.Name = "label4";
            this.feedbackLink.Size = new Size(250, 14);
            this.feedbackLink.TabStop = false;
            this.feedbackLink.TextAlign = ContentAlignment.MiddleCenter;
            this.feedbackLink.LinkClicked += LinkLabelLinkClicked;
            this.feedbackLink.LinkBehavior = LinkBehavior.HoverUnderline;
            this.feedbackLink.TextAlign = ContentAlignment.TopCenter;
            // 
            // label5
            // 
            this.copyrightLabel.AutoSize = true;
            this.copyrightLabel.Location = new Point(82, 44);
            this.copyrightLabel.Name = "label5";
            this.copyrightLabel.Size = new Size(250, 14);
            this.copyrightLabel.TabIndex = 5;
            this.copyrightLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            // 
            // label6
            // 
            this.trialLeftLabel.AutoSize = true;
            this.trialLeftLabel.Location = new Point(102, 64);
            this.trialLeftLabel.Name = "label6";
            this.trialLeftLabel.Size = new Size(73, 14);
            this.trialLeftLabel.TabIndex = 6;
            // 
            // label7
            // 
            this.trialCenterLabel.AutoSize = true;
            this.trialCenterLabel.ForeColor = Color.Red;
            this.trialCenterLabel.Location = new Point(174, 64);
            this.trialCenterLabel.Name = "label7";
            this.trialCenterLabel.Size = new Size(72, 14);
            this.trialCenterLabel.TabIndex = 22;
            // 
            // label8
            // 
            this.trialRightLabel.AutoSize = true;
            this.trialRightLabel.Location = new Point(246, 64);
            this.trialRightLabel.Name = "label8";
            this.trialRightLabel.Size = new Size(79, 14);
            this.trialRightLabel.TabIndex = 23;
            // 
            // pictureBox1
            // 
            this.logoPictureBox.Location = new Point(16, 16);
            this.logoPictureBox.Name = "pictureBox1";
            this.logoPictureBox.Size = new Size(48, 48);
            this.logoPictureBox.TabIndex = 24;
            this.logoPictureBox.TabStop = false;
            // 
            // label9
            // 
            this.separatorLabel.Location = new Point(9, 149);
            this.separatorLabel.Name = "label9";
            this.separatorLabel.Size = new Size(408, 2);
            this.separatorLabel.TabIndex = 25;
            // 
            // label10
            // 
            this.trialFinishedLabel.ForeColor = Color.Red;
            this.trialFinishedLabel.Location = new Point(82, 77);
            this.trialFinishedLabel.Name = "label10";
            this.trialFinishedLabel.Size = new Size(250, 14);
            this.trialFinishedLabel.TabIndex = 26;
            this.trialFinishedLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.trialFinishedLabel.Visible = false;
            // 
            // progress1
            // 
            this.trialProgressBar.Location = new Point(50, 84);
            this.trialProgressBar.Name = "progress1";
            this.trialProgressBar.Properties.Minimum = 0;
            this.trialProgressBar.Size = new Size(326, 24);
            this.trialProgressBar.TabIndex = 27;
            this.trialProgressBar.TabStop = false;
            this.trialProgressBar.Properties.LookAndFeel.Style = LookAndFeelStyle.UltraFlat;
            this.trialProgressBar.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
            this.trialProgressBar.Properties.LookAndFeel.UseWindowsXPTheme = false;
            this.trialProgressBar.Properties.StartColor = Color.FromArgb(0x78, 0xff, 0x00);
            this.trialProgressBar.Properties.EndColor = Color.FromArgb(0xff, 0x5a, 0x00);
            this.trialProgressBar.Properties.Appearance.BackColor = SystemColors.Window;
            this.trialProgressBar.Properties.Appearance.ForeColor = SystemColors.WindowText;
            this.trialProgressBar.Properties.Appearance.Options.UseBackColor = true;
            this.trialProgressBar.Properties.Appearance.Options.UseForeColor = true;
            this.trialProgressBar.Properties.ProgressViewStyle = ProgressViewStyle.Broken;
            this.trialProgressBar.Properties.ShowTitle = true;
            this.trialProgressBar.Properties.ReadOnly = true;
            // 
            // Form1
            // 
            this.ClientSize = new Size(426, 205);
            this.ControlBox = false;
            this.Controls.AddRange(new Control[] { this.separatorLabel, this.logoPictureBox, this.trialRightLabel, this.trialCenterLabel, this.trialLeftLabel, this.orderLink, this.secondsLabel, this.trialFinishedLabel, this.copyrightLabel, this.feedbackLink, this.productNameLabel, this.trialProgressBar, this.closeButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "form1";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Closing += DialogClosing;
            ((System.ComponentModel.ISupportInitialize)(this.trialProgressBar.Properties)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyLocalization()
        {
            this.closeButton.Text = GetLocalizedString("VHJpYWxGb3JtX2J0Q2xvc2VfVGV4dA==");
            productNameLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiUHJvZHVjdE5hbWVfVGV4dA==");
            orderLink.Text = GetLocalizedString("VHJpYWxGb3JtX2xiT3JkZXJfVGV4dA==");
            secondsLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiU2Vjb25kc19UZXh0");
            feedbackLink.Text = GetLocalizedString("VHJpYWxGb3JtX2xiRmVlZEJhY2tfVGV4dA==");
            trialLeftLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxMZWZ0X1RleHQ=");
            trialCenterLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxDZW50ZXJfVGV4dA==");
            trialRightLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxSaWdodF9UZXh0");
            trialFinishedLabel.Text = GetLocalizedString("VHJpYWxGb3JtX2xiVHJpYWxGaW5pc2hlZF9UZXh0");
            Text = GetLocalizedString("VHJpYWxGb3JtX3RoaXNfVGV4dA==");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseButtonClick(object sender, EventArgs args)
        {
            // The visible countdown label marks a countdown already in progress, so only the first
            // click starts the timer.
            if (!secondsLabel.Visible)
            {
                closeButton.Enabled = false;
                // With no wait the label stays hidden and the next tick closes the dialog
                // immediately.
                secondsLabel.Visible = waitSeconds != 0;
                countdownTimer.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CountdownTimerTick(object sender, EventArgs args)
        {
            // After the near-immediate first tick, the interval switches to the normal pace. With
            // waitSeconds 6, the ticks show 5, 4, 3, 2, 1 and the sixth tick closes the dialog,
            // about five seconds after the click.
            if (waitSeconds != 0 && countdownTimer.Interval <= InitialInterval)
                countdownTimer.Interval = TickInterval;
            if (++elapsedSeconds >= waitSeconds)
            {
                countdownTimer.Stop();
                // Setting DialogResult on the modal form closes it, and DialogClosing lets this
                // close through.
                DialogResult = DialogResult.OK;
            }
            else
            {
                // The localized text is used as a format string, with the remaining seconds as its
                // argument.
                secondsLabel.Text = string.Format(ServiceManager.CultureInfo, GetLocalizedString("VHJpYWxGb3JtX2xiU2Vjb25kc19UZXh0"),
                    waitSeconds - elapsedSeconds);
                // Forces an immediate repaint so that the count refreshes while the timer runs.
                secondsLabel.Update();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DialogClosing(object sender, CancelEventArgs args)
        {
            // Cancels Alt+F4 and any other close attempt unless the countdown has set DialogResult
            // to OK.
            args.Cancel = DialogResult != DialogResult.OK;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs args)
        {
            // Opens the string stored in the clicked link's LinkData and marks that link as
            // visited.
            MiscUtils.OpenLinkNewWindow(args.Link.LinkData.ToString());
            args.Link.Visited = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetLocalizedString(string key)
        {
            try
            {
                // The key is decoded from Base64 and looked up as a string resource of
                // DaysLeftFormatter.ResourceClass.
                return new StringResourceAttribute(DaysLeftFormatter.ResourceClass, MiscUtils.FromBase64(key)).GetValue();
            }
            catch
            {
                // Any failure while decoding or looking up the key yields an empty string instead
                // of an exception.
                return string.Empty;
            }
        }
    }
}
