/*
 * Platform hook that returns a base URL string through Get.
 */
namespace SolvoRix.Utils
{
    public interface IBaseUrl
    {
		string Get();
    }
}
