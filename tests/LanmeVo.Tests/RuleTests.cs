/*
 * Checks the rules the jobs rest on, one page or helper per test, with inputs on each side of the
 * line. The inputs pair two letters with three, three digits with four, a wrong password with a
 * right one, and a reachable service with an unreachable one. Most tests start from WithGreenhill,
 * so a school with publications is already current. Two tests call the app's types directly:
 * cl_encrypt reads back the token in an attachment address, and PDFProvider is given crafted
 * content URIs under a temporary HOME.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using LanmeVo.Droid;
using Xunit;

namespace LanmeVo.Tests
{
    /// <summary>The rules the jobs rest on, each with the cases that tell a fault.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Guide is the start of the add page's help label, and it shows whenever no search has
        /// run.
        /// </summary>
        const string GH = "Greenhill Primary School", Guide = "label: Type in the first 3 letters";

        /// <summary>
        /// Returns a Phone with GH current. The caller owns it and disposes it with using.
        /// </summary>
        static Phone WithGreenhill()
        {
            var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            return p;
        }

        [Fact]
        public void PageAdd_SearchesFromThreeLettersOrFourDigits()
        {
            using var p = new Phone();
            p.Launch();
            p.Do("tap Add");
            // Two letters: only the guide shows.
            Assert.Contains(Guide, p.Do("type Gr"));
            Assert.Contains("list:\n  row: Greenhill Primary School\n", p.Do("type Gre"));
            // Screen still holds the last screen, after the three-letter search.
            Assert.DoesNotContain(Guide, p.Screen);
            // Three digits is not enough, since digits need four, so no list appears.
            string s = p.Do("type 305");
            Assert.Contains(Guide, s);
            Assert.DoesNotContain("list:", s);
            s = p.Do("type 3051");
            // "3051" matches both schools.
            Assert.Contains("list:\n  row: Greenhill Primary School\n  row: Lakeside Primary School\n", s);
            Assert.DoesNotContain(Guide, s);
        }

        [Fact]
        public void EnewsController_TagsThisServicesLinksAndOpensPdfsInTheViewer()
        {
            using var p = WithGreenhill();
            string s = p.Do("tap School Website");
            Assert.Contains("[PageWeb]\n", s);
            // Links to the service's own pages get src=G and did=G plus this device's id appended.
            Assert.Contains("web: " + p.Url + "/enews/page.aspx?p=greenhill&src=G&did=G" + p.Did() + "\n", s);
            Assert.Contains("| Welcome to Greenhill Primary School", s);
            p.Do("back");
            s = p.Do("tap Enrolment Guide");
            Assert.Contains("[PageWebPDF]\n", s);
            // Service PDFs open in the bundled pdf.js viewer, with the PDF's address
            // percent-encoded into its file parameter.
            Assert.Contains("web: file:///android_asset/pdfjs/web/viewer.html?file=" + Uri.EscapeDataString(p.Url + "/enews/files/enrolment-guide.pdf") + "\n  | PDF ", s);
        }

        [Fact]
        public void PageWeb_RoutesAttachmentsAndDeviceLinks()
        {
            using var p = WithGreenhill();
            p.Run("tap Weekly Newsletter", "tap Week 6 Newsletter");
            // a PDF attachment: the payload names application/pdf, so it opens in the PDF page
            string s = p.Do("tap Excursion Form");
            Assert.Contains("page: Greenhill PS [PageWebPDF]", s);
            // The attachment link is carried, percent-encoded, inside the viewer's file parameter.
            Assert.Contains("Image%2FAttachment%3Fa%3D", s);
            Assert.Contains("| PDF " + p.Get("/enews/files/excursion-form.pdf").Length + " bytes", s);
            p.Do("back");
            // an image attachment: re-encrypted as inline and shown in the same web view
            s = p.Do("tap Class Photo.png");
            Assert.Contains("[PageWeb]\n", s);
            // Group 1 captures the encrypted a parameter, and f carries the display name with its
            // space encoded.
            Match m = Regex.Match(s, "web: " + Regex.Escape(p.Url) + @"/enews/Image/Attachment\?a=([^&\s]+)&f=Class%20Photo\.png\n  \| \[image image/png, \d+ bytes\]");
            Assert.True(m.Success, s);
            // The decrypted token has four tab-separated fields: stored file, content type,
            // disposition and display name. The third must read inline.
            Assert.Equal("class-photo.png\timage/png\tinline\tClass Photo.png", new cl_encrypt().Decrypt(Uri.UnescapeDataString(m.Groups[1].Value)));
            // mailto goes to the device's mail app
            s = p.Run("tap Back", "tap Email the office");
            Assert.Contains("started: SENDTO mailto:office@greenhill.example", s);
        }

        [Fact]
        public void ActionPhone_CleansTheNumberWithOrWithoutItsPrefix()
        {
            using var p = WithGreenhill();
            // Both routes must give the same bare digits: "(03) 9876 5432" loses its parentheses
            // and spaces to become 0398765432. The newline right after the digits allows nothing
            // else.
            Assert.Contains("started: VIEW tel:0398765432\n", p.Run("tap Weekly Newsletter", "tap Week 6 Newsletter", "tap Phone the office"));
            Assert.Contains("started: VIEW tel:0398765432\n", p.Run("back", "back", "tap Info", "tap (03) 9876 5432"));
        }

        [Fact]
        public void PageBooks_GroupsByListAndAsksForTheSchoolPassword()
        {
            using var p = WithGreenhill();
            // Rows are grouped under their list headers, and the locked publication carries the
            // lock image.
            Assert.Contains("list:\n  header: Newsletters\n  row: Weekly Newsletter\n  row: Principal's Report | [image lock.png]\n  header: Sport\n  row: Sports News\n" +
                "  header: School Information\n  row: School Website\n  row: Enrolment Guide\n  row: School Calendar\n  row: Sports Calendar\n  row: Parent Forms\n", p.Screen);
            string s = p.Add("Riv", "Riverside Secondary College");
            // This school asks for its password before any books show.
            Assert.Contains("[PagePassword]", s);
            Assert.Contains("label: This school is protected by a password.", s);
            s = p.Run("type river", "tap OK");
            Assert.Contains("[PagePassword]", s);
            // A wrong password keeps the prompt and adds an error label.
            Assert.Contains("label: The password is not correct.", s);
            s = p.Run("type river2024", "tap OK");
            Assert.Contains("[PageBooks]\n", s);
            Assert.Contains("list:\n  header: News\n  row: College News\n  header: Senior School\n  row: Year 12 Bulletin\n", s);
        }

        [Fact]
        public void PageAppCalendar_GroupsByMonthAndReportsAFailedFetch()
        {
            using var p = WithGreenhill();
            string s = p.Do("tap School Calendar");
            string ls_expected = "", ls_month = "";
            // Events are at fixed offsets from today, so the expected headers are rebuilt from
            // today's date. A header is added only when the month changes. On day 25 of a 30-day
            // month, +2 and +9 fall in different months and give two headers.
            foreach ((int days, string subject) in new[] { (2, "Whole School Assembly"), (9, "Swimming Carnival"), (40, "School Concert"), (70, "Sports Day") })
            {
                string ls = DateTime.Today.AddDays(days).ToString("MMMM yyyy", CultureInfo.InvariantCulture);
                if (ls != ls_month) ls_expected += "header: " + ls + "\n";
                ls_month = ls;
                ls_expected += "row: " + subject + "\n";
            }
            // The pattern keeps header lines and each row's title and drops the " | ..." tail, so
            // event times do not affect the match.
            Assert.Equal(ls_expected, string.Concat(Regex.Matches(s, @"(?m)^  ((header: .*)|(row: [^|\n]*?)( \|.*)?)$").Select(x => x.Groups[2].Value + x.Groups[3].Value + "\n")));
            Assert.Contains("| Whole School Assembly", p.Do("tap Whole School Assembly"));
            p.Run("back", "back");
            // A calendar with nothing set up shows a label instead of a list.
            Assert.Contains("label: Feature available for use but not yet configured on account.", p.Do("tap Sports Calendar"));
            p.Run("back");
            p.Restart(true); // the service cannot be reached
            s = p.Do("tap School Calendar");
            // A failed fetch shows an alert. It shows neither the empty-calendar label nor stale
            // rows.
            Assert.Contains("alert: LanmeVo | ", s);
            Assert.DoesNotContain("label: There are no upcoming events.", s);
            Assert.DoesNotContain("row:", s);
        }

        [Fact]
        public void PageSettings_GroupButtonTurnsEnabledSwitchesOffOrOn()
        {
            using var p = WithGreenhill();
            p.Do("tap Settings");
            // The three settings are joined in row order: Weekly, Principal's, Sports.
            string push() => p.Push("GHPS", "Weekly Newsletter") + p.Push("GHPS", "Principal's Report") + p.Push("GHPS", "Sports News");
            p.Do("tap Off/On"); // all enabled on: off; the locked publication is left as it is
            // "NYN": the locked middle publication stays on.
            Assert.Equal("NYN", push());
            p.Do("tap Off/On"); // all off: on
            Assert.Equal("YYY", push());
            p.Run("switch Weekly Newsletter", "tap Off/On"); // as many on as off: on
            Assert.Equal("YYY", push());
            // Each row shows its switch state. The locked row keeps its lock image before the
            // switch.
            Assert.Contains("row: Weekly Newsletter | [on]\n  row: Principal's Report | [image lock.png] | [on]\n  row: Sports News | [on]", p.Screen);
        }

        [Fact]
        public void Settings_SchoolTheServiceRefusesDoesNotStay()
        {
            using var p = new Phone();
            p.Launch();
            p.Restart(); // the service forgets push device 1
            string s = p.Add("Gre", GH);
            // The add page stays open with the service's refusal as an alert.
            Assert.Contains("[PageAdd]", s);
            Assert.Contains("alert: LanmeVo | Unknown push device id 1 | [ok]", s);
            // After the alert and back, the books page still has no school.
            Assert.Contains("label: No schools have been selected.", p.Run("tap ok", "back"));
            Assert.Contains("alert: LanmeVo | No schools have been selected yet.", p.Do("tap Favourites"));
            // A fresh launch confirms that nothing was stored.
            Assert.Contains("label: No schools have been selected.", p.Launch());
        }

        [Fact]
        public void Registration_UnknownStoredPushDeviceGetsANewOneAndNoMigrationAtTheCurrentVersion()
        {
            using var p = new Phone();
            // The same earlier device id as the job test, with other arguments.
            p.OldInstall("old-device-0001", 77, 2);
            Assert.Contains("label: No schools have been selected.", p.Launch());
            string s = p.Add("Gre", GH);
            Assert.StartsWith("page: Greenhill PS [PageBooks]", s);
            // Adding goes through with no alert at all.
            Assert.DoesNotContain("alert:", s);
            // Push is given 1 as its extra argument, the same id the Service queries use for the
            // push device.
            Assert.Equal("Y", p.Push("GHPS", "Weekly Newsletter", 1));
        }

        [Fact]
        public void PdfDownload_TakesTheFileNameFromTheAttachmentLink()
        {
            using var p = WithGreenhill();
            string s = p.Run("tap Weekly Newsletter", "tap Week 6 Newsletter", "tap Excursion Form", "tap Download");
            // The picker's title comes from the attachment's name instead of the fixed default.
            Assert.Contains("started: CREATE_DOCUMENT application/pdf TITLE=Excursion Form ", s);
            // The file is saved under exactly that name, with no extension added.
            Assert.Equal(p.Get("/enews/files/excursion-form.pdf"), File.ReadAllBytes(Path.Combine(p.Storage, "Download", "Excursion Form")));
        }

        [Fact]
        public void PdfProvider_OpensOnlyFilesInsideItsFolder()
        {
            // HOME is saved so the finally block can restore it. The temporary directory becomes
            // the home for this test.
            string ls_home = Environment.GetEnvironmentVariable("HOME"), ls_temp = Directory.CreateTempSubdirectory("lanmevo-home-").FullName;
            try
            {
                Environment.SetEnvironmentVariable("HOME", ls_temp);
                // Resolved after HOME is swapped; the Create option and the next line make sure
                // the folder exists.
                string ls_docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(ls_docs);
                // A minimal PDF signature is enough content for the provider to open.
                File.WriteAllText(Path.Combine(ls_docs, "in.pdf"), "%PDF-");
                File.WriteAllText(Path.Combine(ls_temp, "x.pdf"), "%PDF-");
                var lo_provider = new PDFProvider();
                // A ".." segment must not reach the file outside the folder; the provider returns
                // null.
                Assert.Null(lo_provider.OpenFile(Android.Net.Uri.Parse("content://com.galdeto.renmelin/../x.pdf"), "r"));
                Assert.NotNull(lo_provider.OpenFile(Android.Net.Uri.Parse("content://com.galdeto.renmelin/in.pdf"), "r"));
                // A missing file gives null as well, not an exception.
                Assert.Null(lo_provider.OpenFile(Android.Net.Uri.Parse("content://com.galdeto.renmelin/missing.pdf"), "r"));
            }
            finally
            {
                // HOME is restored and the temporary tree deleted even when an assertion fails.
                Environment.SetEnvironmentVariable("HOME", ls_home);
                Directory.Delete(ls_temp, true);
            }
        }
    }
}
