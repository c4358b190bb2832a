// Plain stand-in for the M2Web server and the eWON devices behind it, which cannot be had here. It serves the
// requests of the M2WebLibrary replacement on a URL prefix, from a JSON data file, keeping tag values in memory.
// Usage: M2WebServer.exe http://127.0.0.1:8080/t2mapi/ ewons.json
namespace M2WebServer
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    public static class Server
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("M2Web stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string dataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            int rootLength = new Uri(prefix).AbsolutePath.Length;
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    int status = 403;
                    byte[] body = Encoding.UTF8.GetBytes(Answer(data, context.Request.Url.AbsolutePath.Substring(rootLength), context.Request.QueryString, ref status));
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Answer(JObject data, string path, NameValueCollection query, ref int status)
        {
            if ((string)data["account"] != query["t2maccount"] || (string)data["username"] != query["t2musername"] || (string)data["password"] != query["t2mpassword"])
            {
                return Refusal("Invalid account, username or password");
            }
            if (path == "getewons")
            {
                status = 200;
                return new JObject(new JProperty("success", true), new JProperty("ewons", new JArray(data["ewons"].Select(ewon => new JObject(ewon.Children<JProperty>().Where(property => property.Name == "name" || property.Name == "status")))))).ToString();
            }
            string[] parts = path.Split(new[] { '/' }, 3);
            JToken found = parts.Length == 3 && parts[0] == "get" ? data["ewons"].FirstOrDefault(ewon => (string)ewon["name"] == Uri.UnescapeDataString(parts[1])) : null;
            if (found == null)
            {
                status = 404;
                return Refusal("Unknown request " + path);
            }
            if ((string)found["status"] != "online")
            {
                return Refusal("eWON " + found["name"] + " is not online");
            }
            if ((string)found["username"] != query["t2mdeviceusername"] || (string)found["password"] != query["t2mdevicepassword"])
            {
                return Refusal("eWON " + found["name"] + " refused the device username or password");
            }
            JObject tags = (JObject)found["tags"];
            status = 200;
            if (parts[2] == "rcgi.bin/ParamForm" && query["AST_Param"] == "$dtES$ftT")
            {
                return "\"Name\";\"Value\"\n\"SerNum\";\"" + found["serialNumber"] + "\"\n\"CodeName\";\"" + found["codeName"] + "\"\n";
            }
            if (parts[2] == "rcgi.bin/ParamForm" && query["AST_Param"] == "$dtIV$ftT")
            {
                return "\"TagId\";\"TagName\";\"Value\"\n" + string.Concat(tags.Properties().Select((tag, index) => (index + 1) + ";\"" + tag.Name + "\";" + tag.Value + "\n"));
            }
            string name = query["TagName1"];
            if (parts[2] == "rcgi.bin/UpdateTagForm" && tags[name] != null)
            {
                // As the device's own program does, the mode command tags switch the mode.
                tags[name] = query["TagValue1"];
                if ((name == "bt_Auto" || name == "bt_Manu") && query["TagValue1"] == "1")
                {
                    tags["auto"] = name == "bt_Auto" ? "1" : "0";
                }
                return "";
            }
            status = 404;
            return Refusal("Unknown request " + path);
        }

        private static string Refusal(string message)
        {
            return new JObject(new JProperty("success", false), new JProperty("message", message)).ToString();
        }
    }
}
