/*
 * Drives the whole app through a Phone object, the way a person would use it. Each test launches
 * it, sends text commands through Do or Run, and asserts on the plain-text screen those calls
 * return, made of lines such as "page:", "toolbar:", "list:", "row:" and "alert:". Alongside the
 * screen, tests query the backing service directly through Service, Push and Get, so each job is
 * checked both by what the person sees and by what the service holds. Most tests call Launch first
 * and then Add a school, because the later pages need a current school. Each Phone is disposed by
 * its using block.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace LanmeVo.Tests
{
    /// <summary>One test per job the app does, driven from MainActivity as a person uses the phone.</summary>
    public class JobTests
    {
        /// <summary>
        /// GH is the school's full name as it appears in search results and favourites rows.
        /// NoSchool is the whole label the books page shows while no school is current, so matching
        /// it proves nothing was chosen.
        /// </summary>
        const string GH = "Greenhill Primary School", NoSchool = "label: No schools have been selected. Please select a school from the + toolbar item.";

        [Fact]
        public void StartRegistersTheDeviceAndShowsBooksOrMasterDetail()
        {
            using (var p = new Phone())
            {
                string s = p.Launch();
                // On a phone the books page stands alone, and its toolbar starts with Info.
                Assert.StartsWith("page:  [PageBooks]\ntoolbar: Info | Settings | Add | Favourites\n", s);
                Assert.Contains(NoSchool, s);
                // "0" back from the service for push device id 1 shows that start-up registered
                // the device. An id the service does not know returns an error text instead, as
                // the push test shows with id 2.
                Assert.Equal("0", p.Service("a=set_settings_by_customer&c=LKPS&t=N&pdid=1").Value); // push device 1 is known
            }
            using (var t = new Phone())
            {
                // The tablet flag splits the screen into master and detail. Registration must
                // still happen without play services, as the next assertion checks.
                string s = t.Launch("--tablet", "--no-play-services");
                // On a tablet the master toolbar shows Home where the phone shows Info, and the
                // detail side holds the summary page.
                Assert.Matches(@"^master:\n  page:  \[PageBooks\]\n  toolbar: Home \| Settings \| Add \| Favourites\n(.*\n)*detail:\n  page:  \[PageSummary\]", s);
                Assert.Equal("0", t.Service("a=set_settings_by_customer&c=LKPS&t=N&pdid=1").Value);
            }
        }

        [Fact]
        public void AddASchoolByNameStoresItAndRegistersItForPush()
        {
            using var p = new Phone();
            p.Launch();
            // Add takes the typed search text and the result row to tap. "Gre" is three letters,
            // the shortest search the add page runs.
            string s = p.Add("Gre", GH);
            // After adding, the books page is titled with the school's short name.
            Assert.StartsWith("page: Greenhill PS [PageBooks]", s);
            Assert.Contains("row: Weekly Newsletter", s);
            // Push(school code, publication) reads the service's push setting. "Y" shows that
            // adding the school switched its publications on for this device.
            Assert.Equal("Y", p.Push("GHPS", "Sports News"));
            // Launching the same Phone again keeps its storage, so the row proves the school was
            // persisted.
            Assert.Contains("row: Weekly Newsletter", p.Launch()); // stored: the next start shows it
            // Four digits is the other accepted search form, and its results include the row
            // tapped after the restart.
            p.Run("tap Add", "type 3051");
            p.Restart(true); // the service cannot be reached: the choice is not kept, and the page says why
            Assert.Contains("alert: LanmeVo | Connection refused", p.Do("tap Lakeside Primary School"));
            // Two backs leave the search, and Favourites still lists one school, so the refused
            // choice was never stored.
            Assert.EndsWith("list:\n  row: Greenhill Primary School\n", p.Run("back", "back", "tap Favourites"));
        }

        [Fact]
        public void FavouritesChoosesTheCurrentSchool()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // Adding a second school makes it current. Its books page lacks the first school's
            // newsletter row.
            Assert.DoesNotContain("row: Weekly Newsletter", p.Add("Lak", "Lakeside Primary School"));
            string s = p.Do("tap Favourites");
            // Both stored schools are listed.
            Assert.Contains("page: Favourites [PageFavourites]\nlist:\n  row: Greenhill Primary School\n  row: Lakeside Primary School\n", s);
            // Tapping a favourite makes that school current again, so its books come back.
            s = p.Do("tap " + GH);
            Assert.Contains("[PageBooks]", s);
            Assert.Contains("row: Weekly Newsletter", s);
        }

        [Fact]
        public void BooksListSignUpTextHeaderImageAndPullToRefresh()
        {
            using var p = new Phone();
            p.Launch();
            // A school with no publications gets a sign-up label and no list at all.
            string s = p.Add("Lak", "Lakeside Primary School");
            Assert.Contains("label: Sign up for a free 30 day trial at www.lanmevo.example, show LanmeVo to school staff or phone us.", s);
            Assert.DoesNotContain("list:", s);
            s = p.Add("Gre", GH);
            // The header image comes before the grouped list.
            Assert.Contains("image: stream\nlist:\n  header: Newsletters\n", s);
            // The sign-up label must not linger once a school with publications is current.
            Assert.DoesNotContain("Sign up", s);
            // "refresh" is the pull gesture. The rows must follow the header again once it ends.
            s = p.Do("refresh");
            Assert.Contains("image: stream\nlist:\n  header: Newsletters\n  row: Weekly Newsletter\n", s); // refreshing ended
        }

        [Fact]
        public void ReadingANewsletterMarksItReadAtTheService()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // The unread query is keyed by the id Did returns, so the count belongs to this
            // device.
            string ls_unread = "a=get_unread&t=U&pdid=1&id=" + p.Did();
            Assert.Equal("9", p.Service(ls_unread).Value);
            string s = p.Do("tap Weekly Newsletter");
            // Each issue row is a title, then " | ", then a second field the pattern lets vary.
            Assert.Matches(@"label: Weekly Newsletter\nlist:\n  row: Week 6 Newsletter \| .*\n  row: Week 5 Newsletter", s);
            s = p.Do("tap Week 6 Newsletter");
            Assert.Contains("[PageWeb]\n", s);
            // The address is built from the service's Url plus the issue and school codes, and it
            // ends with this device's id. Opening it is what moves the unread count from 9 to 8
            // below.
            Assert.Contains("web: " + p.Url + "/enews/viewemail.aspx?e=1101&c=GHPS&stats=Y&src=GP&did=" + p.Did() + "\n", s);
            Assert.Contains("| Our book week parade is on Friday.", s);
            Assert.Equal("8", p.Service(ls_unread).Value);
        }

        [Fact]
        public void ProtectedPublicationOpensAfterItsPassword()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // A locked publication opens a password prompt instead of its issues.
            Assert.Contains("label: This publication is protected by a password.", p.Do("tap Principal's Report"));
            // The typed text goes into the prompt's field before OK is tapped.
            string s = p.Run("type report123", "tap OK");
            Assert.Contains("[PageNews]", s);
            Assert.Contains("row: Principal's Report - March", s);
            Assert.Contains("image: stream\n", s); // the school's header, as on the books page
            // The row must end right after its title. A lock would have added " | [image
            // lock.png]" before the newline.
            Assert.Contains("row: Principal's Report\n", p.Do("back")); // the lock is gone
        }

        [Fact]
        public void OtherAppSectionListsItsItemsAndOpensOne()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // This section opens a list of items instead of newsletter issues.
            string s = p.Do("tap Parent Forms");
            Assert.Contains("[PageAppItems]\n", s);
            // The items are listed in the service's order.
            Assert.Contains("list:\n  row: Canteen Orders\n  row: Uniform Shop\n  row: Uniform Order Form\n", s);
            s = p.Do("tap Canteen Orders");
            Assert.Contains("[PageWeb]", s);
            Assert.Contains("| Order lunches online before 9 am each school day.", s);
        }

        [Fact]
        public void SchoolInformationShowsDetailsAndCounts()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            string s = p.Do("tap Info");
            // Info opens the summary page for the current school.
            Assert.StartsWith("page: Greenhill PS [PageSummary]", s);
            // 1 newsletter in 24 h, 5 in 7 days, 8 in 14 days (the service counts from its start)
            Assert.Contains("label: Greenhill Primary School\nimage: summary_24.png\nimage: summary_7.png\nimage: summary_14.png\nlabel: 1\nlabel: 5\nlabel: 8\n", s);
            // Each contact line is marked "(tap)". DeviceActionsStartOtherApps taps these lines to
            // start other apps.
            Assert.Contains("label: (03) 9876 5432 (tap)\nlabel: office@greenhill.example (tap)\nlabel: " + p.Url + "/enews/page.aspx?p=greenhill (tap)\nlabel: 12 Hill Street (tap)\nlabel: Greenhill VIC 3051 (tap)", s);
        }

        [Fact]
        public void SettingsSwitchAndMarkReadReachTheService()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // Run sends its commands in order and returns the last screen. "switch" flips one
            // publication's switch.
            string s = p.Run("tap Settings", "switch Weekly Newsletter");
            Assert.Contains("row: Weekly Newsletter | [off]", s);
            // Only the switched publication changes at the service; the other stays "Y".
            Assert.Equal("N", p.Push("GHPS", "Weekly Newsletter"));
            Assert.Equal("Y", p.Push("GHPS", "Sports News"));
            s = p.Do("tap Mark Unread Alerts As Read @2"); // the school's button (the menu item is the first)
            Assert.Contains("alert: LanmeVo | Unread alerts have been marked as read. | [ok]", s);
            // After the school's button, the unread count for this device is 0.
            Assert.Equal("0", p.Service("a=get_unread&t=U&pdid=1&id=" + p.Did()).Value);
        }

        [Fact]
        public void WebPageBackAndForward()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            p.Run("tap Weekly Newsletter", "tap Week 6 Newsletter");
            // A link inside the open newsletter.
            string s = p.Do("tap Greenhill Primary School web page");
            Assert.Contains("| Welcome to Greenhill Primary School", s);
            // Back returns to the newsletter.
            Assert.Contains("| Our book week parade is on Friday.", p.Do("tap Back"));
            s = p.Do("tap Forward");
            // Forward comes back to the school page, and the address must end at its page
            // parameter.
            Assert.Contains("web: " + p.Url + "/enews/page.aspx?p=greenhill\n", s);
        }

        [Fact]
        public void PdfDownloadsThroughThePickerOrOpensThroughThePdfProvider()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // Get fetches the raw bytes from the service, and the saved copies are compared
            // against them.
            byte[] lb_pdf = p.Get("/enews/files/enrolment-guide.pdf");
            string s = p.Do("tap Enrolment Guide");
            // The PDF page adds Download to the web toolbar.
            Assert.Contains("[PageWebPDF]\ntoolbar: Back | Forward | Download\n", s);
            // The viewer reports the same byte length the service served.
            Assert.Contains("| PDF " + lb_pdf.Length + " bytes", s);
            s = p.Do("tap Download");
            // Download starts a create-document picker with a fixed title and PDF type.
            Assert.Contains("started: CREATE_DOCUMENT application/pdf TITLE=LanmeVo.pdf", s);
            Assert.Contains("label: Downloaded Enrolment Guide Please see your downloads folder.", s);
            // The bytes saved under Storage/Download must equal the served bytes exactly.
            Assert.Equal(lb_pdf, File.ReadAllBytes(Path.Combine(p.Storage, "Download", "LanmeVo.pdf")));

            // Relaunching with this API level makes the PDF page offer Open, as the next line
            // taps.
            p.Launch("--api", "30");
            s = p.Run("tap Enrolment Guide", "tap Open");
            // The file opens through the PDF provider's content URI, and the viewer reports the
            // full length.
            Assert.Contains("started: VIEW content://com.galdeto.renmelin/LanmeVo.pdf application/pdf (opened, " + lb_pdf.Length + " bytes)", s);
            // The opened copy is written under Documents rather than Download.
            Assert.Equal(lb_pdf, File.ReadAllBytes(Path.Combine(p.Storage, "Documents", "LanmeVo.pdf")));

            p.Launch("--picker-cancels"); // the person cancels where to save: nothing is downloaded, no crash
            // The pattern allows any text between the title and "-> cancelled".
            Assert.Matches(@"started: CREATE_DOCUMENT application/pdf TITLE=LanmeVo\.pdf [^\n]*-> cancelled\n", p.Run("tap Enrolment Guide", "tap Download"));
        }

        [Fact]
        public void PushBecomesANotificationThatOpensThePushedNewsletter()
        {
            using var p = new Phone();
            p.Launch();
            p.Add("Gre", GH);
            // A push for the current school. The quoted pair becomes the notification's title and
            // text.
            string s = p.Do("push GHPS 1102 GHPS-WEEKLY \"New newsletter\" \"Week 5 is out\"");
            Assert.Contains("notification: New newsletter | Week 5 is out", s);
            s = p.Do("open-notification");
            Assert.Contains("[PageNews]", s);
            // The pushed issue's row is marked highlighted. The rows around it must not be,
            // because [^\n(]* forbids a parenthesis.
            Assert.Matches(@"row: Week 6 Newsletter \| [^\n(]*\n  row: Week 5 Newsletter \| .* \(highlighted\)\n  row: Week 4 Newsletter \| [^\n(]*\n", s);
            p.Do("token"); // a new token updates push device 1 rather than adding another
            // Id 2 is still unknown, so the new token added no second push device.
            Assert.Equal("Unknown push device id 2", p.Service("a=set_settings_by_customer&c=LKPS&t=N&pdid=2").Value);
            Assert.Equal("0", p.Service("a=set_settings_by_customer&c=LKPS&t=N&pdid=1").Value);
            p.Do("push GHPS 1102 GHPS-WEEKLY \"New newsletter\" \"Week 5 is out\"");
            p.Restart(true); // opened while the service cannot be reached: the books page, no crash
            // The notification falls back to the school's books page.
            Assert.StartsWith("page: Greenhill PS [PageBooks]", p.Do("open-notification"));
        }

        [Fact]
        public void OldInstallBringsItsSchoolsAcross()
        {
            using var p = new Phone();
            // Prepared before the first Launch, so start-up finds the earlier install's data.
            p.OldInstall("old-device-0001", 0, 1);
            string s = p.Launch();
            Assert.StartsWith("page: Greenhill PS [PageBooks]", s);
            Assert.Contains("row: Weekly Newsletter", s);
            // Both earlier schools arrive in favourites, and push stays on for each of them below.
            Assert.Contains("list:\n  row: Greenhill Primary School\n  row: Riverside Secondary College\n", p.Do("tap Favourites"));
            Assert.Equal("Y", p.Push("GHPS", "Weekly Newsletter"));
            Assert.Equal("Y", p.Push("RVSC", "College News"));
        }

        [Fact]
        public void DeviceActionsStartOtherApps()
        {
            using var p = new Phone();
            // The first launch asks for notification and media permissions in one request.
            Assert.Contains("started: REQUEST_PERMISSIONS android.permission.POST_NOTIFICATIONS,android.permission.READ_MEDIA_IMAGES,android.permission.READ_MEDIA_VIDEO", p.Launch());
            p.Add("Gre", GH);
            Assert.Contains("label: Developed by LanmeVo (www.lanmevo.example) v6.250", p.Do("tap Info"));
            // Each contact line starts a matching action: email goes to SENDTO, the web address to
            // VIEW, and the street to a geo query at 0,0.
            Assert.Contains("started: SENDTO mailto:office@greenhill.example", p.Do("tap office@greenhill.example"));
            Assert.Contains("started: VIEW " + p.Url + "/enews/page.aspx?p=greenhill", p.Do("tap " + p.Url + "/enews/page.aspx?p=greenhill"));
            Assert.Contains("started: VIEW geo:0,0?q=12 Hill Street", p.Do("tap 12 Hill Street"));
        }
    }
}
