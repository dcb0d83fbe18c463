namespace poll.Models
{
    /// <summary>
    /// One vote: the original answer text it was cast for.
    /// </summary>
    public class ModelPollAnswers
    {
        public string Answer { get; set; }
    }
}
