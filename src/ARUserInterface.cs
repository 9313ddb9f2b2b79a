/*
 * User store contract: ARBaseInterface over UserEntity, adding no members.
 */
namespace SolvoRix
{
    public interface ARUserInterface : ARBaseInterface<UserEntity>
    {
    }
}
