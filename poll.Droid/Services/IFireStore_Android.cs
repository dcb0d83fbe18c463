/*
 * Implements the poll service for Android on top of Firestore, Firebase Storage and Dynamic Links,
 * reading and writing documents in the "Polls" collection and its per-poll "Answers"
 * subcollection. Every Firebase call returns a Gms task, and each method bridges it to a
 * TaskCompletionSource so callers can await a plain result, with failure reported as null, false
 * or an empty collection. GetPublicPolls pages through results using a cursor held in an instance
 * field, so InitializeCursor must run before the first page of any new listing. MapData and
 * ConvertTimestampToDateTime turn raw snapshots into ModelPollQuestion items for both the list and
 * single-poll reads.
 */
using System;
using System.Threading.Tasks;
using Firebase;
using Firebase.Firestore;
using Java.Util;
using MvvmHelpers;
using poll.Models;
using poll.Services;

using Android.Runtime;
using Android.Graphics;
using System.IO;
using System.Globalization;
using Firebase.Storage;
using Task = System.Threading.Tasks.Task;
using GMSTask = Android.Gms.Tasks.Task;
using Firebase.DynamicLinks;

[assembly: Xamarin.Forms.Dependency(typeof(poll.Droid.Services.IFireStore_Android))]

namespace poll.Droid.Services
{
    /// <summary>
    /// Registered as the Xamarin.Forms dependency for IFireStore, so shared code resolving that
    /// interface gets this class; the paging cursor it holds is shared by every GetPublicPolls call
    /// made on the same instance.
    /// </summary>
    public class IFireStore_Android : IFireStore
    {
        /// <summary>
        /// Last document of the most recent non-empty page; null means the next query starts from
        /// the newest poll.
        /// </summary>
        DocumentSnapshot lastDocumentSnapshot;
        public void InitializeCursor()
        {
            // Call before the first page and whenever switching between the public listing and a
            // user's own listing, because both queries share this cursor and StartAfter would
            // otherwise resume from a document of the other query.
            lastDocumentSnapshot = null;
        }
        
        /// <summary>
        /// With an empty or null email it lists public polls; otherwise it lists that email's polls
        /// of any visibility, in both cases only active, non-deleted ones, newest first, ten per
        /// call.
        /// </summary>
        public async Task<ObservableRangeCollection<ModelPollQuestion>> GetPublicPolls(string email)
        {
            // Forces the method to yield once before building the query.
            await Task.Delay(1);
            ObservableRangeCollection<ModelPollQuestion> Items = new ObservableRangeCollection<ModelPollQuestion>();

            try
            {
                Query PublicPolls;
                if (string.IsNullOrEmpty(email))
                {
                    // A non-null cursor means a page has already been read, so this query resumes
                    // just after that page's last document.
                    if (lastDocumentSnapshot != null)
                    {
                        PublicPolls = MainActivity.database.Collection("Polls")
                                .WhereEqualTo("Visibility", "Public")
                                .WhereEqualTo("IsDeleted", false)
                                .WhereEqualTo("Status", "A")
                                .OrderBy("CreatedAt", Query.Direction.Descending)
                                .StartAfter(lastDocumentSnapshot)
                                .Limit(10);
                    }
                    else
                    {
                        PublicPolls = MainActivity.database.Collection("Polls")
                                 .WhereEqualTo("Visibility", "Public")
                                 .WhereEqualTo("IsDeleted", false)
                                 .WhereEqualTo("Status", "A")
                                 .OrderBy("CreatedAt", Query.Direction.Descending)
                                 .Limit(10);
                    }
                }
                else
                {
                    if (lastDocumentSnapshot != null)
                    {
                        PublicPolls = MainActivity.database.Collection("Polls")
                                .WhereEqualTo("Email", email)
                                .WhereEqualTo("IsDeleted", false)
                                .WhereEqualTo("Status", "A")
                                .OrderBy("CreatedAt", Query.Direction.Descending)
                                .StartAfter(lastDocumentSnapshot)
                                .Limit(10);
                    }
                    else
                    {
                        PublicPolls = MainActivity.database.Collection("Polls")
                                 .WhereEqualTo("Email", email)
                                 .WhereEqualTo("IsDeleted", false)
                                 .WhereEqualTo("Status", "A")
                                 .OrderBy("CreatedAt", Query.Direction.Descending)
                                 .Limit(10);
                    }
                }
                
                // Bridges the Gms query task to an awaitable; a failed query completes with null
                // instead of faulting, so the caller sees an empty collection.
                TaskCompletionSource<QuerySnapshot> tcs = new TaskCompletionSource<QuerySnapshot>();
                 PublicPolls.Get().AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                {
                    if (task.IsSuccessful)
                    {
                        var result = task.Result.JavaCast<QuerySnapshot>();

                        tcs.SetResult(result);

                    }
                    else
                    {
                        tcs.SetResult(null);
                    }
                }));

