using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bramero.MobileSMS.Tests
{
    /// <summary>
    /// Drives frmMain as a user does, with the phone stand-in's folder and the web service stand-in.
    /// </summary>
    public class FormTests : IDisposable
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Settings = Path.Combine(Dir, "Bramero.MobileSMS.settings");
        /// <summary>
        /// Read once when the class is first used, before any test rewrites the file, so each
        /// constructor can restore the settings as shipped.
        /// </summary>
        static readonly string Shipped = File.ReadAllText(Settings);
        static readonly string Phone = Path.Combine(Dir, "phone");
        static readonly string Store = Path.Combine(Dir, "mails.xml");
        /// <summary>
        /// Static fields initialise in textual order, so Store is already set when the server
        /// thread receives it here.
        /// </summary>
        static readonly string Url = StartServer();
        frmMain form;

        public FormTests()
        {
            // Undoes settings that an earlier test wrote through Start, Stop or Koniec.
            File.WriteAllText(Settings, Shipped);
            // File.Delete does nothing when the file is absent. The server then starts from an
            // empty Mails root until its first save.
            File.Delete(Store);
            if (Directory.Exists(Phone))
            {
                Directory.Delete(Phone, true);
            }
            // Recreates inbox empty, so a file dropped by an earlier test is not raised as a new
            // message.
            Directory.CreateDirectory(Path.Combine(Phone, "inbox"));
        }

        public void Dispose()
        {
            // The first menu item reads Stop only while the form is running. Clicking it stops the
            // form before disposal, so its timers do not run into the next test.
            if (form.Menu.MenuItems[0].Text == "Stop")
            {
                form.Menu.MenuItems[0].PerformClick();
            }
            form.Dispose();
        }

        static string StartServer()
        {
            // Binding port 0 makes the OS choose a free port, which is read back and released for
            // the server to bind.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            new Thread(() => BrameroDataServer.Program.Main(new[] { port.ToString(), "sms", "haslo", Store })) { IsBackground = true }.Start();
            // A fixed wait for the listener to start; nothing else checks that the server is up.
            Thread.Sleep(500);
            return "http://127.0.0.1:" + port + "/BrameroData.asmx";
        }

        void Open()
        {
            form = new frmMain();
            form.Show();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches nested containers as well; Single throws unless exactly one control has the
            // name.
            return (T)form.Controls.Find(name, true).Single();
        }

        void Menu(string text)
        {
            // Single throws when no item has the text, for example Menu("Stop") on a form whose
            // item reads Start.
            form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
        }

        void Connect(string password)
        {
            // Index 1 is the Ustawienia tab, as the tab order asserted in the first test shows.
            Find<TabControl>("tabControl1").SelectedIndex = 1;
            Find<TextBox>("txtDataUrl").Text = Url;
            Find<TextBox>("txtUser").Text = "sms";
            Find<TextBox>("txtPass").Text = password;
        }

        // Closes the next message box, which is modal.
        static void CloseMessageBox()
        {
            // Arm this timer before the action that shows the box. MessageBox.Show blocks the
            // calling code, but its modal loop still dispatches this UI-thread timer's ticks.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // Every open form other than frmMain is taken to be the box. ToList copies the
                // collection because closing a form changes Application.OpenForms. The timer is
                // disposed only inside the loop, so it keeps ticking until a box has appeared.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is frmMain)).ToList())
                {
                    box.Close();
                    closer.Dispose();
                }
            };
            closer.Start();
        }

        // Pumps the UI thread until done or the time is up; a file being written reads as not yet done.
        static bool Until(Func<bool> done, int milliseconds = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(20))
            {
                Application.DoEvents();
                try
                {
                    if (done())
                    {
                        return true;
                    }
                }
                catch (IOException) { }
                catch (XmlException) { }
            }
            // Returns false on timeout. Callers that only want to pump for a while pass () =>
            // false and ignore the result.
            return false;
        }

        static string[] Outbox()
        {
            string path = Path.Combine(Phone, "outbox.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        static XElement Stored(Func<XElement, bool> which)
        {
            // Loads the store fresh on each call. Until the server first saves it, this throws
            // FileNotFoundException, an IOException, which Until counts as not yet done.
            return XDocument.Load(Store).Root.Elements().FirstOrDefault(which);
        }

        static XElement Queued(string id, string recipient, int errors)
        {
            return new XElement("dtNL_Mails", new XElement("F_MailID", id), new XElement("F_Recipient", recipient),
                new XElement("F_HtmlBody", "Witaj"), new XElement("F_CREUSER", "SMS"), new XElement("F_ErrorCount", errors),
                new XElement("F_isSMS", "true"));
        }

        static void Drop(string name, string text)
        {
            // The file is written outside inbox and then moved in, so the interceptor only ever
            // sees it complete.
            File.WriteAllText(Path.Combine(Phone, name), text);
            File.Move(Path.Combine(Phone, name), Path.Combine(Phone, "inbox", name));
        }

        static void Ring(string number)
        {
            // Creating the file raises Changed and makes PhoneIncomingCall true. Deleting it after
            // 500 ms of pumping raises a second change, which ends the call.
            File.WriteAllText(Path.Combine(Phone, "call"), number);
            Until(() => false, 500);
            File.Delete(Path.Combine(Phone, "call"));
        }

        [Fact]
        public void Start_opens_the_window_with_the_shipped_settings()
        {
            Open();
            Assert.Equal("Bramero.Messenger Mobile", form.Text);
            Assert.Equal(new[] { "Status", "Ustawienia" }, Find<TabControl>("tabControl1").TabPages.Cast<TabPage>().Select(p => p.Text));
            // These values come from the shipped settings file, not from the designer defaults
            // that appear when the file is missing.
            Assert.Equal("http://127.0.0.1:8080/BrameroData.asmx", Find<TextBox>("txtDataUrl").Text);
            Assert.Equal("Zatrzymany", Find<Label>("lblStatus").Text);
        }

        [Fact]
        public void A_missing_settings_file_is_logged_and_the_designer_values_stay()
        {
            File.Delete(Settings);
            Open();
            Assert.Contains("błąd zapisu ustawień", Find<TextBox>("txtLog").Text);
            // The designer values differ from the shipped ones, which is how the test shows that
            // nothing was loaded.
            Assert.Equal("http://192.168.33.62/BrameroData.asmx", Find<TextBox>("txtDataUrl").Text);
            Assert.Equal("10", Find<TextBox>("txtInterval").Text);
        }

        [Fact]
        public void Settings_saved_by_Start_and_Stop_come_back_in_a_new_form()
        {
            Open();
            Find<TextBox>("txtProfile").Text = "SKLEP";
            Find<TextBox>("txtInterval").Text = "30";
            Find<CheckBox>("chkReminsIncomingCall").Checked = true;
            Find<CheckBox>("chkSend").Checked = false;
            // Start followed by Stop is the path the test expects to write the settings, which a
            // new form then reads back.
            Menu("Start");
            Menu("Stop");
            form.Dispose();
            Open();
            Assert.Equal("SKLEP", Find<TextBox>("txtProfile").Text);
            Assert.Equal("30", Find<TextBox>("txtInterval").Text);
            Assert.True(Find<CheckBox>("chkReminsIncomingCall").Checked);
            Assert.False(Find<CheckBox>("chkSend").Checked);
        }

        [Fact]
        public void Start_runs_until_Stop_refuses_closing_and_a_bad_interval_leaves_it_stopped()
        {
            Open();
            Menu("Start");
            Assert.Equal("Uruchomiony", Find<Label>("lblStatus").Text);
            Assert.True(Find<TextBox>("txtDataUrl").ReadOnly);
            // While the form is running it refuses to close, so the form is not disposed.
            form.Close();
            Assert.False(form.IsDisposed);
            Menu("Stop");
            Assert.Equal("Zatrzymany", Find<Label>("lblStatus").Text);
            Assert.False(Find<TextBox>("txtDataUrl").ReadOnly);

            Find<TextBox>("txtInterval").Text = "dziesięć";
            // A non-numeric interval is expected to show a modal message, which the timer closes,
            // and to leave the form stopped.
            CloseMessageBox();
            Menu("Start");
            Assert.Equal("Zatrzymany", Find<Label>("lblStatus").Text);
            Assert.Equal("Start", form.Menu.MenuItems[0].Text);
            Assert.False(Find<TextBox>("txtDataUrl").ReadOnly);
        }

        [Fact]
        public void Test_connection_logs_the_answer_or_the_fault()
        {
            Open();
            Connect("haslo");
            CloseMessageBox();
            Find<Button>("btnTest").PerformClick();
            Assert.Contains("Connected as sms", Find<TextBox>("txtLog").Text);
            Connect("zle");
            Find<Button>("btnTest").PerformClick();
            Assert.Contains("Wrong user name or password", Find<TextBox>("txtLog").Text);
        }

        [Fact]
        public void Queued_SMS_are_sent_and_failures_are_counted()
        {
            new XElement("Mails", Queued("ok", "+48600100200", 0), Queued("bad", "nieznany", 0), Queued("fifth", "nieznany", 4)).Save(Store);
            Open();
            Connect("haslo");
            // A one-second interval fits several rounds into Until's ten-second wait.
            Find<TextBox>("txtInterval").Text = "1";
            Menu("Start");
            Assert.True(Until(() => (string)Stored(r => (string)r.Element("F_MailID") == "fifth").Element("F_Status") == "Error"));
            XElement ok = Stored(r => (string)r.Element("F_MailID") == "ok");
            XElement bad = Stored(r => (string)r.Element("F_MailID") == "bad");
            Assert.Equal("Sended", (string)ok.Element("F_Status"));
            // The round that sent the message must have stamped F_SendDate with about the current
            // time.
            Assert.True((DateTime)ok.Element("F_SendDate") > DateTime.Now.AddMinutes(-1));
            Assert.Contains("+48600100200\tWitaj", Outbox());
            // Rounds run inside Until's pumping, so this is the round that set "Error".
            Assert.Equal(1, (int)bad.Element("F_ErrorCount"));
            Assert.Contains("nieznany", (string)bad.Element("F_ErrorMessage"));
            Assert.NotEqual("Error", (string)bad.Element("F_Status"));

            // Stop pressed during a round is taken by the DoEvents in Status: the round ends cleanly, and no other follows.
            Label status = Find<Label>("lblStatus");
            // Presses Stop as soon as the status label shows the sending text. BeginInvoke queues
            // the click, so it runs from the message pump inside the round rather than inside this
            // handler.
            status.TextChanged += (s, e) =>
            {
                if (status.Text == "Wysyłanie ...") form.BeginInvoke((Action)(() => Menu("Stop")));
            };
            Assert.True(Until(() => form.Menu.MenuItems[0].Text == "Start"));
            // Pumping continues after the stop, so any further round would have time to log.
            Until(() => false, 1500);
            string log = Find<TextBox>("txtLog").Text;
            // The test takes the text ahead of the first Zatrzymany to be the entries logged after
            // the stop.
            Assert.DoesNotContain("Wysyłanie", log.Substring(0, log.IndexOf("Zatrzymany")));
        }

        [Fact]
        public void Received_SMS_is_stored_until_Stop()
        {
            Open();
            Connect("haslo");
            Menu("Start");
            // The sender is given in "Name <number>" form. The stored F_Recipient is expected to
            // hold only the number inside the brackets, and F_MailID a new GUID.
            Drop("1", "Jan Kowalski <+48600700800>\nDzień dobry");
            Assert.True(Until(() => Stored(r => (string)r.Element("F_Status") == "Received") != null));
            XElement r1 = Stored(r => (string)r.Element("F_Status") == "Received");
            Assert.Equal("+48600700800", (string)r1.Element("F_Recipient"));
            Assert.Equal("Dzień dobry", (string)r1.Element("F_HtmlBody"));
            Assert.Equal("SMS_MOBILE", (string)r1.Element("F_CREUSER"));
            Assert.True(Guid.TryParse((string)r1.Element("F_MailID"), out Guid _));

            Menu("Stop");
            Drop("2", "+48600700801\nPo zatrzymaniu");
            Until(() => false, 1000);
            Assert.True(File.Exists(Path.Combine(Phone, "inbox", "2")));
            Assert.Single(XDocument.Load(Store).Root.Elements());
        }

        [Fact]
        public void An_ended_call_texts_the_admin_only_when_ticked()
        {
            Open();
            Find<TextBox>("txtAdminNo").Text = "+48111000777";
            // The first ring happens while the box is unticked and must send nothing. The second
            // ring, after ticking, texts the admin the caller's number.
            Ring("+48600000001");
            Find<CheckBox>("chkReminsIncomingCall").Checked = true;
            Ring("+48600000002");
            Assert.True(Until(() => Outbox().Contains("+48111000777\tDzwonił +48600000002")));
            Assert.DoesNotContain("+48111000777\tDzwonił +48600000001", Outbox());
        }

        [Fact]
        public void Low_battery_texts_the_admin()
        {
            Open();
            File.WriteAllText(Path.Combine(Phone, "battery"), "Low");
            // The test does not set this number, so it is the admin number from the shipped
            // settings.
            Assert.True(Until(() => Outbox().Contains("+48500100200\tBateria zdycha !")));
        }

        [Fact]
        public void Koniec_saves_the_settings_and_closing_texts_the_admin()
        {
            Open();
            Find<TextBox>("txtAdminNo").Text = "+48111000999";
            // Koniec disposes the form even though it was never started.
            Menu("Koniec");
            Assert.True(form.IsDisposed);
            Assert.Contains("+48111000999\tZamykanie aplikacji !!", Outbox());
            // Settings are saved as name=value lines, keyed by control name.
            Assert.Contains("txtAdminNo=+48111000999", File.ReadAllLines(Settings));
        }
    }
}
