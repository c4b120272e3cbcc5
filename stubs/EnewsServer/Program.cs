// Stands in for the eNews web service: action.aspx, viewemail.aspx, viewfile.aspx, attachments and pages, computed from seed.json in memory.
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using LanmeVo;

namespace EnewsServer
{
    public record cl_item(string name, string url);
    public record cl_event(int days, string time, string subject, string url);
    public record cl_news(int id, double hours, string subject, string text, string attachment, string attachment_desc);
    /// <summary>A publication (type null) or an app section (type set) of a school's books list.</summary>
    public record cl_book(string list, int id, string code, string name, int password_id, List<cl_news> newsletters,
        int section, int section_id, string type, List<cl_item> items, List<cl_event> events);
    public record cl_school(string code, string name, string postcode, string abbr, string address, string phone, string email,
        string web, string pdf, int password_id, string logo, string header, List<cl_book> books);
    public record cl_attach(string file, string type, string title);
    public record cl_page(string title, string text);
    public record cl_seed(Dictionary<string, string> passwords, Dictionary<string, List<string>> old_devices, Dictionary<string, string> files,
        List<cl_attach> attachments, Dictionary<string, cl_page> pages, List<cl_school> schools);

    public class Program
    {
        public static void Main(string[] args) { cf_build(args).Run(); }

        /// <summary>Builds and starts the service on as_url (port 0: a free port); app.Urls then holds the bound address.</summary>
        public static WebApplication cf_start(string as_url)
        {
            WebApplication l_app = cf_build(new[] { "--urls", as_url });
            l_app.Start();
            return l_app;
        }

        static WebApplication cf_build(string[] args)
        {
            WebApplicationBuilder l_builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            l_builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication l_app = l_builder.Build();
            cl_store l_store = new cl_store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            cl_encrypt l_enc = new cl_encrypt();
            string cf_base(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host + "/enews/";

            l_app.MapGet("/enews/action.aspx", (HttpContext c) => Results.Text(l_store.cf_action(c.Request.Query, cf_base(c)).ToString(), "text/xml", Encoding.UTF8));
            l_app.MapGet("/enews/viewemail.aspx", (HttpContext c) => l_store.cf_email(c.Request.Query, cf_base(c)) is string h ? Results.Text(h, "text/html", Encoding.UTF8) : Results.NotFound());
            l_app.MapGet("/enews/viewfile.aspx", (HttpContext c) => Results.Bytes(l_store.cf_image(c.Request.Query), "image/png"));
            l_app.MapGet("/enews/page.aspx", (HttpContext c) => l_store.cf_page(c.Request.Query["p"]) is string h ? Results.Text(h, "text/html", Encoding.UTF8) : Results.NotFound());
            l_app.MapGet("/enews/files/{name}", (string name, HttpContext c) => l_store.cf_file(name, c.Request.Query) is byte[] b ? Results.Bytes(b, cl_store.cf_type(name)) : Results.NotFound());
            l_app.MapGet("/enews/Image/Attachment", (HttpContext c) =>
            {
                // Payload: file, content type, stream|inline, title.
                string ls_a = c.Request.Query["a"].ToString().Replace(' ', '+');
                string ls_payload = l_enc.Decrypt(ls_a);
                string[] ls_fields = ls_payload.Split('\t');
                byte[] lb_file = ls_fields.Length >= 4 ? l_store.cf_file(ls_fields[0], null) : null;
                if (lb_file == null) return Results.NotFound();
                c.Response.Headers.ContentDisposition = (ls_fields[2] == "inline" ? "inline" : "attachment") + "; filename=\"" + ls_fields[^1] + "\"";
                return Results.Bytes(lb_file, ls_fields[1]);
            });
            return l_app;
        }
    }

    /// <summary>The service's data: the seed plus devices, push settings and reads, all in memory.</summary>
    class cl_store
    {
        readonly cl_seed io_seed;
        readonly DateTime id_start = DateTime.Now;
        readonly Dictionary<int, string[]> im_devices = new();    // push device id -> token, source, device id
        readonly HashSet<(int, int)> im_push = new();             // (push device id, publication id) with push on
        readonly HashSet<(string, int)> im_read = new();          // (device id, newsletter id) read
        int ii_next_device = 1;
        readonly cl_encrypt io_enc = new();

