/*
 * Receipt store contract: ARBaseInterface over ReceiptsEntity, adding no members.
 */
namespace SolvoRix
{
    public interface ARReceiptsInterface : ARBaseInterface<ReceiptsEntity>
    {
    }
}
