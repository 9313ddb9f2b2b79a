/*
 * Platform hook with a single Beep call for audible feedback.
 */
namespace SolvoRix.Utils
{
    public interface IAudioService
    {
		void Beep();
    }
}