                await tcs.Task;


                if (tcs.Task.Result != null)
                {
                    var snapshot = tcs.Task.Result;

                    // An empty page leaves the cursor unchanged, so repeated calls past the end
                    // keep returning empty collections until InitializeCursor resets it.
                    if (snapshot != null && snapshot.Documents.Count == 0)
                    {
                        return Items; // Signal no more data to fetch
                    }
                    // The cursor advances before any document is mapped, so if MapData throws
                    // midway the catch returns a partial page and the next call still starts after
                    // this whole page.
                    lastDocumentSnapshot = snapshot.Documents[snapshot.Documents.Count - 1];

                    foreach (var document in snapshot?.Documents)
                    {
                        var ItemsTobeListed = MapData(document);

                        Items.Add(ItemsTobeListed);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return Items;
        }

        /// <summary>
        /// Looks the poll up by document id while also requiring IsDeleted false and Status "A", so
        /// a soft-deleted or inactive poll comes back as null just like a missing one.
        /// </summary>
        public async Task<ModelPollQuestion> GetPoll(string QuestionId)
        {
            Query PollQuery = MainActivity.database.Collection("Polls")
                .WhereEqualTo(FieldPath.DocumentId(), QuestionId)
                .WhereEqualTo("IsDeleted", false)
                .WhereEqualTo("Status", "A")
                .Limit(1);

            // A failed query completes with null, which falls through to the final return of null.
            TaskCompletionSource<QuerySnapshot> tcs = new TaskCompletionSource<QuerySnapshot>();
            PollQuery.Get().AddOnCompleteListener(new OnCompleteHandlerListener(task =>
            {
                if (task.IsSuccessful)
                {
                    var result = task.Result.JavaCast<QuerySnapshot>();

                    tcs.SetResult(result);

                }
                else
                {
                    tcs.SetResult(null);
                }
            }));

            await tcs.Task;


            if (tcs.Task.Result != null)
            {
                var snapshot = tcs.Task.Result;

                if (snapshot != null && snapshot.Documents.Count == 0)
                {
                    return null;
                }
                DocumentSnapshot document = snapshot?.Documents[0];

                var ItemsTobeListed = MapData(document);

                return ItemsTobeListed;

            }

            return null;

        }

        /// <summary>
        /// Missing string fields become empty strings, and the creation timestamp becomes a display
        /// string such as "Tue, Mar 5, 2024", formatted with the current culture from the UTC time.
        /// </summary>
        public ModelPollQuestion MapData(DocumentSnapshot document)
        {
            ModelPollQuestion Item = new ModelPollQuestion();

                Item.QuestionID = document.Id;
                Item.Question = document.Get("Question") != null ? document.Get("Question").ToString() : "";
                Item.Name = document.Get("Name") != null ? document.Get("Name").ToString() : "";
                Item.Visibility = document.Get("Visibility") != null ? document.Get("Visibility").ToString() : "";
                Item.IsCustomImage = (bool)document.Get("IsCustomImage");

                Timestamp timestamp = document.GetTimestamp("CreatedAt"); // Firestore timestamp
                Item.Date = string.Format("{0:ddd, MMM d, yyyy}", ConvertTimestampToDateTime(timestamp));

                Item.Answer1 = document.Get("Answer1") != null ? document.Get("Answer1").ToString() : "";
                Item.Answer2 = document.Get("Answer2") != null ? document.Get("Answer2").ToString() : "";
                Item.Answer3 = document.Get("Answer3") != null ? document.Get("Answer3").ToString() : "";
                Item.Answer4 = document.Get("Answer4") != null ? document.Get("Answer4").ToString() : "";
                Item.Answer5 = document.Get("Answer5") != null ? document.Get("Answer5").ToString() : "";

            return Item;
        }

        /// <summary>
        /// Writes the poll first and, only after that write completes, starts uploading the
        /// optional image; the returned value reflects the Firestore write alone.
        /// </summary>
        public async Task<bool> CreateNewPoll(ModelPollQuestion Item)
        {
            await Task.Delay(1);
            
            HashMap HS = new HashMap();
            HS.Put("Name", Item.Name);
            HS.Put("Email", Item.Email);
            // Server ordering in GetPublicPolls depends on this field, since its queries sort by
            // CreatedAt.
            HS.Put("CreatedAt", Timestamp.Now());
            HS.Put("Question", Item.Question);
            HS.Put("Visibility", Item.Visibility);
            HS.Put("IsCustomImage", Item.IsCustomImage);
            HS.Put("IsDeleted", Item.IsDeleted);
            HS.Put("Device", "Android");
            HS.Put("Region", RegionInfo.CurrentRegion.Name);
            // Status "A" and the IsDeleted value written here must match the filters in
            // GetPublicPolls and GetPoll for the poll to appear in them.
            HS.Put("Status", "A");
            HS.Put("Type", "Any");
            HS.Put("Category", "Any");
            HS.Put("Group", "Any");
            HS.Put("SubGroup", "Any");
            HS.Put("Language", "Any");
            HS.Put("PunchRepetition", 1);
            HS.Put("PunchWithName", false);
            HS.Put("Answer1", Item.Answer1);
            HS.Put("Answer2", Item.Answer2);
            HS.Put("Answer3", Item.Answer3);
            HS.Put("Answer4", Item.Answer4);
            HS.Put("Answer5", Item.Answer5);

            var tcs = new TaskCompletionSource<bool>();
            // Document() with no argument creates a reference with a fresh generated id, which is
            // also reused as the image file name so the image can later be found from the poll id
            // alone.
            DocumentReference newDocument = MainActivity.database.Collection("Polls").Document();

            newDocument.Set(HS)
                 .AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                 {
                     if (task.IsSuccessful)
                     {
                         tcs.SetResult(true);
                     }
                     else
                     {
                         tcs.SetResult(false);
                     }
                 }));

