// Stand-in for the phone: the Windows Mobile PocketOutlook, MessageInterception and Status APIs that
// frmMain calls, not the device's own code. The folder "phone" beside the program plays the phone:
// - Send() appends "recipient<TAB>body" to phone/outbox.txt, and throws for a recipient that is not a number;
// - a file put into phone/inbox (first line the sender, a number or "Name <number>"; then the body) is an
//   incoming SMS, raised as MessageReceived and removed;
// - phone/battery holds a BatteryLevel name, phone/call the number of a caller while the phone rings.
// Events come from Windows Forms timers, so they reach the form on its UI thread.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Microsoft.WindowsMobile
{
    static class Phone
    {
        internal static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "phone");

        internal static string Read(string name)
        {
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }

        internal static Timer Watch(EventHandler tick)
        {
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += tick;
            t.Enabled = true;
            return t;
        }
    }
}

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class Recipient
    {
        public string Name;
        public string Address;
    }

    public class Message
    {
        public bool Read;
    }

    public class SmsMessage : Message
    {
        private string to;
        public string Body;
        public Recipient From;
        public DateTime Received;

        public SmsMessage(string to, string body)
        {
            this.to = to;
            Body = body;
        }

        public void Send()
        {
            if (!Regex.IsMatch(to, @"^\+?\d+$"))
            {
                throw new InvalidOperationException("Not a phone number: " + to);
            }
            Directory.CreateDirectory(Phone.Folder);
            File.AppendAllText(Path.Combine(Phone.Folder, "outbox.txt"), to + "\t" + Body + Environment.NewLine);
        }
    }
}

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    public class MessageInterceptorEventArgs : EventArgs
    {
        public Message Message;
    }

    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    public class MessageInterceptor : IDisposable
    {
        private Timer timer;
        public event MessageInterceptorEventHandler MessageReceived;

        public MessageInterceptor()
        {
            timer = Phone.Watch(Check);
        }

        // One file a tick, removed before the event is raised: a handler that pumps messages may tick again.
        private void Check(object sender, EventArgs e)
        {
            string inbox = Path.Combine(Phone.Folder, "inbox");
            string[] files = Directory.Exists(inbox) ? Directory.GetFiles(inbox) : new string[0];
            if (files.Length == 0 || MessageReceived == null)
            {
                return;
            }
            string[] lines = File.ReadAllLines(files[0]);
            File.Delete(files[0]);
            string from = lines.Length > 0 ? lines[0].Trim() : "";
            int bracket = from.IndexOf('<');
            SmsMessage m = new SmsMessage("", string.Join(Environment.NewLine, lines, 1, Math.Max(lines.Length - 1, 0)));
            m.From = new Recipient();
            m.From.Address = from;
            m.From.Name = bracket < 0 ? from : from.Substring(0, bracket).Trim(' ', '"');
            m.Received = DateTime.Now;
            MessageInterceptorEventArgs args = new MessageInterceptorEventArgs();
            args.Message = m;
            MessageReceived(this, args);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty { PowerBatteryStrength, PhoneIncomingCall }

    public enum BatteryLevel { VeryLow, Low, Medium, High, VeryHigh }

    public class ChangeEventArgs : EventArgs
    {
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class SystemState
    {
        private string file;
        private string last;
        public event ChangeEventHandler Changed;

        public SystemState(SystemProperty property)
        {
            file = property == SystemProperty.PowerBatteryStrength ? "battery" : "call";
            last = Phone.Read(file);
            Phone.Watch(delegate
            {
                string now = Phone.Read(file);
                if (now != last)
                {
                    last = now;
                    if (Changed != null)
                    {
                        Changed(this, new ChangeEventArgs());
                    }
                }
            });
        }

        // No battery file: a full battery.
        public static BatteryLevel PowerBatteryStrength
        {
            get
            {
                string level = Phone.Read("battery");
                return level == "" ? BatteryLevel.VeryHigh : (BatteryLevel)Enum.Parse(typeof(BatteryLevel), level);
            }
        }

        public static bool PhoneIncomingCall
        {
            get { return Phone.Read("call") != ""; }
        }

        public static string PhoneIncomingCallerNumber
        {
            get { return Phone.Read("call"); }
        }

        // This phone places no calls.
        public static bool PhoneCallCalling
        {
            get { return false; }
        }
    }
}
