// Stand-in for Firebase Storage (Firebase.Storage), which needs Google's servers: keeps the bytes put
// at each path, in process.
using System.Collections.Concurrent;
using Android.Gms.Tasks;

namespace Firebase.Storage
{
    public class FirebaseStorage : Java.Lang.Object
    {
        public static FirebaseStorage Instance { get; } = new FirebaseStorage();

        internal readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();

        public StorageReference GetReference(string location)
        {
            return new StorageReference(this, location);
        }
    }

    public class StorageReference : Java.Lang.Object
    {
        readonly FirebaseStorage _Storage;

        internal StorageReference(FirebaseStorage storage, string path)
        {
            _Storage = storage;
            Path = path;
        }

        public string Path { get; }

        public Task PutBytes(byte[] bytes)
        {
            _Storage.Files[Path] = (byte[])bytes.Clone();
            return Task.FromResult(null);
        }

        public Task GetBytes(long maxDownloadSizeBytes)
        {
            // A file over maxDownloadSizeBytes fails as not found here. Firebase Storage reports
            // that the size limit was exceeded.
            if (!_Storage.Files.TryGetValue(Path, out byte[] bytes) || bytes.Length > maxDownloadSizeBytes)
            {
                return Task.FromException(new System.IO.FileNotFoundException("Object does not exist at location.", Path));
            }
            return Task.FromResult(Java.Lang.Object.FromNet(bytes));
        }
    }
}
