namespace SolvoRix.UI
{
    /// <summary>
    /// Binding context of MenuPage; nothing binds to it.
    /// </summary>
    public class MenuPageView
    {
    }
}