        public cl_store(string as_seed)
        {
            io_seed = JsonSerializer.Deserialize<cl_seed>(File.ReadAllText(as_seed), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
        }

        class cl_fail(string as_message) : Exception(as_message);

        static XElement cf_el(string as_name, params (string, object)[] am_fields) => new(as_name, am_fields.Select(f => new XElement(f.Item1, f.Item2 ?? "")));
        static string cf_abs(string as_base, string as_url) => string.IsNullOrEmpty(as_url) ? "" : as_url.StartsWith("http") ? as_url : as_base + as_url;
        DateTime cf_date(cl_news an) => id_start.AddHours(-an.hours);
        IEnumerable<cl_book> cf_pubs(cl_school as_school) => as_school.books.Where(b => b.type == null);
        IEnumerable<(cl_school s, cl_book b, cl_news n)> cf_news(IEnumerable<cl_school> am_schools) =>
            from s in am_schools from b in cf_pubs(s) from n in b.newsletters select (s, b, n);
        cl_school cf_school(string as_code) => io_seed.schools.FirstOrDefault(s => s.code.Equals(as_code, StringComparison.OrdinalIgnoreCase));
        XElement cf_customers(IEnumerable<cl_school> am_schools) => new("customers", am_schools.Select(s => cf_el("item", ("code", s.code), ("name", s.name))));

        public XElement cf_action(IQueryCollection aq, string as_base)
        {
            string q(string n) => aq[n].ToString();
            int qi(string n) => int.TryParse(aq[n], out int li) ? li : 0;
            XElement res(object v) => new("result", v);
            lock (this)
            {
                try
                {
                    int li_pdid = qi("pdid");
                    cl_school school() => cf_school(q("c")) ?? throw new cl_fail("Unknown school code '" + q("c") + "'");
                    switch (q("a"))
                    {
                        case "get_customers":
                            string ls_s = q("s").Trim();
                            return cf_customers(io_seed.schools.Where(s => ls_s == "" || s.postcode == ls_s || s.name.StartsWith(ls_s, StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.name));
                        case "get_customers_by_device":
                            List<string> lm_codes = io_seed.old_devices.GetValueOrDefault(q("odid")) ?? new();
                            return cf_customers(lm_codes.Take(qi("n") > 0 ? qi("n") : lm_codes.Count).Select(cf_school));
                        case "get_books":
                            cl_school l_school = school();
                            if (l_school.password_id > 0 && io_seed.passwords[l_school.password_id.ToString()] != q("pw"))
                                return new XElement("books", cf_el("item", ("list_name", ""), ("address_book", ""), ("address_book_desc", l_school.name), ("cp_address_books_id", -37),
                                    ("cp_password_id", l_school.password_id), ("pid", l_school.password_id), ("cp_app_sections_id", 0), ("app_section_type", ""), ("cp_app_section_items", 0), ("cp_section_id", 0), ("url", "")));
                            return new XElement("books", l_school.books.Select(b => cf_el("item", ("list_name", b.list), ("address_book", b.code ?? ""), ("address_book_desc", b.name),
                                ("cp_address_books_id", b.id), ("cp_password_id", b.password_id), ("pid", b.password_id), ("cp_app_sections_id", b.section), ("app_section_type", b.type ?? ""),
                                ("cp_app_section_items", b.items?.Count ?? b.events?.Count ?? 0), ("cp_section_id", b.section_id), ("url", b.items?.Count == 1 ? cf_abs(as_base, b.items[0].url) : ""))));
                        case "get_newsletters":
                            var l_pub = io_seed.schools.SelectMany(s => cf_pubs(s).Select(b => (s, b))).FirstOrDefault(p => p.b.id == qi("ab"));
                            if (l_pub.b == null) throw new cl_fail("Unknown publication " + q("ab"));
                            if (l_pub.b.password_id > 0 && io_seed.passwords[l_pub.b.password_id.ToString()] != q("pw")) throw new cl_fail("Incorrect password for " + l_pub.b.name);
                            return new XElement("newsletters", l_pub.b.newsletters.OrderBy(n => n.hours).Select(n => cf_el("item", ("id", n.id), ("subject", n.subject),
                                ("date", cf_date(n).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)), ("url", as_base + "viewemail.aspx?e=" + n.id + "&c=" + l_pub.s.code),
                                ("attachment", n.attachment == null ? "" : as_base + "files/" + n.attachment + "?e=" + n.id + "&c=" + l_pub.s.code), ("attachment_desc", n.attachment_desc))));
                        case "get_app_section_items":
                            cl_book l_sec = io_seed.schools.SelectMany(s => s.books).FirstOrDefault(b => b.type != null && b.section == qi("s")) ?? throw new cl_fail("Unknown app section " + q("s"));
                            return new XElement("app_items", (l_sec.items ?? new()).Select(i => cf_el("item", ("name", i.name), ("url", cf_abs(as_base, i.url)))));
                        case "get_app_section_calendar":
                            cl_book l_cal = io_seed.schools.SelectMany(s => s.books).FirstOrDefault(b => b.type == "CALENDAR" && b.section_id == qi("s")) ?? throw new cl_fail("Unknown calendar " + q("s"));
                            if (l_cal.events == null) return new XElement("calendar", cf_el("item", ("signin", "0"))); // calendar not yet set up on the account
                            return new XElement("calendar", l_cal.events.OrderBy(e => e.days).Select(e => (e, d: id_start.Date.AddDays(e.days))).Select(x => cf_el("item", ("signin", "1"),
                                ("month_year", x.d.ToString("MMMM yyyy", CultureInfo.InvariantCulture)), ("subject", x.e.subject), ("url", cf_abs(as_base, x.e.url)),
                                ("event_date", x.d.ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture)), ("event_time", x.e.time))));
                        case "get_customer_details":
                            cl_school l_det = school();
                            return cf_el("client_details", ("address", l_det.address), ("phone", l_det.phone), ("email", l_det.email), ("web", cf_abs(as_base, l_det.web)),
                                ("header", l_det.header == "" ? "" : as_base + "viewfile.aspx?c=" + l_det.code + "&f=header"), ("abbr", l_det.abbr));
                        case "get_summary":
                            var lm_ages = cf_news(new[] { school() }).Select(x => DateTime.Now - cf_date(x.n)).ToList();
                            return new XElement("summaries", cf_el("item", ("cp_24d", lm_ages.Count(a => a.TotalHours <= 24)), ("cp_7d", lm_ages.Count(a => a.TotalDays <= 7)), ("cp_14d", lm_ages.Count(a => a.TotalDays <= 14))));
                        case "get_unread":
                            if (q("t") == "DID") return res(io_seed.old_devices.GetValueOrDefault(q("id"))?.Count ?? 0);
                            return res(cf_news(io_seed.schools).Count(x => im_push.Contains((li_pdid, x.b.id)) && !im_read.Contains((q("id"), x.n.id))));
                        case "check_password":
                            return res(io_seed.passwords.TryGetValue(q("pid"), out string ls_pw) && ls_pw == q("pw") ? "Y" : "N");
                        case "ins_device":
                            im_devices[ii_next_device] = new[] { q("token"), q("src"), q("did") };
                            return cf_el("device", ("did", ii_next_device++), ("error", ""));
                        case "set_device":
                            if (!im_devices.ContainsKey(qi("id"))) return cf_el("device", ("did", 0), ("error", "Unknown push device id " + q("id")));
                            im_devices[qi("id")] = new[] { q("token"), q("src"), q("did") };
                            return cf_el("device", ("did", qi("id")), ("error", ""));
                        case "set_settings_by_customer":
                            cl_school l_reg = school();
                            if (!im_devices.ContainsKey(li_pdid)) return res("Unknown push device id " + li_pdid);
                            foreach (cl_book b in cf_pubs(l_reg)) { if (q("t") == "Y") im_push.Add((li_pdid, b.id)); else im_push.Remove((li_pdid, b.id)); }
                            return res(l_reg.password_id > 0 ? "-37" : "0");
                        case "get_push_settings":
                            return new XElement("push_settings", cf_pubs(school()).Select(b => cf_el("item", ("cp_address_books_id", b.id), ("address_book_desc", b.name),
                                ("cp_password_id", b.password_id), ("push", im_push.Contains((li_pdid, b.id)) ? "Y" : "N"))));
                        case "set_push_setting":
                            cl_book l_book = cf_pubs(school()).FirstOrDefault(b => b.id == qi("ab"));
                            if (l_book == null) return res("Unknown publication " + q("ab"));
                            if (!im_devices.ContainsKey(li_pdid)) return res("Unknown push device id " + li_pdid);
                            if (q("push") == "Y") im_push.Add((li_pdid, l_book.id)); else im_push.Remove((li_pdid, l_book.id));
                            return res("0");
                        case "reset_unread":
                            foreach (var x in cf_news(q("c") == "" ? io_seed.schools : new[] { school() })) im_read.Add((q("did"), x.n.id));
                            return res("0");
                        default:
                            throw new cl_fail("Unknown action '" + q("a") + "'");
                    }
                }
                catch (cl_fail le)
                {
                    return new XElement("error", le.Message);
                }
            }
        }

