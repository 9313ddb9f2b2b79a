/*
 * Local feedback row with a string Id and an integer answer.
 */
using SQLite;

namespace SolvoRix
{
    [Table("feedback")]
    public class FeedbackEntity
    {
        public string Id { get; set; }
        public int Answer { get; set; }
    }
}
