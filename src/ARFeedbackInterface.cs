/*
 * Feedback store contract: ARBaseInterface over FeedbackEntity, adding no members.
 */
namespace SolvoRix
{
    public interface ARFeedbackInterface : ARBaseInterface<FeedbackEntity>
    {
    }
}
