/*
 * Empty abstract base class with a protected constructor, extended by AuthenticationBusiness.
 */
namespace SolvoRix
{
    public abstract class ARBaseBusiness
    {
        protected ARBaseBusiness()
        {
        }
    }
}
