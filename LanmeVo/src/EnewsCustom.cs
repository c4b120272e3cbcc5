/*
 * Small Xamarin.Forms control subclasses. Three of them add integer bindable properties that tag a
 * control with a group, row or id. One adds a tint colour to Image, and one turns on the iOS safe
 * area for pages.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    public class ImageCR: Image  
    {  
       /// <summary>
       /// A plain field rather than a bindable property, so setting it raises no property change;
       /// the default is opaque white.
       /// </summary>
       public Color Tint = new Color(1, 1, 1, 1);
    }  

    public class ButtonEx: Button
    {
        /// <summary>
        /// Registered under the names cp_group and cp_row to match the wrapper properties, with
        /// default 0 and one-way binding.
        /// </summary>
        public static readonly BindableProperty ii_group = BindableProperty.Create("cp_group", typeof(int), typeof(ButtonEx), 0, BindingMode.OneWay);
        public static readonly BindableProperty ii_row = BindableProperty.Create("cp_row", typeof(int), typeof(ButtonEx), 0, BindingMode.OneWay);
        public int cp_group            
        {
            get { return (int)GetValue(ii_group); }  
            set { SetValue(ii_group, value); }  
        }

        public int cp_row            
        {
            get { return (int)GetValue(ii_row); }  
            set { SetValue(ii_row, value); }  
        }
    }

    public class ImageEx: Image
    {
        public static readonly BindableProperty ii_id = BindableProperty.Create("cp_id", typeof(int), typeof(ImageEx), 0, BindingMode.OneWay);
        public static readonly BindableProperty ii_row = BindableProperty.Create("cp_row", typeof(int), typeof(ImageEx), 0, BindingMode.OneWay);
        public int cp_id            
        {
            get { return (int)GetValue(ii_id); }  
            set { SetValue(ii_id, value); }  
        }

        public int cp_row            
        {
            get { return (int)GetValue(ii_row); }  
            set { SetValue(ii_row, value); }  
        }
    }

    public class ContentPageEx: ContentPage
    {
        public ContentPageEx()
        {
            // Keeps page content inside the iOS safe area; this iOS-specific setting has no effect
            // on other platforms.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
    }

    public class SwitchEx: Switch
    {
        /// <summary>
        /// Defaults here are -1, unlike the 0 in ButtonEx and ImageEx, so an untagged switch can be
        /// told apart from group or row 0.
        /// </summary>
        public static readonly BindableProperty ii_group = BindableProperty.Create("cp_group", typeof(int), typeof(SwitchEx), -1, BindingMode.OneWay);
        public static readonly BindableProperty ii_row = BindableProperty.Create("cp_row", typeof(int), typeof(SwitchEx), -1, BindingMode.OneWay);
        public int cp_group            
        {
            get { return (int)GetValue(ii_group); }  
            set { SetValue(ii_group, value); }  
        }

        public int cp_row            
        {
            get { return (int)GetValue(ii_row); }  
            set { SetValue(ii_row, value); }  
        }
    }
}
