namespace SupportPanel.Tests
{
    using M2WebLibrary;
    using M2WebServer;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    // Each test runs MainForm against the M2Web stand-in on a free loopback port, fed from the sample data.
    public class DashboardTests
    {
        /// <summary>
        /// The change callback edits the parsed sample data before it goes to a temporary file, so
        /// a test can alter the accounts or tags the server serves.
        /// </summary>
        private static HttpListener StartStandIn(Action<JObject> change = null)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ewons.json")));
            change?.Invoke(data);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            // Port 0 lets the system pick a free port; the probe is then stopped so the
            // HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/t2mapi/";
            probe.Stop();
            // Set before starting, so the M2Web client sends every request to this prefix.
            Environment.SetEnvironmentVariable("M2WEB_URL", prefix);
            return Server.Start(prefix, file);
        }

        private static T Find<T>(Control form, string name) where T : Control
        {
            // Searches nested controls too; Single fails the test unless exactly one control has
            // the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static string Text(Control form, string name)
        {
            return Find<Control>(form, name).Text;
        }

        // The dashboard signed in with the sample account and the first online eWON (Line_1) chosen.
        private static MainForm Chosen()
        {
            MainForm form = new MainForm();
            form.Show();
            form.Login("support", "panel-demo");
            // Changing the index raises the combobox's selection change, on which the dashboard
            // loads the eWON's info and tags.
            Find<ComboBox>(form, "comboboxEwons").SelectedIndex = 0;
            return form;
        }

        [Fact]
        public void ProgramOpensTheDashboard()
        {
            // Runs Program.Main on its own STA thread, as Windows Forms needs, because
            // Application.Run blocks until the form closes.
            Thread thread = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            MainForm form = null;
            // Polls up to 100 times, 100 ms apart, until the form is open and has the window
            // handle that Invoke needs.
            for (int i = 0; i < 100 && (form == null || !form.IsHandleCreated); i++)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            }
            Assert.NotNull(form);
            form.Invoke(new Action(() =>
            {
                Assert.True(form.Visible);
                Assert.Equal("Login", Text(form, "linkLogin"));
                Assert.Empty(Find<ComboBox>(form, "comboboxEwons").Items);
                Assert.Equal(new[] { "Read Tags", "Toggle Auto Mode", "Toggle Light" }, form.Controls.OfType<Button>().Select(button => button.Text).OrderBy(text => text));
                // Closing the main form ends Application.Run, so the thread finishes and Join
                // succeeds within 10 s.
                form.Close();
            }));
            Assert.True(thread.Join(10000));
        }

        [Fact]
        public void ChoosingAnEwonShowsItsInfoAndTagsInTheDashboardOrder()
        {
            using (StartStandIn())
            using (MainForm form = Chosen())
            {
                // The count labels carry the first four values in labelTags: 12, 5, 9 and 3.
                // Likewise auto = 0 matches Mode = Manual, and a15_led1 = 0 matches Light = OFF.
                Assert.Equal("eWON Line_1: 1512-0001-24 - Firmware = 14.5s0", Text(form, "labelEwonInfo"));
                Assert.Equal("Mode = Manual", Text(form, "labelAutoMode"));
                Assert.Equal("Light = OFF", Text(form, "labelLight"));
                Assert.Equal("# Blue = 12", Text(form, "labelBlue"));
                Assert.Equal("# Red = 5", Text(form, "labelRed"));
                Assert.Equal("# Yellow = 9", Text(form, "labelYellow"));
                Assert.Equal("# Bottom = 3", Text(form, "labelBottom"));
                Assert.Equal(string.Join(Environment.NewLine, "Rail_A_Cmpt_B = 12", "Rail_A_Cmpt_C = 5", "Rail_A_Cmpt_D = 9", "Rail_E_Cmpt_E = 3", "a15_led1 = 0", "auto = 0"), Text(form, "labelTags"));
            }
        }

