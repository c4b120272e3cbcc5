// Stands in for the phone: launches the app's MainActivity as Android does, prints its screen as text and passes a person's (or the phone's) commands to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.StandIn;
using LanmeVo;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LanmeVo.Device
{
    static class Program
    {
        static int ii_notifications, ii_started;

        static int Main(string[] args)
        {
            string ls_server = "http://127.0.0.1:5080", ls_storage = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server": ls_server = args[++i]; break;
                    case "--tablet": Phone.Idiom = "Tablet"; break;
                    case "--api": Phone.SdkInt = int.Parse(args[++i]); break;
                    case "--night": Phone.Night = true; break;
                    case "--no-play-services": Phone.PlayServices = false; break;
                    case "--picker-cancels": Phone.PickerCancels = true; break;
                    case "--storage": ls_storage = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: Device --server URL [--tablet] [--api N] [--night] [--no-play-services] [--picker-cancels] [--storage DIR]");
                        return 2;
                }
            }
            // the phone's storage: Personal and MyDocuments are HOME here
            ls_storage = ls_storage == null ? Directory.CreateTempSubdirectory("lanmevo-phone-").FullName : Path.GetFullPath(ls_storage);
            Directory.CreateDirectory(ls_storage);
            Environment.SetEnvironmentVariable("HOME", ls_storage);
            Phone.Storage = ls_storage;
            Console.Error.WriteLine("phone storage: " + ls_storage);

            cl_globals.ib_live = false;
            cl_globals.cp_local_server = ls_server.TrimEnd('/');

            MainLoop.Start();
            var lo_launch = new Android.Content.Intent(Android.Content.Intent.ActionMain);
            lo_launch.AddCategory(Android.Content.Intent.CategoryLauncher);
            Phone.Launch(lo_launch);
            Show(null);

            string ls_line;
            while ((ls_line = Console.In.ReadLine()) != null)
            {
                string ls_message;
                try
                {
                    ls_message = Command(ls_line.Trim());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ls_message = e.GetType().Name + ": " + e.Message;
                }
                if (ls_message == "quit") break;
                Show(ls_message);
            }
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>Does one command; returns a message to show above the screen (null when none).</summary>
        static string Command(string as_line)
        {
            int li_space = as_line.IndexOf(' ');
            string ls_cmd = (li_space < 0 ? as_line : as_line.Substring(0, li_space)).ToLowerInvariant();
            string ls_arg = li_space < 0 ? "" : as_line.Substring(li_space + 1).Trim();
            int li_nth = 1;
            Match m = Regex.Match(ls_arg, @"^(.*?)\s+@(\d+)$");
            if (m.Success && ls_cmd != "push")
            {
                ls_arg = m.Groups[1].Value;
                li_nth = int.Parse(m.Groups[2].Value);
            }
            switch (ls_cmd)
            {
                case "": return null;
                case "quit": return "quit";
                case "tap":
                    return OnScreen(s =>
                    {
                        Target t = Screen.Find(s.Taps, ls_arg, li_nth);
                        if (t == null) return "nothing to tap: " + ls_arg;
                        if (!t.Enabled) return "disabled: " + ls_arg;
                        t.Act();
                        return null;
                    });
                case "type":
                    return OnScreen(s =>
                    {
                        // With no focused Entry the text goes into the first one, and it replaces
                        // the whole text at once, where a phone types only into the focused field,
                        // key by key.
                        Entry e = s.Entries.FirstOrDefault(x => x.IsFocused) ?? s.Entries.FirstOrDefault();
                        if (e == null) return "no entry to type into";
                        e.SetValueFromRenderer(Entry.TextProperty, ls_arg);
                        return null;
                    });
                case "switch":
                    return OnScreen(s =>
                    {
                        Target t = Screen.Find(s.Switches, ls_arg, li_nth);
                        if (t == null) return "no switch in a row: " + ls_arg;
                        if (!t.Enabled) return "switch disabled: " + ls_arg;
                        t.Switch.SetValueFromRenderer(Switch.IsToggledProperty, !t.Switch.IsToggled);
                        return null;
                    });
                case "refresh":
                    return OnScreen(s =>
                    {
                        ListView lv = s.Lists.FirstOrDefault(x => x.IsPullToRefreshEnabled && ((IListViewController)x).RefreshAllowed && x.IsEnabled);
                        if (lv == null) return "no list to pull down";
                        lv.SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                        ((IListViewController)lv).SendRefreshing();
                        return null;
                    });
                case "back":
                    return OnScreen(s =>
                    {
                        if (s.Alert != null) FormsPlatform.Answer(s.Alert, false);
                        else if (!FormsPlatform.BackPressed()) return "back: nothing to go back to (Android would close the app)";
                        return null;
                    });
                case "push":
                    List<string> lm = Words(ls_arg);
                    if (lm.Count < 4) return "push <cc> <eid> <abid> <title> <body>";
                    var ld_data = new Dictionary<string, string> { { "cc", lm[0] }, { "eid", lm[1] }, { "abid", lm[2] } };
                    Phone.DeliverMessage(lm[3], string.Join(" ", lm.Skip(4)), ld_data);
                    return null;
                case "token":
                    Phone.NewToken();
                    return null;
                case "open-notification":
                    Android.App.Notification n = MainLoop.Invoke(() => Phone.Notifications.LastOrDefault());
                    if (n == null) return "no notification";
                    Phone.OpenNotification(n);
                    return null;
                default:
                    return "unknown command: " + ls_cmd + " (tap, type, switch, refresh, back, push, token, open-notification, quit)";
            }
        }

        /// <summary>Looks at the screen and acts on it, on the main thread.</summary>
        static string OnScreen(Func<Screen, string> af_act) => MainLoop.Invoke(() => af_act(Screen.Build()));

        /// <summary>Words of a line; "double quotes" keep spaces.</summary>
        static List<string> Words(string s) =>
            Regex.Matches(s, "\"([^\"]*)\"|(\\S+)").Select(x => x.Groups[1].Success ? x.Groups[1].Value : x.Groups[2].Value).ToList();

        /// <summary>Waits for the app to settle, then prints the screen and a line with only ">".</summary>
        static void Show(string as_message)
        {
            bool lb_settled = MainLoop.WaitSettled();
            var sb = new StringBuilder();
            if (as_message != null) sb.Append("! ").Append(as_message).Append('\n');
            if (!lb_settled) sb.Append("! the app has not settled (still working)\n");
            MainLoop.Invoke(() =>
            {
                try
                {
                    foreach (string l in Screen.Build().Lines) sb.Append(l).Append('\n');
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    sb.Append("error: the screen could not be read: ").Append(e.Message).Append('\n');
                }
                foreach (Android.App.Notification n in Phone.Notifications.Skip(ii_notifications))
                    sb.Append("notification: ").Append(n.Title).Append(" | ").Append(n.Text).Append('\n');
                ii_notifications = Phone.Notifications.Count;
                foreach (string l in Phone.Started.Skip(ii_started)) sb.Append("started: ").Append(l).Append('\n');
                ii_started = Phone.Started.Count;
                lock (MainLoop.Errors)
                {
                    foreach (string l in MainLoop.Errors) sb.Append("error: ").Append(l).Append('\n');
                    MainLoop.Errors.Clear();
                }
                return 0;
            });
            sb.Append(">\n");
            Console.Out.Write(sb.ToString());
            Console.Out.Flush();
        }
    }
}
