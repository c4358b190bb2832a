// Replacement of the M2WebLibrary client, which cannot be had here: only the members SupportPanel calls.
// It talks to the M2Web API at the address in the environment variable M2WEB_URL (the public one when unset).
namespace M2WebLibrary
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;

    public enum EwonStatus
    {
        ConnectedM2WebServer,
        Offline
    }

    public class M2Web
    {
        public string Talk2MDevId { get; set; }
        public string AccountName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<Ewon> Ewons { get; private set; } = new List<Ewon>();

        public void LoadEwons()
        {
            this.Ewons = JObject.Parse(this.Get("getewons"))["ewons"]
                .Select(ewon => new Ewon(this, (string)ewon["name"], (string)ewon["status"] == "online" ? EwonStatus.ConnectedM2WebServer : EwonStatus.Offline))
                .ToList();
        }

        // Sends GET <url><path> with the account parameters and the extra name/value pairs; a refusal throws
        // an exception that carries the server's message.
        internal string Get(string path, params string[] pairs)
        {
            string[] all = new[] { "t2mdeveloperid", this.Talk2MDevId, "t2maccount", this.AccountName, "t2musername", this.Username, "t2mpassword", this.Password }.Concat(pairs).ToArray();
            string query = string.Join("&", Enumerable.Range(0, all.Length / 2).Select(i => all[2 * i] + "=" + Uri.EscapeDataString(all[2 * i + 1])));
            string url = (Environment.GetEnvironmentVariable("M2WEB_URL") ?? "https://m2web.talk2m.com/t2mapi/") + path + (path.Contains("?") ? "&" : "?") + query;
            string body;
            bool refused = false;
            try
            {
                using (WebClient client = new WebClient())
                {
                    body = client.DownloadString(url);
                }
            }
            catch (WebException exception) when (exception.Response != null)
            {
                using (StreamReader reader = new StreamReader(exception.Response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }
                refused = true;
            }
            JObject json = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : null;
            if (refused || (json != null && !(bool)json["success"]))
            {
                throw new Exception((string)json?["message"] ?? body);
            }
            return body;
        }
    }

    public class Ewon
    {
        private readonly M2Web m2web;

        internal Ewon(M2Web m2web, string name, EwonStatus status)
        {
            this.m2web = m2web;
            this.Name = name;
            this.Status = status;
        }

        public string Name { get; private set; }
        public EwonStatus Status { get; private set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SerialNumber { get; private set; }
        public string FirmwareCodeName { get; private set; }

        public void LoadInfo()
        {
            Dictionary<string, string> info = this.Table("rcgi.bin/ParamForm?AST_Param=$dtES$ftT").Skip(1).ToDictionary(row => row[0], row => row[1]);
            this.SerialNumber = info["SerNum"];
            this.FirmwareCodeName = info["CodeName"];
        }

        // One tag for each asked name that the device has, in the order asked.
        public IEnumerable<Tag> ReadTags(string[] names)
        {
            List<string[]> table = this.Table("rcgi.bin/ParamForm?AST_Param=$dtIV$ftT");
            int nameColumn = Array.IndexOf(table[0], "TagName");
            int valueColumn = Array.IndexOf(table[0], "Value");
            Dictionary<string, Tag> tags = table.Skip(1).ToDictionary(row => row[nameColumn], row => new Tag(row[nameColumn], row[valueColumn]));
            return names.Where(tags.ContainsKey).Select(name => tags[name]).ToList();
        }

        public Tag ReadTag(string name)
        {
            return this.ReadTags(new[] { name }).FirstOrDefault() ?? throw new Exception("eWON " + this.Name + " has no tag " + name);
        }

        public void WriteTag(string name, bool value)
        {
            this.Device("rcgi.bin/UpdateTagForm?TagName1=" + Uri.EscapeDataString(name) + "&TagValue1=" + (value ? "1" : "0"));
        }

        public override string ToString()
        {
            return this.Name;
        }

        private string Device(string devicePath)
        {
            return this.m2web.Get("get/" + Uri.EscapeDataString(this.Name) + "/" + devicePath, "t2mdeviceusername", this.Username, "t2mdevicepassword", this.Password);
        }

        // The device's ;-separated lines, header first, with the quotes around strings taken off.
        private List<string[]> Table(string devicePath)
        {
            return this.Device(devicePath).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(';').Select(cell => cell.Trim('"')).ToArray()).ToList();
        }
    }

    public class Tag
    {
        internal Tag(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }

        public bool BoolValue
        {
            get { return double.TryParse(this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && number != 0; }
        }
    }
}