        [Fact]
        public void ReadTagsShowsTheDevicesCurrentValues()
        {
            using (StartStandIn())
            using (MainForm form = Chosen())
            {
                // A separate client writes the tag behind the form's back, so Blue shows 1 instead
                // of 12 only if Read Tags fetches fresh values from the device.
                M2Web other = new M2Web() { Talk2MDevId = "x", AccountName = "synomex", Username = "support", Password = "panel-demo" };
                other.LoadEwons();
                Ewon device = other.Ewons[0];
                device.Username = "adm";
                device.Password = "YOUR_EWON_PASSWORD";
                device.WriteTag("Rail_A_Cmpt_B", true);
                Find<Button>(form, "buttonReadTags").PerformClick();
                Assert.Equal("# Blue = 1", Text(form, "labelBlue"));
            }
        }

        [Fact]
        public void ToggleAutoModeSwitchesManualToAutoAndBack()
        {
            using (HttpListener server = StartStandIn())
            using (MainForm form = Chosen())
            {
                Find<Button>(form, "buttonToggleMode").PerformClick();
                Assert.Equal("Mode = Auto", Text(form, "labelAutoMode"));
                Find<Button>(form, "buttonToggleMode").PerformClick();
                Assert.Equal("Mode = Manual", Text(form, "labelAutoMode"));
                // With the listener stopped, the next request fails, and the error must end up in
                // labelTags.
                server.Stop();
                Find<Button>(form, "buttonToggleMode").PerformClick();
                Assert.StartsWith("Failed to toggle the mode", Text(form, "labelTags"));
            }
        }

        [Fact]
        public void ToggleLightSwitchesOffToOn()
        {
            using (HttpListener server = StartStandIn())
            using (MainForm form = Chosen())
            {
                Find<Button>(form, "buttonLight").PerformClick();
                Assert.Equal("Light = ON", Text(form, "labelLight"));
                server.Stop();
                Find<Button>(form, "buttonLight").PerformClick();
                Assert.StartsWith("Failed to toggle the light", Text(form, "labelTags"));
            }
        }

        [Fact]
        public void ADeviceRefusingTheCredentialsShowsTheServersMessage()
        {
            using (StartStandIn(data => data["ewons"][0]["password"] = "other"))
            using (MainForm form = Chosen())
            {
                Assert.Equal("Error reading eWON info: eWON Line_1 refused the device username or password", Text(form, "labelEwonInfo"));
            }
        }

        [Fact]
        public void ADeviceLackingADashboardTagFailsToReadTags()
        {
            // Removing the tag behind the Bottom label must fail the whole read, not just leave
            // that label out.
            using (StartStandIn(data => ((JObject)data["ewons"][0]["tags"]).Remove("Rail_E_Cmpt_E")))
            using (MainForm form = Chosen())
            {
                Assert.StartsWith("Failed to read tags", Text(form, "labelTags"));
            }
        }

        [Fact]
        public void SigningInThroughTheDialogListsTheOnlineEwonsOnce()
        {
            using (StartStandIn())
            using (MainForm form = new MainForm())
            {
                // FormLogin finds MainForm through Application.OpenForms, so the form is shown
                // before signing in.
                form.Show();
                // Signing in twice must still list each eWON only once.
                for (int i = 0; i < 2; i++)
                {
                    FormLogin login = new FormLogin();
                    login.Show();
                    Find<TextBox>(login, "textBoxUsername").Text = "support";
                    Find<TextBox>(login, "textBoxPassword").Text = "panel-demo";
                    Find<Button>(login, "buttonLogin").PerformClick();
                    Assert.False(login.Visible);
                }
                Assert.Equal(new[] { "Line_1", "Line_2" }, Find<ComboBox>(form, "comboboxEwons").Items.Cast<Ewon>().Select(ewon => ewon.Name));
            }
        }

        [Fact]
        public void AWrongPasswordKeepsTheDialogOpenWithTheServersMessage()
        {
            using (StartStandIn())
            using (MainForm form = new MainForm())
            using (FormLogin login = new FormLogin())
            {
                form.Show();
                login.Show();
                Find<TextBox>(login, "textBoxUsername").Text = "support";
                Find<TextBox>(login, "textBoxPassword").Text = "wrong";
                Find<Button>(login, "buttonLogin").PerformClick();
                Assert.True(login.Visible);
                Assert.Equal("Invalid account, username or password", Text(login, "labelError"));
                Assert.Empty(Find<ComboBox>(form, "comboboxEwons").Items);
            }
        }
    }
}