        /// <summary>A newsletter page (null: unknown); stats=Y with did marks it read for that device.</summary>
        public string cf_email(IQueryCollection aq, string as_base)
        {
            lock (this)
            {
                var l_found = cf_news(io_seed.schools).FirstOrDefault(x => x.n.id.ToString() == aq["e"]);
                if (l_found.n == null) return null;
                if (aq["stats"] == "Y" && aq["did"].ToString() != "") im_read.Add((aq["did"], l_found.n.id));
                cl_school s = l_found.s;
                string h(string t) => WebUtility.HtmlEncode(t);
                StringBuilder lsb = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + h(l_found.n.subject) + "</title></head><body>\n");
                lsb.Append("<h1>" + h(l_found.n.subject) + "</h1>\n<p>" + h(s.name + ", " + cf_date(l_found.n).ToString("d MMMM yyyy", CultureInfo.InvariantCulture)) + "</p>\n<p>" + h(l_found.n.text) + "</p>\n");
                lsb.Append("<p><a href=\"mailto:" + s.email + "\">Email the office</a></p>\n<p><a href=\"tel:" + s.phone + "\">Phone the office</a></p>\n");
                lsb.Append("<p><a href=\"" + cf_abs(as_base, s.web) + "\">" + h(s.name) + " web page</a></p>\n");
                lsb.Append("<p><a href=\"" + cf_abs(as_base, s.pdf) + "\">" + h(io_seed.files[Path.GetFileName(s.pdf)]) + " (PDF)</a></p>\n");
                foreach (cl_attach a in io_seed.attachments)
                    lsb.Append("<p><a href=\"" + as_base + "Image/Attachment?a=" + Uri.EscapeDataString(io_enc.Encrypt(a.file + "\t" + a.type + "\tstream\t" + a.title)) +
                        "&f=" + Uri.EscapeDataString(a.title) + "\">" + h(a.title) + "</a></p>\n");
                return lsb.Append("</body></html>").ToString();
            }
        }

