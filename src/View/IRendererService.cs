/*
 * Generic platform hook that maps a Xamarin.Forms VisualElement to a T.
 */
using Xamarin.Forms;
namespace SolvoRix.View
{
    public interface IRendererService<T>
    {
        T Get(VisualElement element);
    }
}
