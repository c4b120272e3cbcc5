// Stands in for Xamarin.Forms.ExportRendererAttribute, which the Xamarin.Forms Android platform defines.
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>handler: the Forms view type; target: its renderer type.</summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}
