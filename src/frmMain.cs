/*
 * Relays SMS between the phone and a web service and texts an admin number about phone events. The
 * constructor subscribes to battery and incoming-call state and loads settings through Config.
 * Start saves the settings and then starts a timer; each tick pulls pending outgoing messages from
 * the service, sends them and reports each result back. If receiving was checked at Start, a
 * MessageInterceptor posts each incoming SMS to the same service. Stop disposes these, and Config
 * keeps the settings in a key=value file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
using Microsoft.WindowsMobile.Status;
namespace Bramero.MobileSMS
{
    /// <summary>
    /// Holds the running state: the polling timer, the interceptor and the state watchers. While
    /// running, the read-only settings controls act as the running flag.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Number of the caller while a call is ringing; empty means no missed-call text is
        /// pending.
        /// </summary>
        string LastNo = "";
        private Config conf = new Config();
        /// <summary>
        /// The battery and call watchers are live from construction, so their texts go out whether
        /// or not Start was pressed. If the settings file can't be read, the designer defaults stay
        /// and the error is shown in the status.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
            Closing += new CancelEventHandler(frmMain_Closing);
            Closed += new EventHandler(frmMain_Closed);
            stBatery = new SystemState(SystemProperty.PowerBatteryStrength);
            stBatery.Changed += new ChangeEventHandler(stBatery_Changed);
            stCall = new SystemState(SystemProperty.PhoneIncomingCall);
            stCall.Changed += new ChangeEventHandler(stCall_Changed);
            try
            {
                ConfigRead();
            }
            catch (Exception ex)
            {
                Status("błąd zapisu ustawień" + ex.Message);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuStart = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.txtProfile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDataUrl = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtInterval = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.chkRecive = new System.Windows.Forms.CheckBox();
            this.chkSend = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtAdminNo = new System.Windows.Forms.TextBox();
            this.chkReminsIncomingCall = new System.Windows.Forms.CheckBox();
            this.chkReminWhenClosing = new System.Windows.Forms.CheckBox();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPass = new System.Windows.Forms.TextBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuStart);
            this.mainMenu1.MenuItems.Add(this.menuExit);
            // 
            // menuStart
            // 
            this.menuStart.Text = "Start";
            this.menuStart.Click += new System.EventHandler(this.menuStart_Click);
            // 
            // menuExit
            // 
            this.menuExit.Text = "Koniec";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // txtProfile
            // 
            this.txtProfile.Location = new System.Drawing.Point(108, 0);
            this.txtProfile.Name = "txtProfile";
            this.txtProfile.Size = new System.Drawing.Size(133, 21);
            this.txtProfile.TabIndex = 0;
            this.txtProfile.Text = "SMS";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(7, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Profil";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Źródło danych";
            // 
            // txtDataUrl
            // 
            this.txtDataUrl.Location = new System.Drawing.Point(108, 40);
            this.txtDataUrl.Multiline = true;
            this.txtDataUrl.Name = "txtDataUrl";
            this.txtDataUrl.Size = new System.Drawing.Size(133, 52);
            this.txtDataUrl.TabIndex = 3;
            this.txtDataUrl.Text = "http://192.168.33.62/BrameroData.asmx";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Interwał [sek]";
            // 
            // txtInterval
            // 
            this.txtInterval.Location = new System.Drawing.Point(108, 20);
            this.txtInterval.Name = "txtInterval";
            this.txtInterval.Size = new System.Drawing.Size(49, 21);
            this.txtInterval.TabIndex = 7;
            this.txtInterval.Text = "10";
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.Red;
            this.lblStatus.Location = new System.Drawing.Point(7, 8);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(233, 16);
            this.lblStatus.Text = "Zatrzymany";
            // 
            // chkRecive
            // 
            this.chkRecive.Checked = true;
            this.chkRecive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRecive.Location = new System.Drawing.Point(5, 131);
            this.chkRecive.Name = "chkRecive";
            this.chkRecive.Size = new System.Drawing.Size(100, 20);
            this.chkRecive.TabIndex = 11;
            this.chkRecive.Text = "Odbieranie";
            // 
            // chkSend
            // 
            this.chkSend.Checked = true;
            this.chkSend.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSend.Location = new System.Drawing.Point(101, 131);
            this.chkSend.Name = "chkSend";
            this.chkSend.Size = new System.Drawing.Size(100, 20);
            this.chkSend.TabIndex = 12;
            this.chkSend.Text = "Wysyłanie";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 93);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 20);
            this.label4.Text = "Nr administ.";
            // 
            // txtAdminNo
            // 
            this.txtAdminNo.Location = new System.Drawing.Point(108, 91);
            this.txtAdminNo.Name = "txtAdminNo";
            this.txtAdminNo.Size = new System.Drawing.Size(133, 21);
            this.txtAdminNo.TabIndex = 18;
            this.txtAdminNo.Text = "+48500100200";
            // 
            // chkReminsIncomingCall
            // 
            this.chkReminsIncomingCall.Location = new System.Drawing.Point(5, 112);
            this.chkReminsIncomingCall.Name = "chkReminsIncomingCall";
            this.chkReminsIncomingCall.Size = new System.Drawing.Size(208, 20);
            this.chkReminsIncomingCall.TabIndex = 24;
            this.chkReminsIncomingCall.Text = "Powiadamiaj o poł. przychodz.";
            // 
            // chkReminWhenClosing
            // 
            this.chkReminWhenClosing.Checked = true;
            this.chkReminWhenClosing.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkReminWhenClosing.Location = new System.Drawing.Point(5, 150);
            this.chkReminWhenClosing.Name = "chkReminWhenClosing";
            this.chkReminWhenClosing.Size = new System.Drawing.Size(208, 20);
            this.chkReminWhenClosing.TabIndex = 30;
            this.chkReminWhenClosing.Text = "Powiadom o zamknięciu";
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(7, 26);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(231, 213);
            this.txtLog.TabIndex = 36;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.None;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 265);
            this.tabControl1.TabIndex = 42;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lblStatus);
            this.tabPage1.Controls.Add(this.txtLog);
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(240, 242);
            this.tabPage1.Text = "Status";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.btnTest);
            this.tabPage2.Controls.Add(this.txtPass);
            this.tabPage2.Controls.Add(this.txtUser);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.chkReminWhenClosing);
            this.tabPage2.Controls.Add(this.txtProfile);
            this.tabPage2.Controls.Add(this.chkReminsIncomingCall);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.txtAdminNo);
            this.tabPage2.Controls.Add(this.txtDataUrl);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.chkSend);
            this.tabPage2.Controls.Add(this.txtInterval);
            this.tabPage2.Controls.Add(this.chkRecive);
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(240, 242);
            this.tabPage2.Text = "Ustawienia";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(7, 177);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(66, 20);
            this.label5.Text = "User";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(7, 198);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 20);
            this.label6.Text = "Password";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(108, 177);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(129, 21);
            this.txtUser.TabIndex = 44;
            // 
            // txtPass
            // 
            this.txtPass.Location = new System.Drawing.Point(108, 197);
            this.txtPass.Name = "txtPass";
            this.txtPass.PasswordChar = '*';
            this.txtPass.Size = new System.Drawing.Size(129, 21);
            this.txtPass.TabIndex = 45;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(108, 219);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(129, 20);
            this.btnTest.TabIndex = 46;
            this.btnTest.Text = "Test połączenia";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi; 
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl1);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.Text = "Bramero.Messenger Mobile";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Closing is refused while running or testing, because txtDataUrl is read-only only
        /// between SetReadOnlyControl(true) and SetReadOnlyControl(false).
        /// </summary>
        private void frmMain_Closing(object sender, CancelEventArgs e)
        {
            if (txtDataUrl.ReadOnly)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// The form is already closed, so a send failure is ignored.
        /// </summary>
        private void frmMain_Closed(object sender, EventArgs e)
        {
            if (this.chkReminWhenClosing.Checked)
            {
                try
                {
                    SmsMessage m = new SmsMessage(txtAdminNo.Text, "Zamykanie aplikacji !!");
                    m.Send();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Start and Stop are told apart by the menu text, which SetReadOnlyControl switches. The
        /// settings are saved before either branch, so a run always starts from saved values even
        /// when the save itself fails.
        /// </summary>
        private void menuStart_Click(object sender, EventArgs e)
        {
            try
            {
                ConfigSave();
            }
            catch (Exception ex)
            {
                Status("błąd zapisu ustawień" + ex.Message);
            }
            try
            {
                if (menuStart.Text == "Start")
                {
                    SetReadOnlyControl(true);
                    t = new Timer();
                    t.Tick += new EventHandler(t_Tick);
                    // The interval is read in seconds, for example "10" becomes 10000 ms.
                    // Non-numeric text throws here after the controls were locked, and the catch
                    // unlocks them again.
                    t.Interval = int.Parse(txtInterval.Text) * 1000;
                    t.Enabled = true;
                    // Receiving is decided once at Start; changing the box later has no effect
                    // until the next Start.
                    if (chkRecive.Checked)
                    {
                        mi = new MessageInterceptor();
                        mi.MessageReceived += new MessageInterceptorEventHandler(mi_MessageReceived);
                    }
                }
                else
                {
                    // Clearing t tells a tick already in progress not to re-arm the timer.
                    t.Enabled = false;
                    t = null;
                    if (mi != null) mi.Dispose();
                    mi = null;
                    SetReadOnlyControl(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                SetReadOnlyControl(false);
            }
        }
        /// <summary>
        /// Exit is disabled while running, so this runs only when stopped; a save failure here is
        /// not caught.
        /// </summary>
        private void menuExit_Click(object sender, EventArgs e)
        {
            ConfigSave();
            Close();
        }
        private void stCall2_Changed(object sender, ChangeEventArgs args)
        {
            if (SystemState.PhoneCallCalling)
            {
            }
        }
        /// <summary>
        /// Ringing stores the number and returns. When the ring state drops, one text goes out if a
        /// number was stored and the option is on. Example: a call from +48123 stores "+48123"; the
        /// end of the ring sends "Dzwonił +48123" and clears LastNo.
        /// </summary>
        private void stCall_Changed(object sender, ChangeEventArgs args)
        {
            if (SystemState.PhoneIncomingCall)
            {
                LastNo = SystemState.PhoneIncomingCallerNumber;
                return;
            }
            if (!SystemState.PhoneIncomingCall)
            {
                if (LastNo != "")
                {
                    if (chkReminsIncomingCall.Checked)
                    {
                        SmsMessage m = new SmsMessage(txtAdminNo.Text, "Dzwonił " + LastNo);
                        m.Send();
                    }
                    LastNo = "";
                }
            }
        }
        /// <summary>
        /// Sends on every battery change event while the level stays Low or VeryLow, so several
        /// texts can follow one another.
        /// </summary>
        private void stBatery_Changed(object sender, ChangeEventArgs args)
        {
            if (SystemState.PowerBatteryStrength == BatteryLevel.Low ||
                SystemState.PowerBatteryStrength == BatteryLevel.VeryLow)
            {
                SmsMessage m = new SmsMessage(txtAdminNo.Text, "Bateria zdycha !");
                m.Send();
            }
        }
        /// <summary>
        /// Each call builds a new service proxy with the current credentials and URL. The messages
        /// for the profile in txtProfile are fetched in one request, and each outcome is written
        /// back with UpdateSMS.
        /// </summary>
        private void Send()
        {
            Status("Wysyłanie ...");
            try
            {
                Bramero.MobileSMS.BrameroData.BrameroData d = new Bramero.MobileSMS.BrameroData.BrameroData();
                Bramero.MobileSMS.BrameroData.UserCredentials uc = new Bramero.MobileSMS.BrameroData.UserCredentials();
                uc.userName = txtUser.Text;
                uc.password = txtPass.Text;
                d.UserCredentialsValue = uc;
                d.Url = txtDataUrl.Text;
                Bramero.MobileSMS.BrameroData.dtNL_Mails[] dt = d.GetSmsToSend(txtProfile.Text);
                // A null result means nothing to send.
                if (dt != null)
                {
                    SmsMessage m;
                    foreach (Bramero.MobileSMS.BrameroData.dtNL_Mails r in dt)
                    {
                        // The try is per message, so one failed message does not stop the rest of
                        // the batch.
                        try
                        {
                            m = new SmsMessage(r.F_Recipient, r.F_HtmlBody);
                            m.Send();
                            r.F_Status = "Sended";
                            r.F_SendDate = DateTime.Now;
                            d.UpdateSMS(r);
                        }
                        catch (Exception ex)
                        {
                            // The count grows until it passes 3. Starting from 0, failures one to
                            // four raise it to 4, and the fifth marks the status "Error" while the
                            // count stays 4.
                            if (r.F_ErrorCount > 3)
                            {
                                r.F_Status = "Error";
                            }
                            else
                            {
                                r.F_ErrorCount = r.F_ErrorCount + 1;
                            }
                            r.F_ErrorMessage = ex.Message;
                            d.UpdateSMS(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Status(ex.Message);
            }
        }
        /// <summary>
        /// Builds a new record with d.New(), fills it from the incoming SMS and stores it with
        /// UpdateSMS. Failures go only to the status line.
        /// </summary>
        private void mi_MessageReceived(object sender, MessageInterceptorEventArgs e)
        {
            Status("Odbieranie ...");
            try
            {
                Bramero.MobileSMS.BrameroData.BrameroData d = new Bramero.MobileSMS.BrameroData.BrameroData();
                Bramero.MobileSMS.BrameroData.UserCredentials uc = new Bramero.MobileSMS.BrameroData.UserCredentials();
                uc.userName = txtUser.Text;
                uc.password = txtPass.Text;
                d.UserCredentialsValue = uc;
                d.Url = txtDataUrl.Text;
                Bramero.MobileSMS.BrameroData.dtNL_Mails r = d.New();
                r.F_MailID = Guid.NewGuid().ToString();
                SmsMessage msg = (SmsMessage)e.Message;
                // When a display name is wrapped around the number, the name, quotes, angle
                // brackets and spaces are stripped. Example: name "Office", address "\"Office\"
                // <+48123>" gives "+48123".
                if (msg.From.Address != msg.From.Name)
                {
                    r.F_Recipient = msg.From.Address.Replace(msg.From.Name, "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace(" ", "");
                }
                else
                {
                    r.F_Recipient = msg.From.Address;
                }
                r.F_HtmlBody = msg.Body;
                r.F_isSMS = true;
                r.F_SendDate = msg.Received;
                r.F_Status = "Received";
                r.F_CREDATE = DateTime.Now;
                // Example: profile "SMS" gives "SMS_MOBILE".
                r.F_CREUSER = txtProfile.Text + "_MOBILE";
                d.UpdateSMS(r);
                msg.Read = true;
                e.Message.Read = true;
            }
            catch (Exception ex)
            {
                Status(ex.Message);
            }
        }
        /// <summary>
        /// Writes the status label and prepends a timestamped line to the log, so the newest entry
        /// comes first. Past 10000 characters the log is cut down to "..." before the new line is
        /// added.
        /// </summary>
        private void Status(string _Text)
        {
            lblStatus.Text = _Text;
            if (txtLog.Text.Length > 10000)
            {
                txtLog.Text = "...";
            }
            txtLog.Text = DateTime.Now.ToString("HH:mm:ss") + " " + _Text + "\r\n" + txtLog.Text;
            // Repaints during long synchronous work, and also lets pending clicks run inside the
            // caller.
            Application.DoEvents();
        }
        /// <summary>
        /// Locks every setting and the test button while running, and shows a green "Stop" state.
        /// Unlocking restores a red "Start" state, and both also log a status line.
        /// </summary>
        private void SetReadOnlyControl(bool _ReadOnly)
        {
            txtDataUrl.ReadOnly = _ReadOnly;
            txtInterval.ReadOnly = _ReadOnly;
            txtProfile.ReadOnly = _ReadOnly;
            menuExit.Enabled = !_ReadOnly;
            chkRecive.Enabled = !_ReadOnly;
            chkSend.Enabled = !_ReadOnly;
            chkReminsIncomingCall.Enabled = !_ReadOnly;
            txtAdminNo.ReadOnly = _ReadOnly;
            chkReminWhenClosing.Enabled = !_ReadOnly;
            txtUser.ReadOnly = _ReadOnly;
            txtPass.ReadOnly = _ReadOnly;
            btnTest.Enabled = !_ReadOnly;
            if (_ReadOnly)
            {
                lblStatus.BackColor = Color.Green;
                menuStart.Text = "Stop";
                Status("Uruchomiony");
            }
            else
            {
                lblStatus.BackColor = Color.Red;
                menuStart.Text = "Start";
                Status("Zatrzymany");
            }
            Application.DoEvents();
        }
        private void t_Tick(object sender, EventArgs e)
        {
            // Disarming first keeps ticks from piling up when a send round takes longer than the
            // interval.
            t.Enabled = false;
            try
            {
                if (chkSend.Checked)
                {
                    Send();
                }
                Status("Uruchomiony");
            }
            catch (Exception) { }
            // Re-enabled after the try, so one failed round does not stop later polling. Stop, taken
            // by DoEvents in Status during the round, leaves no timer to re-enable.
            if (t != null) t.Enabled = true;
        }
        /// <summary>
        /// Odczytywanie ustawień z pliku ustawień
        /// </summary>
        private void ConfigRead()
        {
            // Checkboxes count as checked only for the exact value "1". A missing key makes the
            // dictionary indexer throw KeyNotFoundException; controls read before it keep the
            // loaded values and the rest keep their designer defaults.
            conf.Read();
            chkRecive.Checked = conf.AppSettings[chkRecive.Name] == "1";
            chkReminsIncomingCall.Checked = conf.AppSettings[chkReminsIncomingCall.Name] == "1";
            chkReminWhenClosing.Checked = conf.AppSettings[chkReminWhenClosing.Name] == "1";
            chkSend.Checked = conf.AppSettings[chkSend.Name] == "1";
            txtDataUrl.Text = conf.AppSettings[txtDataUrl.Name];
            txtProfile.Text = conf.AppSettings[txtProfile.Name];
            txtAdminNo.Text = conf.AppSettings[txtAdminNo.Name];
            txtInterval.Text = conf.AppSettings[txtInterval.Name];
            txtUser.Text = conf.AppSettings[txtUser.Name];
            txtPass.Text = conf.AppSettings[txtPass.Name];
        }
        /// <summary>
        /// Zapisywanie ustawień do pliku ustawień
        /// </summary>
        private void ConfigSave()
        {
            // Every key is keyed by the control's Name, the same keys ConfigRead uses, and the
            // indexer adds or replaces each one. The file path comes from the last Config.Read.
            conf.AppSettings[chkRecive.Name] = (chkRecive.Checked ? "1" : "0");
            conf.AppSettings[chkReminsIncomingCall.Name] = (chkReminsIncomingCall.Checked ? "1" : "0");
            conf.AppSettings[chkReminWhenClosing.Name] = (chkReminWhenClosing.Checked ? "1" : "0");
            conf.AppSettings[chkSend.Name] = (chkSend.Checked ? "1" : "0");
            conf.AppSettings[txtAdminNo.Name] = txtAdminNo.Text;
            conf.AppSettings[txtDataUrl.Name] = txtDataUrl.Text;
            conf.AppSettings[txtInterval.Name] = txtInterval.Text;
            conf.AppSettings[txtProfile.Name] = txtProfile.Text;
            conf.AppSettings[txtUser.Name] = txtUser.Text;
            conf.AppSettings[txtPass.Name] = txtPass.Text;
            conf.Save();
        }
        /// <summary>
        /// Locking the controls also makes Closing refuse to close during the check. The finally
        /// block unlocks them whether the call succeeds or throws.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            Status("Sprawdzanie ...");
            try
            {
                SetReadOnlyControl(true);
                Bramero.MobileSMS.BrameroData.BrameroData d = new Bramero.MobileSMS.BrameroData.BrameroData();
                Bramero.MobileSMS.BrameroData.UserCredentials uc = new Bramero.MobileSMS.BrameroData.UserCredentials();
                uc.userName = txtUser.Text;
                uc.password = txtPass.Text;
                d.UserCredentialsValue = uc;
                d.Url = txtDataUrl.Text;
                // d.New() goes to the service before CheckConnection; its result is discarded.
                d.New();
                string ch = d.CheckConnection();
                Status(ch);
                MessageBox.Show(ch);
            }
            catch (Exception ex)
            {
                Status(ex.Message);
            }
            finally
            {
                SetReadOnlyControl(false);
            }
        }
        /// <summary>
        /// Null when stopped; a new instance is made at each Start.
        /// </summary>
        private Timer t;
        /// <summary>
        /// Null unless the run was started with receiving checked.
        /// </summary>
        private MessageInterceptor mi;
        private SystemState stBatery;
        private SystemState stCall;
        private SystemState stCall2;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuStart;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.TextBox txtProfile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtDataUrl;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtInterval;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.CheckBox chkRecive;
        private System.Windows.Forms.CheckBox chkSend;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtAdminNo;
        private System.Windows.Forms.CheckBox chkReminsIncomingCall;
        private System.Windows.Forms.CheckBox chkReminWhenClosing;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox txtPass;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnTest;
    }
    /// <summary>
    /// String settings kept in memory and stored as one key=value line per entry.
    /// </summary>
    class Config
    {
        #region Pola
        private string appconfigfile;
        private Dictionary<string, string> _appSettings = new Dictionary<string, string>();
        public Dictionary<string, string> AppSettings
        {
            get
            {
                return _appSettings;
            }
        }
        #endregion
        #region "Metody publiczne"
        /// <summary>
        /// Metoda odczytuje dane z pliku konfiguracyjnego
        /// </summary>
        public void Read()
        {
            // The file sits next to the assembly that called Read. Here that is frmMain's.
            string codebase = new Uri(System.Reflection.Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath;
            System.IO.FileInfo f = new System.IO.FileInfo(codebase);
            string filename = System.IO.Path.GetFileNameWithoutExtension(codebase);
            // For a code base such as file:///opt/App/App.exe the file is /opt/App/App.settings, a
            // name that the .NET configuration system does not read.
            appconfigfile = System.IO.Path.Combine(f.DirectoryName, filename + ".settings");
            using (System.IO.StreamReader sr = System.IO.File.OpenText(appconfigfile))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    int pos = line.IndexOf('=');
                    this.AppSettings.Add(line.Substring(0, pos), line.Substring(pos + 1));
                }
            }
        }
        /// <summary>
        /// Uses the path set by Read, so Read must run first. The file is removed and then
        /// rewritten from the dictionary, one line per entry.
        /// </summary>
        public void Save()
        {
            if (System.IO.File.Exists(appconfigfile))
            {
                System.IO.File.Delete(appconfigfile);
            }
            using (System.IO.TextWriter tw = new System.IO.StreamWriter(appconfigfile))
            {
                foreach (KeyValuePair<string, string> ke in this.AppSettings)
                {
                    tw.WriteLine(ke.Key + "=" + ke.Value);
                }
                tw.Close();
            }
        }
        #endregion
        #region Konstruktor
        public Config()
        {

        }
        #endregion
    }
}
