/*
 * Platform hook to read and set the current CultureInfo.
 */
using System.Globalization;
namespace SolvoRix.Utils
{
    public interface ILocalize
    {
        
		CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
    }
}
