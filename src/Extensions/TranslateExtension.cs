using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalleDex.Resources;

namespace ZalleDex.Extensions
{
    /// <summary>
    /// XAML {i18n:Translate Text=Key}: the AppResources text of Key in AppResources.Culture, or the
    /// key itself when the resources have no such entry.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
