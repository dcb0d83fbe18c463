namespace poll.Services
{
    /// <summary>
    /// Opens the app's page in the platform's store, where the person can rate it.
    /// </summary>
    public interface IRateTheApp
    {
        void Rate(string appId);
    }
}
