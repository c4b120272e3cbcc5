extern alias server;
using System.Diagnostics;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using SQLite;
using Xunit;

namespace LanmeVo.Tests
{
    /// <summary>
    /// One test's world: the eNews service replacement in this process on a free port, and the Device
    /// (stubs/Device: MainActivity as Android launches it) as its own process with its own storage.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        static readonly HttpClient ic_http = new HttpClient();
        WebApplication io_server = server::EnewsServer.Program.cf_start("http://127.0.0.1:0");
        Process io_device;
        readonly StringBuilder isb_err = new StringBuilder();
        public readonly string Url, Storage = Directory.CreateTempSubdirectory("lanmevo-test-").FullName;
        public string Screen;

        public Phone() { Url = io_server.Urls.First(); }

        /// <summary>Writes the app's settings row into the storage, as an earlier install left it.</summary>
        public void OldInstall(string as_did, int ai_push_device_id, int ai_push_version)
        {
            string ls_dir = Path.Combine(Storage, "Documents");
            Directory.CreateDirectory(ls_dir);
            using var db = new SQLiteConnection(Path.Combine(ls_dir, "lanmevo.db3"));
            db.CreateTable<AppSettingsModel>();
            db.Insert(new AppSettingsModel { ID = 1, did = as_did, push_device_id = ai_push_device_id, push_version = ai_push_version, csc = "", csn = "" });
        }

        /// <summary>Starts the device (Device options such as --tablet, --api 30) and returns its first screen.</summary>
        public string Launch(params string[] am_args)
        {
            Quit();
            var lo_start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string s in new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--server", Url, "--storage", Storage }.Concat(am_args))
                lo_start.ArgumentList.Add(s);
            io_device = Process.Start(lo_start);
            io_device.ErrorDataReceived += (o, e) => { lock (isb_err) isb_err.AppendLine(e.Data); };
            io_device.BeginErrorReadLine();
            return Read();
        }

        /// <summary>Does one command (tap, type, switch, refresh, back, push, token, open-notification) and returns the screen after it.</summary>
        public string Do(string as_command)
        {
            io_device.StandardInput.WriteLine(as_command);
            io_device.StandardInput.Flush();
            return Read();
        }

        string Read()
        {
            var sb = new StringBuilder();
            Task<string> lt = null;
            while (true)
            {
                lt = io_device.StandardOutput.ReadLineAsync();
                if (!lt.Wait(TimeSpan.FromSeconds(60)) || lt.Result == null)
                    throw new Exception("the device stopped answering after:\n" + sb + "\nstderr:\n" + isb_err);
                if (lt.Result == ">") break;
                sb.Append(lt.Result).Append('\n');
            }
            Screen = sb.ToString();
            // a command the device could not do, or an exception on the app's main thread, fails the test
            Assert.DoesNotMatch("(?m)^(! |error: )", Screen);
            return Screen;
        }

        /// <summary>Runs the commands in order; returns the last screen.</summary>
        public string Run(params string[] am_commands)
        {
            foreach (string s in am_commands) Do(s);
            return Screen;
        }

        /// <summary>Adds a school through the toolbar's Add page (search text, then the row).</summary>
        public string Add(string as_search, string as_name) => Run("tap Add", "type " + as_search, "tap " + as_name);

        /// <summary>Asks the service over its own wire (action.aspx), as the app does.</summary>
        public XElement Service(string as_query) => XElement.Parse(ic_http.GetStringAsync(Url + "/enews/action.aspx?" + as_query).Result);

        /// <summary>The push setting the service holds for a publication of a school, for the push device pdid.</summary>
        public string Push(string as_code, string as_name, int ai_pdid = 1) =>
            Service("a=get_push_settings&c=" + as_code + "&pdid=" + ai_pdid).Elements("item").Single(x => (string)x.Element("address_book_desc") == as_name).Element("push").Value;

        public byte[] Get(string as_path) => ic_http.GetByteArrayAsync(Url + as_path).Result;

        /// <summary>The service stops (its memory of devices goes with it) and, unless ab_stay_down, starts again on the same address.</summary>
        public void Restart(bool ab_stay_down = false)
        {
            io_server.StopAsync().Wait();
            ((IDisposable)io_server).Dispose();
            io_server = ab_stay_down ? null : server::EnewsServer.Program.cf_start(Url);
        }

        /// <summary>The app's device id, as its settings row holds it.</summary>
        public string Did()
        {
            using var db = new SQLiteConnection(Path.Combine(Storage, "Documents", "lanmevo.db3"), SQLiteOpenFlags.ReadOnly);
            return db.Find<AppSettingsModel>(1).did;
        }

        void Quit()
        {
            if (io_device == null) return;
            try { io_device.StandardInput.WriteLine("quit"); io_device.StandardInput.Close(); } catch (IOException) { }
            if (!io_device.WaitForExit(5000)) io_device.Kill(true);
            io_device.Dispose();
            io_device = null;
        }

        public void Dispose()
        {
            Quit();
            if (io_server != null) Restart(true);
            try { Directory.Delete(Storage, true); } catch (IOException) { }
        }
    }
}
