using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace poll.Helper
{
    public class PhotoFunctions
    {
        /// <summary>
        /// Lets the person pick a photo and returns its bytes, or null when nothing is picked.
        /// </summary>
        public async Task<byte[]> PickPhoto()
        {
            FileResult photo = await MediaPicker.PickPhotoAsync();
            if (photo == null)
            {
                return null;
            }
            using (Stream stream = await photo.OpenReadAsync())
            using (MemoryStream memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
