/*
 * A WebView that passes JavaScript calls to a platform renderer looked up through
 * IRendererService, and raises ActionInvoked when that renderer reports data through IController.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolvoRix.View
{
    public class WebViewer : WebView, WebViewer.IController
    {
        public event EventHandler<string> ActionInvoked;

        public string CreateInvokeFunction(string js)
        {
            // Returns null when no service is registered or it has no renderer for this view;
            // EvaluateJavascript does the same.
            return DependencyService.Get<IRendererService<WebViewer.IRenderer>>()?.Get(this)?.CreateInvokeFunction(js);
        }

        public Task<string> EvaluateJavascript(string js)
        {
            return DependencyService.Get<IRendererService<WebViewer.IRenderer>>()?.Get(this)?.EvaluateJavascript(js);
        }
        
        /// <summary>
        /// Because this is an explicit interface member, only code that holds the view as
        /// IController can raise the event.
        /// </summary>
        void IController.OnActionInvoked(string data)
        {
            ActionInvoked?.Invoke(this, data);
        }
        
        void IController.RemoveAllEventHandlers()
        {
            // Setting the delegate to null detaches every subscriber at once.
            ActionInvoked = null;
        }
        
        public interface IRenderer
        {
            string CreateInvokeFunction(string js);
            Task<string> EvaluateJavascript(string js);
        }

        public interface IController
        {
            void OnActionInvoked(string data);
            void RemoveAllEventHandlers();
        }
    }
}
