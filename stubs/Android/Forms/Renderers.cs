// Stands in for the Xamarin.Forms Android renderer base classes (IVisualElementRenderer, ViewRenderer, WebViewRenderer, ImageRenderer, ElementChangedEventArgs).
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>What the platform and the device know of a renderer: its element and its native view.</summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        object NativeView { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : class
    {
        protected ViewRenderer(Context context) { Context = context; }

        public Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;
        object IVisualElementRenderer.NativeView => Control;

        /// <summary>Sets the element (null to let it go) and tells OnElementChanged; its property changes go to OnElementPropertyChanged.</summary>
        public void SetElement(VisualElement element)
        {
            TView lo_old = Element;
            if (lo_old != null) lo_old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(lo_old, Element));
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    /// <summary>Makes the native web view and passes the Forms WebView's GoBack and GoForward to it.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            // Unlike Xamarin.Forms' WebViewRenderer, this sets no WebViewClient and never loads
            // the element's Source, so the native view shows a page only when something calls
            // LoadUrl on it.
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.OldElement is IWebViewController lo_old)
            {
                lo_old.GoBackRequested -= OnGoBackRequested;
                lo_old.GoForwardRequested -= OnGoForwardRequested;
            }
            if (e.NewElement is IWebViewController lo_new)
            {
                lo_new.GoBackRequested += OnGoBackRequested;
                lo_new.GoForwardRequested += OnGoForwardRequested;
            }
        }

        void OnGoBackRequested(object sender, EventArgs e)
        {
            if (Control.CanGoBack()) Control.GoBack();
        }

        void OnGoForwardRequested(object sender, EventArgs e)
        {
            if (Control.CanGoForward()) Control.GoForward();
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            // The element's Source is never loaded into the ImageView, unlike Xamarin.Forms'
            // ImageRenderer.
            if (Control == null) SetNativeControl(new global::Android.Widget.ImageView(Context));
        }
    }
}
