/*
 * Saves a remote PDF to the device and reports download progress to whichever PageWebPDF or
 * PageWeb page started it. cf_open_pdf first derives a file name from the f query parameter. On
 * Android versions after R it opens the system create-document dialogue and keeps the download
 * address. DownloadPDF must then be called with the location the user picked; it fetches the bytes
 * and writes them there. On older versions the file is downloaded straight into the documents
 * folder and then offered to a PDF viewer. The page references are shared instance state, so a new
 * request replaces the page that receives later progress.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using LanmeVo.Droid;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(cl_pdf_droid))]

namespace LanmeVo.Droid {
    public class cl_pdf_droid:Icl_pdf {

        /// <summary>
        /// The page that receives progress; when both are set, the PageWebPDF wins.
        /// </summary>
        private PageWebPDF ip_source_p;
        private PageWeb ip_source_w;
        /// <summary>
        /// Download address kept between cf_open_pdf and DownloadPDF on the dialogue path.
        /// </summary>
        private Uri iuri_pdf;
        /// <summary>
        /// Output location chosen in the dialogue, written by WebClient_DownloadDataCompleted.
        /// </summary>
        private Android.Net.Uri iuri;

        public void cf_open_pdf(string as_pdf, PageWebPDF ap_source_p = null, PageWeb ap_source_w = null)
        {
            ip_source_p = ap_source_p;
            ip_source_w = ap_source_w;
            // v6.250
            string ls_filename;
            int li_pos;
            WebClient webClient = new WebClient();
            Uri downloadUrl = new Uri(as_pdf);

            // get filename for device
            li_pos = as_pdf.IndexOf("&f=");
            // Example: ...?id=7&f=Term%20Dates.pdf&lang=en gives Term%20Dates.pdf after cutting at
            // the next &, and then Term Dates.pdf once unescaped. Without &f=, the app name plus
            // .pdf is used.
            if(li_pos > 0) {
                ls_filename = as_pdf.Substring(li_pos + 3);
                li_pos = ls_filename.IndexOf("&");
                if(li_pos >= 0) {
                    ls_filename = ls_filename.Substring(0, li_pos);
                }
                ls_filename = Uri.UnescapeDataString(ls_filename);
            } else {
                ls_filename = cl_globals.cp_app_name + ".pdf";
            }

            // SdkInt above R means API 31 or later.
            if(Build.VERSION.SdkInt > BuildVersionCodes.R) {
                // v6.250 for Android 12 and later request user to pick a file location using a dialogue
                Intent intent = new Intent(Intent.ActionCreateDocument);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("application/pdf");
                intent.PutExtra(Intent.ExtraTitle, ls_filename);   
                intent.PutExtra(Android.Provider.DocumentsContract.ExtraInitialUri, System.Environment.SpecialFolder.MyDocuments.ToString());
                iuri_pdf = downloadUrl;
                // Request code 2 marks the dialogue result, and MainActivity.icl_pdf is pointed at
                // this instance so the result can be handed back. Nothing is downloaded yet.
                cl_push_droid.cp_context.StartActivityForResult(intent, 2);
                MainActivity.icl_pdf = this;
            } else {
                // no dialogue will appear so download to standard folder
                string ls_dir_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                string ls_file_path = System.IO.Path.Combine(ls_dir_path, ls_filename);
                webClient.DownloadFileAsync(downloadUrl, ls_file_path);
                // DownloadFileCompleted(ls_filename) builds a handler that remembers the file name
                // for its alert and its viewer URI.
                webClient.DownloadFileCompleted += DownloadFileCompleted(ls_filename);
                webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            }
        }

        public void DownloadPDF(Android.Net.Uri uri) 
        {
            // iuri_pdf must already be set by cf_open_pdf. The whole file is held in memory until
            // WebClient_DownloadDataCompleted writes it.
            iuri = uri;
            WebClient webClient = new WebClient();
            webClient.DownloadDataAsync(iuri_pdf);
            webClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
        }


        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // v6.250
            // without a known total there is no progress to show
            if(e.TotalBytesToReceive <= 0) return;
            // Example: 500 of 2000 bytes gives 100.0 / 2000 * 500 = 25.
            double d_progress = Math.Round(100.0 / e.TotalBytesToReceive * e.BytesReceived, 0);
            int l_progress = (int)d_progress;
            if(ip_source_p != null)
                ip_source_p.cf_pdf_downloaded(l_progress);
            else if(ip_source_w != null)
                ip_source_w.cf_pdf_downloaded(l_progress);

        }

        /// <summary>
        /// Returns a closure so the completion handler knows the file name. On error and on success
        /// alike, the page is finally told 100 so it can end its progress display.
        /// </summary>
        public AsyncCompletedEventHandler DownloadFileCompleted(string as_filename)
        {
            return (sender, e) =>
            {
                if(e.Error != null) {
                    cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "Unable to download " + as_filename + ". Please try again.", "ok");
                } else {
                    // file downloaded successfully - try to open it
                    Android.Net.Uri path = Android.Net.Uri.Parse(
                        "content://" + cl_push_droid.cp_context.PackageName + "/" + as_filename);

                    Intent intent = new Intent(Intent.ActionView);
                    intent.SetDataAndType(path, "application/pdf");
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                    PackageManager pm = cl_push_droid.cp_context.PackageManager;
                    // QueryIntentActivities lists the apps able to show this PDF; an empty list
                    // means the alert is shown instead of starting the intent.
                    var activities = pm.QueryIntentActivities(intent, 0);
                    bool isIntentSafe = activities.Count > 0;

                    if(isIntentSafe) {
                        cl_push_droid.cp_context.StartActivity(intent);
                    } else {
                        cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No PDF viewr could be found.", "ok");
                    }
                }
                if(ip_source_p != null)
                    ip_source_p.cf_pdf_downloaded(100);
                else if(ip_source_w != null)
                    ip_source_w.cf_pdf_downloaded(100);
            };
        }

        void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // v6.250
            if(e.Error != null) {
                cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "Unable to download. Please try again.", "ok");
            } else {
                // file downloaded successfully
                using(Stream destination = cl_push_droid.cp_context.ContentResolver.OpenOutputStream(iuri)) {
                    // The whole downloaded array is written at once to the stream opened on the
                    // chosen location, and the using block closes it.
                    destination.Write(e.Result);
                }
            }
            if(ip_source_p != null)
                ip_source_p.cf_pdf_downloaded(100);
            else if(ip_source_w != null)
                ip_source_w.cf_pdf_downloaded(100);
        }
    }
}
