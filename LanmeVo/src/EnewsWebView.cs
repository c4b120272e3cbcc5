/*
 * Declares two web-view controls whose behaviour is exposed as bindable properties: WebViewEx
 * extends the built-in WebView, and HybridWebView is a bare View. Both carry a string Uri, a PDF
 * flag and delegate-typed properties. Code holding the control can run JavaScript or observe
 * navigation by invoking whatever delegate has been stored, and on HybridWebView it can also go
 * back, go forward and stop loading. Nothing here fills or calls these delegates, so callers must
 * check them for null. HybridWebView.Cleanup drops its stored delegates once the control is
 * finished with.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanmeVo
{
    public class WebViewEx : WebView
    {
        /// <summary>
        /// Holds the address as a plain string, default empty, separate from the Source property
        /// inherited from WebView.
        /// </summary>
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri", 
                                    returnType: typeof(string), 
                                    declaringType: typeof(WebViewEx),
                                    defaultValue: "");

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Defaults to false; this class never reads it, so its effect lies with whatever consumes
        /// the control.
        /// </summary>
        public static readonly BindableProperty PDFProperty =BindableProperty.Create("PDF", typeof(bool), typeof(WebViewEx), default(bool), BindingMode.OneWay);
        public bool PDF
        {
            get { return (bool)GetValue(PDFProperty); }
            set { SetValue(PDFProperty, value); }
        }

        /// <summary>
        /// OneWayToSource as the default mode means a binding copies the delegate stored on the
        /// control out to the bound source. A view model can then receive a function that takes a
        /// script and returns a string result asynchronously.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty = 
                                BindableProperty.Create("EvaluateJavascript", 
                                                        typeof(Func<string, Task<string>>), 
                                                        typeof(WebViewEx), null, Xamarin.Forms.BindingMode.OneWayToSource);
        public Func<string, Task<string>> EvaluateJavascript     
        {     
            get { return (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty); }     
            set { SetValue(EvaluateJavascriptProperty, value); }     
        }

        /// <summary>
        /// Callback taking a string; it defaults to null, and nothing in this class invokes it.
        /// </summary>
        public static readonly BindableProperty OnDownloadStartProperty =
            BindableProperty.Create(propertyName: "OnDownloadStart",
                                    returnType: typeof(Action<string>),
                                    declaringType: typeof(WebViewEx),
                                    defaultValue: null);

        public Action<string> OnDownloadStart
        {
            get { return (Action<string>)GetValue(OnDownloadStartProperty); }
            set { SetValue(OnDownloadStartProperty, value); }
        }


        /// <summary>
        /// Navigated and Navigating hold string callbacks, default null, for code that reacts to
        /// navigation.
        /// </summary>
        public static readonly BindableProperty NavigatedProperty =
            BindableProperty.Create(propertyName: "Navigated",
                                    returnType: typeof(Action<string>),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action<string> Navigated
        {
            get { return (Action<string>)GetValue(NavigatedProperty); }
            set { SetValue(NavigatedProperty, value); }
        }


        public static readonly BindableProperty NavigatingProperty =
            BindableProperty.Create(propertyName: "Navigating",
                                    returnType: typeof(Action<string>),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action<string> Navigating
        {
            get { return (Action<string>)GetValue(NavigatingProperty); }
            set { SetValue(NavigatingProperty, value); }
        }
    }

    /// <summary>
    /// Derives from View rather than WebView, so it has no built-in navigation. GoBack, GoForward
    /// and StopLoading are delegates that must be assigned before those actions can run.
    /// </summary>
    public class HybridWebView : View
    {
        /// <summary>
        /// Same shape as in WebViewEx: a string address defaulting to empty, and a PDF flag
        /// defaulting to false.
        /// </summary>
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(propertyName: "Uri",
                                    returnType: typeof(string),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: "");

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public static readonly BindableProperty PDFProperty = BindableProperty.Create("PDF", typeof(bool), typeof(HybridWebView), default(bool), BindingMode.OneWay);
        public bool PDF
        {
            get { return (bool)GetValue(PDFProperty); }
            set { SetValue(PDFProperty, value); }
        }

        /// <summary>
        /// Also OneWayToSource, so a binding passes the delegate held on the control out to the
        /// bound source.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty =
                                BindableProperty.Create("EvaluateJavascript",
                                                        typeof(Func<string, Task<string>>),
                                                        typeof(HybridWebView), null, Xamarin.Forms.BindingMode.OneWayToSource);
        public Func<string, Task<string>> EvaluateJavascript
        {
            get { return (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty); }
            set { SetValue(EvaluateJavascriptProperty, value); }
        }

        public static readonly BindableProperty NavigatedProperty =
            BindableProperty.Create(propertyName: "Navigated",
                                    returnType: typeof(Action<string>),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action<string> Navigated
        {
            get { return (Action<string>)GetValue(NavigatedProperty); }
            set { SetValue(NavigatedProperty, value); }
        }


        public static readonly BindableProperty NavigatingProperty =
            BindableProperty.Create(propertyName: "Navigating",
                                    returnType: typeof(Action<string>),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action<string> Navigating
        {
            get { return (Action<string>)GetValue(NavigatingProperty); }
            set { SetValue(NavigatingProperty, value); }
        }

        /// <summary>
        /// Navigation commands are stored as parameterless Action values that default to null; a
        /// caller runs one by invoking it after a null check.
        /// </summary>
        public static readonly BindableProperty GoBackProperty =
            BindableProperty.Create(propertyName: "GoBack",
                                    returnType: typeof(Action),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action GoBack
        {
            get { return (Action)GetValue(GoBackProperty); }
            set { SetValue(GoBackProperty, value); }
        }

        public static readonly BindableProperty GoForwardProperty =
            BindableProperty.Create(propertyName: "GoForward",
                                    returnType: typeof(Action),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action GoForward
        {
            get { return (Action)GetValue(GoForwardProperty); }
            set { SetValue(GoForwardProperty, value); }
        }

        public static readonly BindableProperty StopLoadingProperty =
            BindableProperty.Create(propertyName: "StopLoading",
                                    returnType: typeof(Action),
                                    declaringType: typeof(HybridWebView),
                                    defaultValue: null);

        public Action StopLoading
        {
            get { return (Action)GetValue(StopLoadingProperty); }
            set { SetValue(StopLoadingProperty, value); }
        }

        /// <summary>
        /// Sets all six delegate properties back to null, so the control no longer references the
        /// delegates or the objects they capture. Uri and PDF are left unchanged. Afterwards every
        /// delegate stays null until assigned again.
        /// </summary>
        public void Cleanup()
        {
            // When a value actually changes, SetValue raises a property-changed notification, so
            // listeners see each delegate cleared.
            SetValue(EvaluateJavascriptProperty, null);
            SetValue(NavigatedProperty, null);
            SetValue(NavigatingProperty, null);
            SetValue(GoBackProperty, null);
            SetValue(GoForwardProperty, null);
            SetValue(StopLoadingProperty, null);

        }
    }
}
