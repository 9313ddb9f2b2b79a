using System.Threading.Tasks;
using Phone;
using SolvoRix.View;
using Xamarin.Forms;

[assembly: Dependency(typeof(SolvoRix.Linux.WebViewerRendererService))]

namespace SolvoRix.Linux
{
    /// <summary>
    /// The renderer of each WebViewer. The receipt page's script (a curl page with a flip button)
    /// cannot run here, so the renderer keeps which side shows and answers as that script would:
    /// a new page starts on the front, isReceipt() is 1 on the front, and the flip button turns
    /// the page and reports the side it shows.
    /// </summary>
    public class WebViewerRendererService : IRendererService<WebViewer.IRenderer>
    {
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, Renderer> renderers = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, Renderer>();

        public WebViewer.IRenderer Get(VisualElement element)
        {
            return GetRenderer(element);
        }

        Renderer GetRenderer(VisualElement element)
        {
            return renderers.GetValue(element, e => new Renderer((WebView)e));
        }

        public static void ListenToFlipButton()
        {
            PhonePlatform.FlipButtonTapped -= OnFlipButtonTapped;
            PhonePlatform.FlipButtonTapped += OnFlipButtonTapped;
        }

        static void OnFlipButtonTapped(WebView webView)
        {
            if (webView is WebViewer viewer
                && DependencyService.Get<IRendererService<WebViewer.IRenderer>>() is WebViewerRendererService service)
            {
                var renderer = service.GetRenderer(viewer);
                renderer.Front = !renderer.Front;
                ((WebViewer.IController)viewer).OnActionInvoked(renderer.Front ? "1" : "0");
            }
        }

        class Renderer : WebViewer.IRenderer
        {
            public bool Front = true;

            public Renderer(WebView webView)
            {
                webView.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    {
                        Front = true;
                    }
                };
            }

            public string CreateInvokeFunction(string js)
            {
                return "jsBridge.invokeAction(String(" + js + "));";
            }

            public Task<string> EvaluateJavascript(string js)
            {
                return Task.FromResult(js.Contains("isReceipt") ? (Front ? "1" : "0") : null);
            }
        }
    }
}
