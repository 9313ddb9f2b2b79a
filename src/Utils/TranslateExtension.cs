using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRix.Utils
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private readonly CultureInfo ci;
        const string ResourceId = "SolvoRix.Resx.ARResources";

        public string Text { get; set; }
        
        public TranslateExtension()
        {            
            ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }
        
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }                    
            
            var resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            
            var translation = resmgr.GetString(Text, ci);
                        
            if(translation == null)
            {
                #if DEBUG
                Debug.WriteLine("Key '{0}' was not found in resources '{1}' for culture '{2}'.", Text, ResourceId, ci.Name);
                #endif
                translation = Text;
            }
            
            return translation;
        }
    }
}
