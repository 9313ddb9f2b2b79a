namespace SolvoRix.Model
{
    /// <summary>
    /// Base of the JSON models exchanged with the receipt server.
    /// </summary>
    public class BaseModel
    {
    }
}