            await tcs.Task;

            // The upload is started but not awaited, and its success or failure does not change
            // the result.
            if (Item.ImageBytes != null)
            {
                StorageReference imageRef = MainActivity.storage.GetReference("PollImages/" + newDocument.Id + ".jpg");
                // Both bounds are 500 scaled by App.gScale; ResizeImageAndroid treats them as a
                // box and keeps the aspect ratio.
                imageRef.PutBytes(ResizeImageAndroid(Item.ImageBytes, (int)(500 * App.gScale), (int)(500 * App.gScale)))
                     .AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                     {
                         if (task.IsSuccessful)
                         {
                         }
                         else
                         {
                         }
                     }));
            }

            return tcs.Task.Result;
        }

     
        /// <summary>
        /// Returns one ModelPollAnswers per stored vote document, with no counting or grouping done
        /// here.
        /// </summary>
        public async Task<ObservableRangeCollection<ModelPollAnswers>> GetPollResults(string QuestionId)
        {
            await Task.Delay(1);
            ObservableRangeCollection<ModelPollAnswers> modelPollAnswers = new ObservableRangeCollection<ModelPollAnswers>();

            try
            {
                CollectionReference pollAnswersRef;
               
                // Reads the whole Answers subcollection of the poll with no filter or limit.
                pollAnswersRef = MainActivity.database.Collection("Polls").Document(QuestionId).Collection("Answers");

                TaskCompletionSource<QuerySnapshot> tcs = new TaskCompletionSource<QuerySnapshot>();
                pollAnswersRef.Get().AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                {
                    if (task.IsSuccessful)
                    {
                        var result = task.Result.JavaCast<QuerySnapshot>();

                        tcs.SetResult(result);

                    }
                    else
                    {
                        tcs.SetResult(null);
                    }
                }));

                await tcs.Task;

                if (tcs.Task.Result != null)
                {
                    var snapshot = tcs.Task.Result;

                    if (snapshot != null && snapshot.Documents.Count == 0)
                    {
                        return modelPollAnswers;
                    }

                    foreach (var document in snapshot?.Documents)
                    {
                        var ItemsTobeListed = new ModelPollAnswers();
                        // A vote document without an Answer field throws here, and the catch below
                        // returns the answers collected before it.
                        ItemsTobeListed.Answer = document.Get("Answer").ToString();
                        modelPollAnswers.Add(ItemsTobeListed);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return modelPollAnswers;
        }
        /// <summary>
        /// Each call adds a new document with a generated id, so calling it twice for the same
        /// voter stores two votes.
        /// </summary>
        public async Task<bool> PunchThePoll(string QuestionId,string Answer)
        {
            await Task.Delay(1);
            var tcs = new TaskCompletionSource<bool>();

            HashMap hashMap = new HashMap();
            hashMap.Put("Answer", Answer);
            hashMap.Put("Region", RegionInfo.CurrentRegion.Name);
            hashMap.Put("CreatedAt", Timestamp.Now());
            // Votes are stored with the placeholder "Any" for Name and Email rather than the
            // voter's identity.
            hashMap.Put("Name", "Any");
            hashMap.Put("Email", "Any");

            DocumentReference newDocument = MainActivity.database.Collection("Polls").Document(QuestionId).Collection("Answers").Document();
            newDocument.Set(hashMap)
                 .AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                 {
                     if (task.IsSuccessful)
                     {
                         tcs.SetResult(true);
                     }
                     else
                     {
                         tcs.SetResult(false);
                     }
                 }));

            await tcs.Task;
            return tcs.Task.Result;
        }
        /// <summary>
        /// Soft delete: only IsDeleted is set to true, and the document stays in place; the
        /// IsDeleted filters in GetPublicPolls and GetPoll then hide it.
        /// </summary>
        public async Task<bool> DeleteThePoll(string documentID)
        {
            var tcs = new TaskCompletionSource<bool>();

            MainActivity.database.Collection("Polls").Document(documentID).Update("IsDeleted", true).AddOnCompleteListener(new OnCompleteHandlerListener(task =>
            {
                if (task.IsSuccessful)
                {
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            }));

            await tcs.Task;
            return tcs.Task.Result;
        }
        /// <summary>
        /// Builds a long dynamic link that carries the document id as the id query parameter, then
        /// asks Firebase to shorten it; the short link string is returned, or null if shortening
        /// fails.
        /// </summary>
        public async Task<string> ShareTheItem(string _documentID)
        {
            // Building the long link is local and synchronous; only the shortening step below
            // needs the network.
            Android.Net.Uri longLink = FirebaseDynamicLinks.Instance.CreateDynamicLink()
                .SetLink(Android.Net.Uri.Parse("http://norlarel.example/poll?id=" + _documentID))
                .SetDomainUriPrefix(App.FirebaseDynamicLinkDomain)
                .SetAndroidParameters(
                    new DynamicLink.AndroidParameters.Builder()
                        .Build())
                .SetIosParameters(new DynamicLink.IosParameters.Builder("com.norlarel.poll").Build())
                .SetSocialMetaTagParameters(new DynamicLink.SocialMetaTagParameters.Builder()
                 .SetTitle("India Poll")
                 .SetDescription("Your Opinion Matters")
                 .SetImageUrl(Android.Net.Uri.Parse("http://norlarel.example/images/TamilPoll.png"))
                 .Build())

                .BuildDynamicLink().Uri;

            var tcs = new TaskCompletionSource<string>();
            FirebaseDynamicLinks.Instance.CreateDynamicLink().SetLongLink(longLink)
                            .BuildShortDynamicLink().AddOnCompleteListener(new OnCompleteHandlerListener(task =>
                            {
                                if (task.IsSuccessful)
                                {
                                    var result = task.Result.JavaCast<IShortDynamicLink>();

                                    tcs.SetResult(result.ShortLink.ToString());

                                }
                                else
                                {
                                    tcs.SetResult(null);
                                }
                            }));

            await tcs.Task;

            return tcs.Task.Result;
        }

        /// <summary>
        /// Scales to fit the given box while keeping the aspect ratio, then re-encodes as JPEG at
        /// quality 100. The side that exceeds its bound by more is fixed to that bound; for
        /// 1000x600 into 500x500, 500 &gt; 100 so the ratio is 0.5 and the result is 500x300. For
        /// 400x800, -100 &gt; 300 is false, so the ratio is 0.625 and the result is 250x500.
        /// </summary>
        public static byte[] ResizeImageAndroid(byte[] imageData, int width, int height)
        {
            // Load the bitmap 
            Android.Graphics.Bitmap originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            int finalHeight, finalWidth;
            // Negative differences mean that side is already smaller than the bound, so images
            // smaller than the box are scaled up, for example 200x300 becomes 333x500.
            if (originalImage.Width - width > originalImage.Height - height)
            {
                double ratio = (double)width / originalImage.Width;
                // Floor keeps the derived side from rounding past its proportional size.
                finalHeight = (int)Math.Floor(originalImage.Height * ratio);
                finalWidth = width;
            }
            else
            {
                double ratio = (double)height / originalImage.Height;
                finalWidth = (int)Math.Floor(originalImage.Width * ratio);
                finalHeight = height;
            }

            // The last argument turns off bilinear filtering for the scaling.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, finalWidth, finalHeight, false);
            using (MemoryStream ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                // Both bitmaps are recycled after compression has written the bytes to the stream,
                // since the returned array no longer depends on them.
                originalImage.Recycle();
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Converts seconds plus nanoseconds since the Unix epoch to UTC; for example Seconds 1 and
        /// Nanoseconds 500000000 gives 1000 + 500.0 = 1500 ms after midnight 1 January 1970.
        /// </summary>
        private DateTime ConvertTimestampToDateTime(Timestamp timestamp)
        {
            DateTimeOffset dateTimeOffset = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // Seconds is multiplied as a long before the nanosecond part is added as a fractional
            // millisecond value.
            dateTimeOffset = dateTimeOffset.AddMilliseconds(timestamp.Seconds * 1000L + timestamp.Nanoseconds / 1000000.0);

            return dateTimeOffset.UtcDateTime;
        }
    }
}
