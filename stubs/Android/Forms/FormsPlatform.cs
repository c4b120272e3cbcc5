// Stands in for the Xamarin.Forms Android Platform: shows the application's pages (Appearing/Disappearing, layout), keeps alerts and makes renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsPlatform
    {
        static readonly object isubscriber = new object();
        static readonly Dictionary<VisualElement, IVisualElementRenderer> irenderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static List<Page> ishown = new List<Page>();

        /// <summary>The activity the application runs in (renderers' Context).</summary>
        public static Context Context { get; internal set; }
        public static Application Application { get; private set; }
        /// <summary>Alerts shown and not yet answered, oldest first.</summary>
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        public static bool Tablet => Phone.Idiom == "Tablet";

        internal static void Init()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(isubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(isubscriber, Page.AlertSignalName, (page, args) => Alerts.Add(args));
            MainLoop.Idle -= Update;
            MainLoop.Idle += Update;
        }

        /// <summary>LoadApplication: makes app current, starts it (as the activity's OnStart does) and shows its MainPage.</summary>
        internal static void Load(Application app, Context activity)
        {
            Context = activity;
            Application.SetCurrentApplication(app);
            Application = app;
            MainLoop.Post(app.SendStart);
        }

        /// <summary>Answers an alert with its accept (true) or cancel (false) button.</summary>
        public static void Answer(AlertArguments alert, bool result)
        {
            Alerts.Remove(alert);
            alert.SetResult(result);
        }

        /// <summary>Android back (no alert open): the main page handles it as Forms does; false when nothing did (the app would close).</summary>
        public static bool BackPressed() => Application?.MainPage?.SendBackButtonPressed() ?? false;

        public static IVisualElementRenderer GetRenderer(VisualElement element) => irenderers.TryGetValue(element, out var r) ? r : null;

        /// <summary>The pages on screen, outermost first: the main page, the current page of each navigation page, the flyout (when shown) and detail.</summary>
        public static List<Page> ShownPages(Page ap_root)
        {
            var lm_pages = new List<Page>();
            void Add(Page p)
            {
                if (p == null) return;
                lm_pages.Add(p);
                if (p is NavigationPage nav) Add(nav.CurrentPage);
                else if (p is FlyoutPage md)
                {
                    if (((IFlyoutPageController)md).ShouldShowSplitMode || md.IsPresented) Add(md.Flyout);
                    Add(md.Detail);
                }
                else if (p is MultiPage<Page> mp) Add(mp.CurrentPage);
            }
            Add(ap_root);
            return lm_pages;
        }

        /// <summary>
        /// After the main thread's work: pages that left the screen get Disappearing, pages that came on get their
        /// renderers, Appearing and a layout; every element with a registered renderer gets one.
        /// </summary>
        static void Update()
        {
            if (Application == null) return;
            List<Page> lm_now = ShownPages(Application.MainPage);
            foreach (Page p in ishown.AsEnumerable().Reverse())
                if (!lm_now.Contains(p)) ((IPageController)p).SendDisappearing();
            List<Page> lm_before = ishown;
            ishown = lm_now;
            foreach (Page p in lm_now)
            {
                p.IsPlatformEnabled = true;
                if (p is FlyoutPage md && ((IFlyoutPageController)md).ShouldShowSplitMode && !md.IsPresented)
                    md.SetValueFromRenderer(FlyoutPage.IsPresentedProperty, true);
            }
            foreach (Page p in lm_now) MakeRenderers(p);
            foreach (Page p in lm_now.Where(p => !lm_before.Contains(p)).ToList())
            {
                ((IPageController)p).SendAppearing();
                p.Layout(Bounds(p));
            }
            // renderers of elements no longer on any page of the application are let go
            foreach (VisualElement e in irenderers.Keys.Where(e => !OnApplication(e)).ToList()) irenderers.Remove(e);
        }

        static Rectangle Bounds(Page p)
        {
            Size screen = Device.Info.ScaledScreenSize; // less the 56 high toolbar; a split flyout is 320 wide
            Element lo_child = p;
            for (Element e = p.Parent; e != null; lo_child = e, e = e.Parent)
                if (e is FlyoutPage md && ((IFlyoutPageController)md).ShouldShowSplitMode)
                    return md.Flyout == lo_child ? new Rectangle(0, 0, 320, screen.Height - 56) : new Rectangle(0, 0, screen.Width - 320, screen.Height - 56);
            return new Rectangle(0, 0, screen.Width, screen.Height - 56);
        }

        static void MakeRenderers(Element e)
        {
            if (e is VisualElement ve && !(e is Page) && !irenderers.ContainsKey(ve))
            {
                Type lt_renderer = Registrar.Registered.GetHandlerTypeForObject(ve);
                if (lt_renderer != null && typeof(IVisualElementRenderer).IsAssignableFrom(lt_renderer))
                {
                    var r = (IVisualElementRenderer)Activator.CreateInstance(lt_renderer, Context);
                    irenderers[ve] = r;
                    r.SetElement(ve);
                }
            }
            if (e is Page && !(e is ContentPage)) return; // container pages: their shown children are visited on their own
            foreach (Element c in ((IElementController)e).LogicalChildren.ToList()) MakeRenderers(c);
        }

        static bool OnApplication(Element e)
        {
            while (e != null && !(e is Application)) e = e.Parent;
            return e == Application;
        }
    }
}
