/*
 * Lists the signed-in user's polls in a Syncfusion list view, with the page acting as its own
 * binding context and view model. On appearing it reads the stored email and either sends the user
 * to the account page or, when the app-wide refresh flag is set, runs the initial load. The
 * initial load, pull-to-refresh and load-more paths all fetch through GetData, which sets image
 * paths and inserts an ad placeholder row. The first two reinitialize the Firestore cursor before
 * fetching, while load-more does not. Native ads are attached to placeholder rows as they appear,
 * and selecting those rows is cancelled.
 */
using FFImageLoading.Forms;
using MvvmHelpers;
using MvvmHelpers.Commands;
using poll.DataTemplates;
using poll.Models;
using poll.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace poll.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnPollsListPage : ContentPage
    {
        double _TopPadding;
        double _NavBarHeight;
        ICommand _InitialLoadCommand;
        ICommand _LoadMoreCommand;
        ICommand _RefreshCommand;
        ICommand _AccountPageCommand;
        public ICommand _CreateNewPollCommand;
        ModelSizes _Sizes = new ModelSizes();

        bool _IsDefaultTextVisible;
        bool _IsRefreshing;
        /// <summary>
        /// Set by GetData and read by LoadMore to decide whether another page is fetched.
        /// </summary>
        bool _IsMoreData;
        /// <summary>
        /// InitialLoad and Refresh assign a new collection through the property, so its change
        /// notification rebinds the list view.
        /// </summary>
        public ObservableRangeCollection<ModelPollQuestion> _PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>();
        string Email;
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
        public ModelSizes Sizes
        {
            get => _Sizes;
            set
            {
                _Sizes = value;
                OnPropertyChanged("Sizes");
            }
        }
        public ObservableRangeCollection<ModelPollQuestion> PollQuestionsList
        {
            get => _PollQuestionsList;
            set
            {
                _PollQuestionsList = value;
                OnPropertyChanged("PollQuestionsList");
            }
        }
        public ICommand InitialLoadCommand
        {
            get => _InitialLoadCommand;
            set
            {
                _InitialLoadCommand = value;
                OnPropertyChanged("InitialLoadCommand");
            }
        }

        public ICommand LoadMoreCommand
        {
            get => _LoadMoreCommand;
            set
            {
                _LoadMoreCommand = value;
                OnPropertyChanged("LoadMoreCommand");
            }
        }

        public ICommand RefreshCommand
        {
            get => _RefreshCommand;
            set
            {
                _RefreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }
        public ICommand AccountPageCommand
        {
            get => _AccountPageCommand;
            set
            {
                _AccountPageCommand = value;
                OnPropertyChanged("AccountPageCommand");
            }
        }

        public ICommand CreateNewPollCommand
        {
            get => _CreateNewPollCommand;
            set
            {
                _CreateNewPollCommand = value;
                OnPropertyChanged("CreateNewPollCommand");
            }
        }
        public bool IsDefaultTextVisible
        {
            get => _IsDefaultTextVisible;
            set
            {
                _IsDefaultTextVisible = value;
                OnPropertyChanged("IsDefaultTextVisible");
            }
        }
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
        /// Wires the commands and list-view events, then raises App.gRefreshData so the first
        /// OnAppearing triggers the initial load.
        /// </summary>
        public OwnPollsListPage()
        {
            InitializeComponent();
            BindingContext = this;

            InitialLoadCommand = new AsyncCommand(InitialLoad);
            RefreshCommand = new AsyncCommand(Refresh);
            LoadMoreCommand = new AsyncCommand(LoadMore);
            AccountPageCommand = new AsyncCommand(GoToAccountPage);
            CreateNewPollCommand = new AsyncCommand(GoToNewPollPage);
            pollslistview.SelectionChanging += Pollslistview_SelectionChanging;
            pollslistview.SelectionChanged += Pollslistview_SelectionChanged;
            pollslistview.ItemAppearing += Pollslistview_ItemAppearing;
            App.gRefreshData = true;
        }
        /// <summary>
        /// Gives the placeholder row a native ad each time it appears. A null from GetNativeAd is
        /// replaced on a later appearance once the loader has cached an ad.
        /// </summary>
        private void Pollslistview_ItemAppearing(object sender, ItemAppearingEventArgs e)
        {
            ModelPollQuestion temp = e.ItemData as ModelPollQuestion;
            if (temp.QuestionID == "Ad")
            {
                temp.AdObject = GetNativeAd();
            }
        }
        /// <summary>
        /// Waits one millisecond before reading SelectedItem, then opens the results page for that
        /// poll. The selection is cleared afterwards so the same row can be tapped again.
        /// </summary>
        private async void Pollslistview_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            await Task.Delay(1);
            ModelPollQuestion temppollquestion = pollslistview.SelectedItem as ModelPollQuestion;
            await Navigation.PushAsync(new PollResultsPage(temppollquestion, true));
            pollslistview.SelectedItems.Clear();
        }
        /// <summary>
        /// Only the first added item is checked. If it is the "Ad" placeholder the selection is
        /// cancelled, so ad rows never reach SelectionChanged.
        /// </summary>
        private void Pollslistview_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if ((e.AddedItems[0] as ModelPollQuestion).QuestionID == "Ad")
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Returns the first ad the loader holds without removing it. When the loader holds none,
        /// it starts a load and returns null.
        /// </summary>
        object GetNativeAd()
        {
            object temp = null;
            if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
            {
                temp = App.MainPageNativeAdLoader.GetNativeAds()[0];
            }
            else
            {
                App.MainPageNativeAdLoader.LoadNativeAd();
            }
            return temp;
        }
        async Task GoToNewPollPage()
        {
            await Shell.Current.Navigation.PushAsync(new NewPollPage());
        }
        async Task GoToAccountPage()
        {
            await Shell.Current.GoToAsync("//AccountPage");
        }
        /// <summary>
        /// IsBusy is cleared on every branch. With no stored email, the list is emptied and, after
        /// 500 ms, the user is sent to the account page. With a stored email and the flag set, the
        /// flag is cleared first so later appearances reuse the loaded list. The command is not
        /// awaited, and InitialLoad clears IsBusy when it finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsBusy = true;
            Email = null;
            Email = await SecureStorage.GetAsync("Email");
            if (Email == null || String.IsNullOrEmpty(Email))
            {
                PollQuestionsList.Clear();
                await Task.Delay(500);
                await Shell.Current.GoToAsync("//AccountPage");
                IsBusy = false;
            }
            else
            {
                if (App.gRefreshData == true)
                {
                    App.gRefreshData = false;
                    InitialLoadCommand.Execute(null);
                }
                else
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Waits 250 ms and resets the cursor before fetching the first page. A non-empty page
        /// replaces the list; an empty one leaves the list cleared and shows the default text.
        /// </summary>
        async Task InitialLoad()
        {
            await Task.Delay(250);
            DependencyService.Get<IFireStore>().InitializeCursor();
            ObservableRangeCollection<ModelPollQuestion> _items = await GetData();
            PollQuestionsList.Clear();
            if (_items.Count > 0)
            {
                PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>();
                PollQuestionsList.AddRange(_items);
                IsDefaultTextVisible = false;
            }
            else
            {
                IsDefaultTextVisible = true;
            }
            IsBusy = false;
        }
        /// <summary>
        /// Follows InitialLoad but drives IsRefreshing instead of IsBusy and has no delay. On a
        /// non-empty page GetData has already hidden the default text.
        /// </summary>
        async Task Refresh()
        {
            IsRefreshing = true;
            DependencyService.Get<IFireStore>().InitializeCursor();
            ObservableRangeCollection<ModelPollQuestion> _items = await GetData();
            PollQuestionsList.Clear();
            if (_items.Count > 0)
            {
                PollQuestionsList = new ObservableRangeCollection<ModelPollQuestion>();
                PollQuestionsList.AddRange(_items);
            }
            else
            {
                IsDefaultTextVisible = true;
            }
            IsRefreshing = false;
        }
        /// <summary>
        /// Shows the list view's busy indicator, and appends a page only when the previous fetch
        /// set IsMoreData. The cursor is not reinitialized here.
        /// </summary>
        async Task LoadMore()
        {
            pollslistview.IsBusy = true;
            if (IsMoreData)
            {
                ObservableRangeCollection<ModelPollQuestion> _items = await GetData();
                PollQuestionsList.AddRange(_items);
            }
            pollslistview.IsBusy = false;
        }
        /// <summary>
        /// Builds one page for display. Each poll gets its image path, and a placeholder with
        /// QuestionID "Ad" and no ad object is inserted after the second poll. For example, polls
        /// A, B, C become A, B, Ad, C.
        /// </summary>
        async Task<ObservableRangeCollection<ModelPollQuestion>> GetData()
        {
            int _adIndex = 0;

            ObservableRangeCollection<ModelPollQuestion> _itemsFinal = new ObservableRangeCollection<ModelPollQuestion>();
            foreach (ModelPollQuestion tempquestion in await DependencyService.Get<IFireStore>().GetPublicPolls(Email))
            {
                if (tempquestion.IsCustomImage == true)
                {
                    // Custom images are addressed as App.FirebaseImageUrl + QuestionID +
                    // ".jpg?alt=media"; other polls use the bundled default image.
                    tempquestion.Image = App.FirebaseImageUrl + tempquestion.QuestionID + ".jpg?alt=media";
                }
                else
                {
                    tempquestion.Image = "PollDefaultImage.png";
                }
                _itemsFinal.Add(tempquestion);
                if (_adIndex == 1)
                {
                    _itemsFinal.Add(new ModelPollQuestion() { QuestionID = "Ad", AdObject = null });
                }
                _adIndex++;
            }

            // The count includes the ad placeholder. Nine polls plus the placeholder make 10
            // items, so IsMoreData becomes true; eight polls make 9 items, so it becomes false.
            if (_itemsFinal.Count < 10)
            {
                IsMoreData = false;
            }
            else
            {
                IsMoreData = true;
            }
            // Only hides the default text; showing it on an empty result is left to InitialLoad
            // and Refresh.
            if (_itemsFinal.Count > 0)
            {
                IsDefaultTextVisible = false;
            }
            return _itemsFinal;
        }
    }
}