        public string cf_page(string as_key)
        {
            if (as_key == null || !io_seed.pages.TryGetValue(as_key, out cl_page l_page)) return null;
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(l_page.title) + "</title></head><body>\n<h1>" +
                WebUtility.HtmlEncode(l_page.title) + "</h1>\n<p>" + WebUtility.HtmlEncode(l_page.text) + "</p>\n</body></html>";
        }

        /// <summary>The school's logo or header as PNG (darker for a dark mode); empty when it has none.</summary>
        public byte[] cf_image(IQueryCollection aq)
        {
            cl_school s = cf_school(aq["c"]);
            string ls_colour = s == null ? "" : aq["f"] == "header" ? s.header : aq["f"] == "logo" ? s.logo : "";
            if (string.IsNullOrEmpty(ls_colour)) return Array.Empty<byte>();
            uint li_rgb = Convert.ToUInt32(ls_colour, 16);
            if (aq["mode"].ToString().Contains("dark", StringComparison.OrdinalIgnoreCase)) li_rgb = (li_rgb >> 1) & 0x7F7F7F;
            return cf_png(aq["f"] == "header" ? 400 : 200, 100, li_rgb);
        }

        public static string cf_type(string as_name) => as_name.EndsWith(".pdf") ? "application/pdf" : "image/png";

