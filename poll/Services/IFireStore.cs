using System.Threading.Tasks;
using MvvmHelpers;
using poll.Models;

namespace poll.Services
{
    /// <summary>
    /// The poll store. GetPublicPolls pages through the polls from the cursor that
    /// InitializeCursor resets: the public ones when email is empty, else that author's.
    /// </summary>
    public interface IFireStore
    {
        void InitializeCursor();
        Task<ObservableRangeCollection<ModelPollQuestion>> GetPublicPolls(string email);
        Task<ModelPollQuestion> GetPoll(string QuestionId);
        Task<bool> CreateNewPoll(ModelPollQuestion Item);
        Task<ObservableRangeCollection<ModelPollAnswers>> GetPollResults(string QuestionId);
        Task<bool> PunchThePoll(string QuestionId, string Answer);
        Task<bool> DeleteThePoll(string documentID);
        Task<string> ShareTheItem(string _documentID);
    }
}
