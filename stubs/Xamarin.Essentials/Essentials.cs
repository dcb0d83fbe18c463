// Stand-in for the phone's side of Xamarin.Essentials: the served package's netstandard build throws
// for every device API. These are the APIs the app calls, on a 1080x2340 px screen at density 2.75.
// Share, Browser and Email print what the phone would show and record it in Platform.Shown;
// MediaPicker hands over the photo file in MediaPicker.PickedPhoto (none: the pick is cancelled).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // What the phone has shown outside the app, in order.
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        public static void Init(object activity, object bundle)
        {
        }

        internal static void Show(string what)
        {
            Console.WriteLine(what);
            Shown.Enqueue(what);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public static class SecureStorage
    {
        static readonly ConcurrentDictionary<string, string> _Values = new ConcurrentDictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            _Values.TryGetValue(key, out string value);
            return Task.FromResult(value);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            _Values[key] = value;
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            return _Values.TryRemove(key, out _);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Platform.Show("Share sheet: " + request.Title + " | " + request.Text + " | " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Platform.Show("Browser: " + uri);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Platform.Show("Email to: " + string.Join(", ", message.To));
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class MediaPicker
    {
        // The photo file the person picks next; null when they cancel the picker.
        public static string PickedPhoto;

        public static Task<FileResult> PickPhotoAsync()
        {
            return Task.FromResult(PickedPhoto == null ? null : new FileResult(PickedPhoto));
        }
    }
}