        /// <summary>A seed file made in code (null: unknown); e with stats=Y and did marks that newsletter read.</summary>
        public byte[] cf_file(string as_name, IQueryCollection aq)
        {
            if (!io_seed.files.TryGetValue(as_name, out string ls_title)) return null;
            if (aq != null && aq["stats"] == "Y" && aq["did"].ToString() != "" && int.TryParse(aq["e"], out int li_e)) lock (this) im_read.Add((aq["did"], li_e));
            return as_name.EndsWith(".pdf") ? cf_pdf(ls_title) : cf_png(64, 48, 0xF9A825);
        }

        static byte[] cf_pdf(string as_title)
        {
            string ls_text = "BT /F1 24 Tf 72 700 Td (" + as_title.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET";
            string[] lm_objects = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + ls_text.Length + " >>\nstream\n" + ls_text + "\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            StringBuilder lsb = new StringBuilder("%PDF-1.4\n");
            List<int> lm_offsets = new();
            for (int i = 0; i < lm_objects.Length; i++) { lm_offsets.Add(lsb.Length); lsb.Append((i + 1) + " 0 obj\n" + lm_objects[i] + "\nendobj\n"); }
            int li_xref = lsb.Length;
            lsb.Append("xref\n0 " + (lm_objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int li in lm_offsets) lsb.Append(li.ToString("D10") + " 00000 n \n");
            lsb.Append("trailer\n<< /Size " + (lm_objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + li_xref + "\n%%EOF\n");
            return Encoding.Latin1.GetBytes(lsb.ToString());
        }

        static byte[] cf_png(int ai_width, int ai_height, uint ai_rgb)
        {
            MemoryStream l_raw = new(), l_zip = new(), l_png = new();
            for (int y = 0; y < ai_height; y++)
            {
                l_raw.WriteByte(0);
                for (int x = 0; x < ai_width; x++) { l_raw.WriteByte((byte)(ai_rgb >> 16)); l_raw.WriteByte((byte)(ai_rgb >> 8)); l_raw.WriteByte((byte)ai_rgb); }
            }
            using (ZLibStream lz = new(l_zip, CompressionLevel.Optimal, true)) l_raw.WriteTo(lz);
            void chunk(string as_type, byte[] ab_data)
            {
                byte[] lb = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(lb, ab_data.Length);
                l_png.Write(lb);
                byte[] lb_body = Encoding.ASCII.GetBytes(as_type).Concat(ab_data).ToArray();
                l_png.Write(lb_body);
                uint li_crc = 0xFFFFFFFF;
                foreach (byte b in lb_body) { li_crc ^= b; for (int k = 0; k < 8; k++) li_crc = (li_crc & 1) != 0 ? 0xEDB88320 ^ (li_crc >> 1) : li_crc >> 1; }
                BinaryPrimitives.WriteUInt32BigEndian(lb, ~li_crc);
                l_png.Write(lb);
            }
            byte[] lb_head = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(lb_head, ai_width);
            BinaryPrimitives.WriteInt32BigEndian(lb_head.AsSpan(4), ai_height);
            lb_head[8] = 8; lb_head[9] = 2;
            l_png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            chunk("IHDR", lb_head);
            chunk("IDAT", l_zip.ToArray());
            chunk("IEND", Array.Empty<byte>());
            return l_png.ToArray();
        }
    }
}
