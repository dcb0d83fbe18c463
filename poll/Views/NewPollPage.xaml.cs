/*
 * Lets the user compose a poll and post it, with the page acting as its own binding context so the
 * XAML binds to the properties below, each of which raises a property change when set. The
 * constructor seeds one ModelPollQuestion as private with no image, then wires two async commands
 * that both work on that same item: one picks a photo into it, the other validates the entries,
 * fills it with them and the stored name and email, and sends it through the IFireStore dependency
 * service. The radio button handler keeps the item's Visibility string and the IsPrivate/IsPublic
 * pair in step.
 */
using poll.Models;
using poll.Renderers;
using poll.Services;
using Syncfusion.XForms.Buttons;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace poll.Views
{
    public partial class NewPollPage : ContentPage
    {

        private double _TopPadding;
        private double _NavBarHeight;
        private ModelSizes _Sizes = new ModelSizes();
        private ICommand _PhotoCommand;
        public ICommand _CreatePollServerCommand;
        public double TopPadding
        {
            get
            {
                return _TopPadding;
            }
            set
            {
                _TopPadding = value;
                OnPropertyChanged("TopPadding");
            }
        }


        public double NavBarHeight
        {
            get
            {
                return _NavBarHeight;
            }
            set
            {
                _NavBarHeight = value;
                OnPropertyChanged("NavBarHeight");
            }
        }


        public ModelSizes Sizes
        {
            get
            {
                return _Sizes;
            }
            set
            {
                _Sizes = value;
                OnPropertyChanged("Sizes");
            }
        }


        public ICommand PhotoCommand
        {
            get
            {
                return _PhotoCommand;
            }
            set
            {
                _PhotoCommand = value;
                OnPropertyChanged("PhotoCommand");
            }
        }

        public ICommand CreatePollServerCommand
        {
            get
            {
                return _CreatePollServerCommand;
            }
            set
            {
                _CreatePollServerCommand = value;
                OnPropertyChanged("CreatePollServerCommand");
            }
        }

        bool _IsPrivate;
        public bool IsPrivate
        {
            get
            {
                return _IsPrivate;
            }
            set
            {
                _IsPrivate = value;
                OnPropertyChanged("IsPrivate");
            }
        }

        bool _IsPublic;
        public bool IsPublic
        {
            get
            {
                return _IsPublic;
            }
            set
            {
                _IsPublic = value;
                OnPropertyChanged("IsPublic");
            }
        }

        /// <summary>
        /// Shared poll being built; the photo command, the radio handler and the post command all
        /// write into this one instance.
        /// </summary>
        public ModelPollQuestion PollItem;
        public NewPollPage()
        {
            InitializeComponent();
            // Binding to the page itself is what lets the XAML read TopPadding, Sizes and the
            // commands, and lets the setters' OnPropertyChanged calls reach the view.
            this.BindingContext = this;

            PollItem = new ModelPollQuestion();
            PollItem.ImageBytes = null;
            // Visibility starts as "Private" to match IsPrivate being true, so the radio buttons
            // and the item agree before the user touches them.
            PollItem.Visibility = "Private";
            IsPrivate = true;
            IsPublic = false;

            AddNativeAd();

            PhotoCommand = new MvvmHelpers.Commands.AsyncCommand(GoToPhoto);
            CreatePollServerCommand = new MvvmHelpers.Commands.AsyncCommand(CreatePollServer);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        private async System.Threading.Tasks.Task GoToPhoto()
        {
            IsBusy = true;
            // A cancelled pick returns null and keeps the earlier photo, as the preview does.
            var imageBytes = await App.photoFunctions.PickPhoto();
            if (imageBytes != null)
            {
                PollItem.ImageBytes = imageBytes;
                // The factory builds a fresh MemoryStream over the stored bytes each time the
                // image source asks for one, so the preview can be reloaded.
                imageview.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(PollItem.ImageBytes));
                PollItem.IsCustomImage = true;
            }
            IsBusy = false;
        }

        private void SfRadioButton_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            // A null checked state carries no choice and is ignored; unchecked events are ignored
            // too, since the newly checked button sets both flags.
            if (e.IsChecked == null)
                return;

            if (e.IsChecked.Value)
            {
                // Any button whose Text is not exactly "Private" is treated as the public choice.
                if(((SfRadioButton)sender).Text == "Private")
                {
                    PollItem.Visibility = "Private";
                    IsPrivate = true;
                    IsPublic = false;
                }
                else
                {
                    PollItem.Visibility = "Public";
                    IsPrivate = false;
                    IsPublic = true;
                }
            }

        }

        private async System.Threading.Tasks.Task CreatePollServer()
        {
            // Only the question and the first two answers are required; answers three to five are
            // copied below even when empty or null.
            if (string.IsNullOrEmpty(EntryQuestion.Text) || string.IsNullOrEmpty(EntryAnswer1.Text) || string.IsNullOrEmpty(EntryAnswer2.Text))
            {
                await DisplayAlert("Info!", "Please enter poll question and atleast two possible answers", "OK");
                return;
            }

            IsBusy = true;
            PollItem.Question = EntryQuestion.Text;
            // SecureStorage.GetAsync returns null when nothing is stored under the key, in which
            // case the poll is sent with a null Name or Email.
            PollItem.Name = await SecureStorage.GetAsync("Name");
            PollItem.Email = await SecureStorage.GetAsync("Email");
            PollItem.IsDeleted = false;
            PollItem.Answer1 = EntryAnswer1.Text;
            PollItem.Answer2 = EntryAnswer2.Text;
            PollItem.Answer3 = EntryAnswer3.Text;
            PollItem.Answer4 = EntryAnswer4.Text;
            PollItem.Answer5 = EntryAnswer5.Text;

            var status = await DependencyService.Get<IFireStore>().CreateNewPoll(PollItem);

            // On success the interstitial is shown and gRefreshData is set before the page pops;
            // on failure the page stays open with its entries intact so the user can retry.
            if (status)
            {
                await DisplayAlert("Info!", "Your poll is successfully posted", "OK");

                App.gAdMobInterstitialAd.showInterstitialAd();
                App.gRefreshData = true;
                await Shell.Current.Navigation.PopAsync();
            }
            else
                await DisplayAlert("Info!", "Unable to post the poll now. Please try again later. ", "OK");

            IsBusy = false;
        }

        private void AddNativeAd()
        {
            // Only the first loaded ad is shown, and clearing the placeholder first keeps it to a
            // single ad view.
            if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
            {
                nativeadplaceholder.Children.Clear();
                AdMobNativeAdViewSimple AdView = new AdMobNativeAdViewSimple()
                {
                    MediaWidth = 208,
                    MediaHeight = 120,
                    ButtonColor = "#356859",
                    AdObject = App.MainPageNativeAdLoader.GetNativeAds()[0]
                };

                nativeadplaceholder.Children.Add(AdView);
            }
            else
            {
                // With no ad ready this only asks the shared loader to fetch one; this method adds
                // no view in that case.
                App.MainPageNativeAdLoader.LoadNativeAd();
            }
        }
    }
}
