/*
 * Shows a paged list of public polls with placeholder ad rows mixed in, plus a slide-in side menu,
 * and acts as its own binding context. The constructor wires the commands and list events, parks
 * the menu off screen and runs InitialLoad. InitialLoad first reads the ad settings through
 * getAdIds, then resets the store cursor and loads the first page through GetData. Refresh resets
 * the cursor and replaces the list, while LoadMore appends further pages only while IsMoreData is
 * set. Rows whose QuestionID is "Ad" get a native ad when they appear and cannot be selected, and
 * a timer in getAdIds rebuilds the list once an ad has loaded.
 */
using MvvmHelpers;
using MvvmHelpers.Commands;
using Newtonsoft.Json;
using poll.Models;
using poll.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace poll.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicPollsListPage : ContentPage
    {
        Models.ModelSizes _Sizes = new Models.ModelSizes();
        public ModelSizes Sizes
        {
            get => _Sizes;
            set
            {
                _Sizes = value;
                OnPropertyChanged("Sizes");
            }
        }

        private double _TopPadding;
        private double _NavBarHeight;
        /// <summary>
        /// Backing field for PollQuestionsList. InitialLoad, Refresh and the ad timer replace the
        /// collection through the property, not this field, so PropertyChanged fires and the list
        /// view rebinds to the new instance.
        /// </summary>
        public MvvmHelpers.ObservableRangeCollection<Models.ModelPollQuestion> _PollQuestionsList = new MvvmHelpers.ObservableRangeCollection<Models.ModelPollQuestion>();
        public double TopPadding
        {
            get => _TopPadding;
            set
            {
                _TopPadding = value;
                OnPropertyChanged("TopPadding");
            }
        }
        public double NavBarHeight
        {
            get => _NavBarHeight;
            set
            {
                _NavBarHeight = value;
                OnPropertyChanged("NavBarHeight");
            }
        }
        public ObservableRangeCollection<Models.ModelPollQuestion> PollQuestionsList
        {
            get => _PollQuestionsList;
            set
            {
                _PollQuestionsList = value;
                OnPropertyChanged("PollQuestionsList");
            }
        }
        private ICommand _InitialLoadCommand;
        public ICommand InitialLoadCommand
        {
            get => _InitialLoadCommand;
            set
            {
                _InitialLoadCommand = value;
                OnPropertyChanged("InitialLoadCommand");
            }
        }
        private ICommand _GetAdsCommand;
        public ICommand GetAdsCommand
        {
            get => _GetAdsCommand;
            set
            {
                _GetAdsCommand = value;
                OnPropertyChanged("GetAdsCommand");
            }
        }
        private ICommand _LoadMoreCommand;
        public ICommand LoadMoreCommand
        {
            get => _LoadMoreCommand;
            set
            {
                _LoadMoreCommand = value;
                OnPropertyChanged("LoadMoreCommand");
            }
        }
        private ICommand _RefreshCommand;
        public ICommand RefreshCommand
        {
            get => _RefreshCommand;
            set
            {
                _RefreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }
        private ICommand _FlyOutCommand;
        public ICommand FlyOutCommand
        {
            get => _FlyOutCommand;
            set
            {
                _FlyOutCommand = value;
                OnPropertyChanged("FlyOutCommand");
            }
        }
        private ICommand _RateTheAppCommand;
        public ICommand RateTheAppCommand
        {
            get => _RateTheAppCommand;
            set
            {
                _RateTheAppCommand = value;
                OnPropertyChanged("RateTheAppCommand");
            }
        }
        private ICommand _ShareTheAppCommand;
        public ICommand ShareTheAppCommand
        {
            get => _ShareTheAppCommand;
            set
            {
                _ShareTheAppCommand = value;
                OnPropertyChanged("ShareTheAppCommand");
            }
        }
        private ICommand _ContactUsCommand;
        public ICommand ContactUsCommand
        {
            get => _ContactUsCommand;
            set
            {
                _ContactUsCommand = value;
                OnPropertyChanged("ContactUsCommand");
            }
        }

        private bool _IsRefreshing;
        /// <summary>
        /// Set by GetData from the size of each fetched page and read by LoadMore to decide whether
        /// to fetch again.
        /// </summary>
        private bool _IsMoreData;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set
            {
                _IsRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        public bool IsMoreData
        {
            get => _IsMoreData;
            set
            {
                _IsMoreData = value;
                OnPropertyChanged("IsMoreData");
            }
        }
        /// <summary>
        /// Plain field with no change notification. Within this class only ToggleFlyOut changes it,
        /// and it picks which direction the menu animates.
        /// </summary>
        public bool IsFlyOutVisible = false;

        public PublicPollsListPage()
        {
            InitializeComponent();
            // The page is its own binding context, so the XAML bindings resolve against the
            // properties declared here.
            this.BindingContext = this;

            InitialLoadCommand = new AsyncCommand(InitialLoad);
            GetAdsCommand = new AsyncCommand(getAdIds);
            RefreshCommand = new AsyncCommand(Refresh);
            LoadMoreCommand = new AsyncCommand(LoadMore);
            FlyOutCommand = new AsyncCommand(ToggleFlyOut);
            RateTheAppCommand = new AsyncCommand(RateTheApp);
            ShareTheAppCommand = new AsyncCommand(ShareTheApp);
            ContactUsCommand = new AsyncCommand(ContactUs);
            // Stored in a static on App so other code can open a poll by its document ID through
            // this page's DisplayPollItem.
            App.gDisplayPollItemCommand = new AsyncCommand<string>(DisplayPollItem);

            pollslistview.SelectionChanging += Pollslistview_SelectionChanging;
            pollslistview.SelectionChanged += Pollslistview_SelectionChanged;
            pollslistview.ItemAppearing += Pollslistview_ItemAppearing;

            // Puts the menu at its hidden position, shifted left by three quarters of the window
            // width. ToggleFlyOut slides it back to this same offset when it closes.
            menugrid.TranslationX = -((App.gWindowWidth * 0.75));
            // Stays true until InitialLoad finishes, whether or not any polls came back.
            IsBusy = true;
            // InitialLoad reads the ad settings before the polls.
            InitialLoadCommand.Execute(null);
        }
        /// <summary>
        /// Loads one poll by document ID after a 250 ms pause and formats it the same way GetData
        /// formats list items. For example, a poll with QuestionID "q1" and a custom image gets
        /// FirebaseImageUrl + "q1.jpg?alt=media". Unlike the selection handler, it always opens the
        /// voting page and does not check secure storage. If the store returns null, it shows an
        /// alert instead.
        /// </summary>
        public async Task DisplayPollItem(string _documentID)
        {
            await Task.Delay(250);
            ModelPollQuestion _pollQuestion = await DependencyService.Get<IFireStore>().GetPoll(_documentID);
            if (_pollQuestion != null)
            {
                if (_pollQuestion.IsCustomImage == true)
                {
                    _pollQuestion.Image = App.FirebaseImageUrl + _pollQuestion.QuestionID + ".jpg?alt=media";
                }
                else
                {
                    _pollQuestion.Image = "PollDefaultImage.png";
                }
                _pollQuestion.Name = "Posted By : " + _pollQuestion.Name;
                _pollQuestion.Visibility = string.Empty;
                await Shell.Current.Navigation.PushAsync(new PunchThePollPage(_pollQuestion));
            }
            else
            {
                await DisplayAlert("Info!", "Unable to find the selected poll at this time. Please Try again later", "OK");
            }
        }
        /// <summary>
        /// Opens the system share sheet and closes the menu only after the share request returns.
        /// </summary>
        private async Task ShareTheApp()
        {
            await Task.Delay(1);
            string _url = "https://share.example/app";
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = _url,
                Text = "India Poll",
                Title = "Your Opinion Matters"
            });
            await ToggleFlyOut();
        }
        /// <summary>
        /// Closes the menu first, then hands the hard-coded store ID to the platform rating
        /// service.
        /// </summary>
        private async Task RateTheApp()
        {
            await Task.Delay(1);
            await ToggleFlyOut();
            DependencyService.Get<IRateTheApp>().Rate("APP_STORE_APP_ID");
        }
        /// <summary>
        /// The menu is already closed before the mail composer opens. Both catch blocks swallow the
        /// error, so a device without email leaves the page as it was with no message.
        /// </summary>
        private async Task ContactUs()
        {
            await Task.Delay(1);
            await ToggleFlyOut();
            List<string> AllTo = new List<string>()
            {
                "contact@mail.example"
            };
            try
            {
                await Email.ComposeAsync(new EmailMessage { To = AllTo });
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }

        /// <summary>
        /// When closing, the wrapper is hidden only after both 250 ms animations finish, so the
        /// fade stays visible. When opening, the wrapper is shown before animating so the slide-in
        /// can be seen. Y is passed unchanged, so only the horizontal position moves.
        /// </summary>
        private async Task ToggleFlyOut()
        {
            await Task.Delay(1);
            if (IsFlyOutVisible == true)
            {
                IsFlyOutVisible = false;
                await Task.WhenAll(
                      menugrid.TranslateTo(-((App.gWindowWidth * 0.75)), menugrid.Y, 250, Easing.Linear),
                      menulayout.FadeTo(0, 250, Easing.Linear)
                  );
                menulayoutwrapper.IsVisible = false;
            }
            else
            {
                IsFlyOutVisible = true;
                menulayoutwrapper.IsVisible = true;
                await Task.WhenAll(
                       menulayout.FadeTo(1, 250, Easing.Linear),
                       menugrid.TranslateTo(0, menugrid.Y, 250, Easing.Linear)
                   );
            }
        }
        /// <summary>
        /// Runs each time a row scrolls into view. Ad placeholders are given the current native ad,
        /// or null if none has loaded yet, in which case GetNativeAd also starts a load.
        /// </summary>
        private void Pollslistview_ItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
        {
            ModelPollQuestion _pollQues = e.ItemData as ModelPollQuestion;
            if (_pollQues.QuestionID == "Ad")
            {
                _pollQues.AdObject = GetNativeAd();
            }
        }
        /// <summary>
        /// Secure storage is read under the poll's QuestionID. A missing or empty value opens the
        /// voting page, and any stored value opens the results page with false as its second
        /// argument.
        /// </summary>
        private async void Pollslistview_SelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            await Task.Delay(1);
            ModelPollQuestion _selectedPoll = pollslistview.SelectedItem as ModelPollQuestion;
            string _result = await SecureStorage.GetAsync(_selectedPoll.QuestionID);
            if (string.IsNullOrEmpty(_result))
            {
                await Shell.Current.Navigation.PushAsync(new PunchThePollPage(_selectedPoll));
            }
            else
            {
                await Shell.Current.Navigation.PushAsync(new PollResultsPage(_selectedPoll, false));
            }
            // Clearing the selection afterwards leaves no row selected when the user comes back to
            // this page.
            pollslistview.SelectedItems.Clear();
        }
        /// <summary>
        /// Cancelling here keeps ad rows from being selected, so SelectionChanged is raised only
        /// for real polls.
        /// </summary>
        private void Pollslistview_SelectionChanging(object sender, Syncfusion.ListView.XForms.ItemSelectionChangingEventArgs e)
        {
            if (e.AddedItems.Count > 0 && (e.AddedItems[0] as ModelPollQuestion).QuestionID == "Ad")
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns the first ad the loader holds, so every ad row that appears gets that same
        /// object. When the loader holds none, it requests a load and returns null.
        /// </summary>
        private object GetNativeAd()
        {
            object nativeAd = null;
            if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
            {
                nativeAd = App.MainPageNativeAdLoader.GetNativeAds()[0];
            }
            else
            {
                App.MainPageNativeAdLoader.LoadNativeAd();
            }
            return nativeAd;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        /// <summary>
        /// getAdIds is awaited first so the ad flags and IDs are set before any rows are built. The
        /// list is replaced only when the first page has items. An empty page keeps the existing
        /// collection, which is empty at startup.
        /// </summary>
        async Task InitialLoad()
        {
            await Task.Delay(1);

            await getAdIds();
            DependencyService.Get<IFireStore>().InitializeCursor();
            var _temp = await GetData();
            if (_temp.Count > 0)
            {
                PollQuestionsList.Clear();
                PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>();
                PollQuestionsList.AddRange(_temp, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            IsBusy = false;
        }
        /// <summary>
        /// The caching strategy is switched to RecycleTemplate while the collection is swapped and
        /// then set back to RetainElement, the same pattern the ad timer uses. If the fetch returns
        /// nothing, the current list stays as it is.
        /// </summary>
        async Task Refresh()
        {
            IsRefreshing = true;
            DependencyService.Get<IFireStore>().InitializeCursor();
            var _temp = await GetData();
            if (_temp.Count > 0)
            {
                pollslistview.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RecycleTemplate;
                PollQuestionsList.Clear();
                PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>();
                PollQuestionsList.AddRange(_temp, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                pollslistview.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RetainElement;
            }
            IsRefreshing = false;
        }
        /// <summary>
        /// pollslistview.IsBusy is held true during the fetch. The ad timer in getAdIds checks this
        /// flag and waits rather than rebuilding the list mid-load. New items are appended to the
        /// existing collection instance.
        /// </summary>
        async Task LoadMore()
        {
            pollslistview.IsBusy = true;
            if (IsMoreData == true)
            {
                var _temp = await GetData();
                PollQuestionsList.AddRange(_temp, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            pollslistview.IsBusy = false;
        }
        /// <summary>
        /// Fetches one page from the store and prepares each poll for display: custom images point
        /// to the Firebase URL, others use the bundled default, and names get a "Posted By : "
        /// prefix.
        /// </summary>
        private async Task<ObservableRangeCollection<ModelPollQuestion>> GetData()
        {
            int _adIndex = 0;
            ObservableRangeCollection<ModelPollQuestion> _itemsFinal = new ObservableRangeCollection<ModelPollQuestion>();
            var _polls = await DependencyService.Get<IFireStore>().GetPublicPolls(null);
            foreach (ModelPollQuestion _poll in _polls)
            {
                if (_poll.IsCustomImage == true)
                {
                    _poll.Image = App.FirebaseImageUrl + _poll.QuestionID + ".jpg?alt=media";
                }
                else
                {
                    _poll.Image = "PollDefaultImage.png";
                }
                _poll.Name = "Posted By : " + _poll.Name;
                _poll.Visibility = string.Empty;
                _itemsFinal.Add(_poll);
                // _adIndex equals 1 only once, so each page gets at most one ad row, placed right
                // after its second poll.
                if (_adIndex == 1)
                {
                    _itemsFinal.Add(new ModelPollQuestion { QuestionID = "Ad", AdObject = null });
                }
                _adIndex = _adIndex + 1;
            }
            // The count includes the ad row. For example, 9 polls give 10 items, which sets
            // IsMoreData to true, while 1 poll gives 1 item with no ad row and sets it to false.
            if (_itemsFinal.Count < 10)
            {
                IsMoreData = false;
            }
            else
            {
                IsMoreData = true;
            }
            return _itemsFinal;
        }
        /// <summary>
        /// Reads the ad configuration from App.adUrl, appending the current time as a query value
        /// so each request URL differs. An empty response clears both ad IDs. Otherwise the
        /// platform decides which pair of IDs is used, and ads are enabled only when Showad equals
        /// "X".
        /// </summary>
        public async Task getAdIds()
        {
            string _apiData = await App.serverConnection.getDataFromServer(App.adUrl + "?t=" + DateTime.Now.ToString());
            if (_apiData != "")
            {
                Ads _apiAd = JsonConvert.DeserializeObject<Ads>(_apiData);
                App.gShowAd = _apiAd.Showad;
                if (Device.RuntimePlatform == Device.Android)
                {
                    App.gMainNative = _apiAd.AndroidAdMobMainNative;
                    App.gInterId = _apiAd.AndroidAdMobInterstitial;
                }
                else
                {
                    App.gMainNative = _apiAd.iOSAdMobMainNative;
                    App.gInterId = _apiAd.iOSAdMobInterstitial;
                }
                if (App.gShowAd == "X")
                {
                    App.gAdMobInterstitialAd.preloadInterstitialAd();
                    App.MainPageNativeAdLoader.Initialize(App.gMainNative);
                    App.MainPageNativeAdLoader.LoadNativeAd();
                    // The counter is captured by the timer callback below and limits it to about
                    // 60 one-second ticks.
                    int _tickCount = 0;
                    // Returning false stops the timer. It stops once 60 ticks pass, or once an ad
                    // exists and the list is not busy loading. For example, if an ad arrives at
                    // tick 5 while LoadMore is running, ticking continues until IsBusy clears. The
                    // list is then rebuilt as a new collection, so ad rows appear again and
                    // ItemAppearing hands them the loaded ad.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        _tickCount = _tickCount + 1;
                        if (_tickCount >= 60)
                        {
                            return false;
                        }
                        if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
                        {
                            if (pollslistview.IsBusy == false)
                            {
                                pollslistview.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RecycleTemplate;
                                var _templist = new ObservableRangeCollection<ModelPollQuestion>(PollQuestionsList);
                                PollQuestionsList.Clear();
                                PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>(_templist);
                                _templist.Clear();
                                pollslistview.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RetainElement;
                                return false;
                            }
                            return true;
                        }
                        return true;
                    });
                }
                else
                {
                    App.gMainNative = null;
                    App.gInterId = null;
                }
                // Compares the server's version number with App.gAppAndroidVersion and, if the
                // user agrees, opens the store page in the system browser.
                if (_apiAd.AndroidVerion > App.gAppAndroidVersion)
                {
                    bool answer = await DisplayAlert("Info!", "New version of this app available. Would you like to update now?", "Yes", "No");
                    if (answer)
                    {
                        await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.example.poll", BrowserLaunchMode.SystemPreferred);
                    }
                }
            }
            else
            {
                // No configuration was returned, so both ad IDs are cleared, the same as when ads
                // are switched off.
                App.gMainNative = null;
                App.gInterId = null;
            }
        }
    }
}
