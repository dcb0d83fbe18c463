/*
 * Shows one poll's results as a page of coloured bars, one per answer, each sized by that answer's
 * share of the votes, with the user's own vote and a native ad below. The constructor binds the
 * page to itself, adds toolbar actions for delete (own poll) or report (others' polls) plus share,
 * and starts the results load. GetPollResults fetches the votes into bPollResults, which
 * BuildPollResult then reads for every answer. Translate rebuilds the same bars with translated
 * labels while still counting votes against the original answer text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using MvvmHelpers;
using MvvmHelpers.Commands;
using poll.Models;
using poll.Renderers;
using poll.Services;

namespace poll.Views
{
    public partial class PollResultsPage : ContentPage
    {
        public ICommand GetPollResultsCommand { get => _GetPollResultsCommand;
            set { _GetPollResultsCommand = value; OnPropertyChanged("GetPollResultsCommand"); } }
        public ICommand _GetPollResultsCommand;

        public ICommand ReportCommand { get => _ReportCommand; set { _ReportCommand = value; OnPropertyChanged("ReportCommand"); } }
        public ICommand _ReportCommand;

        public ICommand ShareItemCommand { get => _ShareItemCommand; set { _ShareItemCommand = value; OnPropertyChanged("ShareItemCommand"); } }
        private ICommand _ShareItemCommand;

        public MvvmHelpers.Interfaces.IAsyncCommand TranslateCommnd { get => _TranslateCommnd; set { _TranslateCommnd = value; OnPropertyChanged("TranslateCommnd"); } }
        private MvvmHelpers.Interfaces.IAsyncCommand _TranslateCommnd;

        /// <summary>
        /// Font sizes used for the labels and bar height built in code.
        /// </summary>
        public ModelSizes Sizes { get => _Sizes; set { _Sizes = value; OnPropertyChanged("Sizes"); } }
        private ModelSizes _Sizes = new ModelSizes();

        public string PollDate { get => _PollDate; set { _PollDate = value; OnPropertyChanged("PollDate"); } }
        public string _PollDate;
        public string PollBy { get => _PollBy; set { _PollBy = value; OnPropertyChanged("PollBy"); } }
        public string _PollBy;
        public string bYourVote { get => _bYourVote; set { _bYourVote = value; OnPropertyChanged("bYourVote"); } }
        public string _bYourVote;
        public string bYourVoteDate { get => _bYourVoteDate; set { _bYourVoteDate = value; OnPropertyChanged("bYourVoteDate"); } }
        public string _bYourVoteDate;

        public ModelPollQuestion PollQuestionData
        {
            get => _PollQuestionData; set { _PollQuestionData = value; OnPropertyChanged("PollQuestionData"); }
        }
        public ModelPollQuestion _PollQuestionData;

        /// <summary>
        /// Width of a bar at 100%, taken from the window width minus 20 when the page is created;
        /// for example, a 400-wide window gives 380.
        /// </summary>
        public double bMaxBarWidth = App.gWindowWidth - 20;

        public bool IsOwnPoll { get => _IsOwnPoll; set { _IsOwnPoll = value; OnPropertyChanged("IsOwnPoll"); } }
        private bool _IsOwnPoll;

        /// <summary>
        /// The raw vote records for this poll. GetPollResults replaces the whole collection, and
        /// BuildPollResult counts its entries per answer, so it must be filled before any bars are
        /// built.
        /// </summary>
        public ObservableRangeCollection<ModelPollAnswers> bPollResults = new ObservableRangeCollection<ModelPollAnswers>();
        public PollResultsPage(ModelPollQuestion _PollQuestionData, bool _isownpoll)
        {
            InitializeComponent();
            // The page binds to its own properties, such as PollDate, PollBy and the command
            // properties.
            this.BindingContext = this;

            PollQuestionData = _PollQuestionData;
            IsOwnPoll = _isownpoll;

            // Only one of delete or report is offered, depending on whether the caller marked the
            // poll as the user's own.
            if (IsOwnPoll)
            {
                ToolbarItem _DeleteItem = new ToolbarItem
                {
                    IconImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = "delete", },
                    Command = new AsyncCommand(DeleteItem),
                };
                this.ToolbarItems.Add(_DeleteItem);
            }
            else
            {
                ToolbarItem _reportItem = new ToolbarItem
                {
                    IconImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = "report", },
                    Command = new AsyncCommand(ReportItem),
                };
                this.ToolbarItems.Add(_reportItem);
            }

            ToolbarItem _ShareItem = new ToolbarItem
            {
                IconImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = "share", },
                Command = new AsyncCommand(ShareTheItem),
            };
            this.ToolbarItems.Add(_ShareItem);

            ReportCommand = new AsyncCommand(ReportItem);
            ShareItemCommand = new AsyncCommand(ShareTheItem);
            GetPollResultsCommand = new AsyncCommand(GetPollResults);
            TranslateCommnd = new AsyncCommand(Translate);

            // On iOS the results load at once. On other platforms they load when the Shell's next
            // Navigated event fires.
            if (Device.RuntimePlatform == "iOS")
            {
                GetPollResultsCommand.Execute(null);
            }
            else
            {
                Shell.Current.Navigated += Current_Navigated;
            }

        }
        /// <summary>
        /// Sends the question and all five answers to the translation service with English as the
        /// target. It then rebuilds the results with the translated text, mapping results[0] to the
        /// question and results[1] to results[5] to the answers in the order they were sent.
        /// </summary>
        async Task Translate()
        {
            await Task.Delay(1);
            IsBusy = true;
            try
            {
                var _translateRequest = new ModelTranslate();
                _translateRequest.Text = new string[] { PollQuestionData.Question, PollQuestionData.Answer1, PollQuestionData.Answer2, PollQuestionData.Answer3, PollQuestionData.Answer4, PollQuestionData.Answer5 };
                _translateRequest.Target = "en";
                string _data = Newtonsoft.Json.JsonConvert.SerializeObject(_translateRequest);

                // The response is JSON whose data.translations array holds one entry per input
                // string.
                var _resp = await App.serverConnection.GoogleTranslateAPI("https://translation.googleapis.com/language/translate/v2?key=YOUR_GOOGLE_TRANSLATE_API_KEY", _data);

                IList<Newtonsoft.Json.Linq.JToken> results = Newtonsoft.Json.Linq.JObject.Parse(_resp)["data"]["translations"].Children().ToList();
                if (results.Count > 0)
                {
                    questionLabel.Text = results[0].ToObject<ModelTranslateResponse>().TranslatedText;

                    // The existing bars are removed first. Otherwise the translated set would be
                    // appended below the original set.
                    ResultsLayout.Children.Clear();
                    // The original answer is passed as the match key so vote counts stay tied to
                    // the stored answer text, while the translated text is only displayed.
                    BuildPollResult(PollQuestionData.Answer1, results[1].ToObject<ModelTranslateResponse>().TranslatedText, Color.FromHex("#42A5F5"));
                    BuildPollResult(PollQuestionData.Answer2, results[2].ToObject<ModelTranslateResponse>().TranslatedText, Color.FromHex("#1DE9B6"));
                    BuildPollResult(PollQuestionData.Answer3, results[3].ToObject<ModelTranslateResponse>().TranslatedText, Color.FromHex("#78909C"));
                    BuildPollResult(PollQuestionData.Answer4, results[4].ToObject<ModelTranslateResponse>().TranslatedText, Color.DarkOrange);
                    BuildPollResult(PollQuestionData.Answer5, results[5].ToObject<ModelTranslateResponse>().TranslatedText, Color.FromHex("#9C27B0"));

                }
            }
            catch (Exception)
            {
                await DisplayAlert("Info!", "Unable to translate now. Please try again later.", "OK");
            }
            // Runs whether or not translation succeeded, so the ad slot is refreshed in both
            // cases.
            AddNativeAd();
            IsBusy = false;
        }

        /// <summary>
        /// Unsubscribes before loading so that only the first navigation after construction
        /// triggers a load.
        /// </summary>
        private void Current_Navigated(object sender, ShellNavigatedEventArgs e)
        {
            Shell.Current.Navigated -= Current_Navigated;
            GetPollResultsCommand.Execute(null);
        }
        /// <summary>
        /// Asks for confirmation, deletes the poll through the IFireStore service, and on success
        /// sets the app-wide refresh flag, shows an interstitial ad and pops back. On failure the
        /// page stays open with a message.
        /// </summary>
        async Task DeleteItem()
        {
            bool _Answer = await DisplayAlert("Please Confirm!", "Do you want to delete this poll?", "Yes", "No");
            if (_Answer)
            {
                IsBusy = true;
                var _resp = await DependencyService.Get<IFireStore>().DeleteThePoll(PollQuestionData.QuestionID);
                if (_resp)
                {
                    await DisplayAlert("Info!", "Your poll question is successfully deleted.", "OK");
                    // A short pause after the confirmation dialog before the interstitial ad is
                    // shown and the page is popped.
                    await Task.Delay(500);
                    App.gRefreshData = true;
                    App.gAdMobInterstitialAd.showInterstitialAd();
                    await Shell.Current.Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Info!", "Unable to delete this poll at this time. Please Try again later", "OK");
                }
            }
            IsBusy = false;
        }
        /// <summary>
        /// Asks the IFireStore service for a shareable URL for this question's ID, then opens the
        /// platform share sheet with that URL and the question text.
        /// </summary>
        async Task ShareTheItem()
        {
            await Task.Delay(1);
            IsBusy = true;

            string _friendlyUrl = await DependencyService.Get<IFireStore>().ShareTheItem(PollQuestionData.QuestionID);

            var request = new ShareTextRequest
            {
                Uri = _friendlyUrl,
                Text = PollQuestionData.Question,
                Title = "Original Text"
            };
            await Share.RequestAsync(request);
            IsBusy = false;
        }
        /// <summary>
        /// Reports the poll by calling ReportPollUrl with the question ID as DocumentID. Only a
        /// reply that trims to exactly "true" counts as success and closes the page. IsBusy is set
        /// and cleared only when the user confirms.
        /// </summary>
        async Task ReportItem()
        {
            bool _Answer = await DisplayAlert("Report or Block this item?", "We will review and we may remove or block this item", "Yes", "No");
            if (_Answer)
            {
                IsBusy = true;

                var resp = await App.serverConnection.getDataFromServer(App.ReportPollUrl + "?DocumentID=" + PollQuestionData.QuestionID);
                if (resp.Trim().Equals("true"))
                {
                    await DisplayAlert("Thank You!", "We will review and take necessary action.", "Close");
                    await Shell.Current.Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Alert", "Unable to report this at this time. Pl try again later ", "Close");
                }
                IsBusy = false;
            }
        }
        /// <summary>
        /// Loads the vote records, fills the header properties and the user's stored vote, then
        /// draws one bar per answer.
        /// </summary>
        async Task GetPollResults()
        {
            IsBusy = true;
            // A short delay before the question label is set and the votes are fetched.
            await Task.Delay(250);
            questionLabel.Text = PollQuestionData.Question;

            bPollResults = await DependencyService.Get<IFireStore>().GetPollResults(PollQuestionData.QuestionID);

            PollDate = "Posted On : " + PollQuestionData.Date;
            PollBy = PollQuestionData.Name;

            // The user's own vote is stored in SecureStorage under the question ID as
            // "answer-date". A missing key leaves the "your vote" labels unset.
            var _YourVote = SecureStorage.GetAsync(PollQuestionData.QuestionID).Result;
            if (_YourVote != null)
            {
                // Splitting on '-' puts the answer in [0] and the date in [1]; for example,
                // "Yes-today" shows "Your vote was : Yes" and "Voted on : today".
                var votedStatus = _YourVote.Split('-');
                bYourVote = "Your vote was : " + votedStatus[0];
                bYourVoteDate = "Voted on : " + votedStatus[1];
            }

            // Original and display text are the same here. Only Translate passes different text
            // for display.
            BuildPollResult(PollQuestionData.Answer1, PollQuestionData.Answer1, Color.FromHex("#42A5F5"));
            BuildPollResult(PollQuestionData.Answer2, PollQuestionData.Answer2, Color.FromHex("#1DE9B6"));
            BuildPollResult(PollQuestionData.Answer3, PollQuestionData.Answer3, Color.FromHex("#78909C"));
            BuildPollResult(PollQuestionData.Answer4, PollQuestionData.Answer4, Color.DarkOrange);
            BuildPollResult(PollQuestionData.Answer5, PollQuestionData.Answer5, Color.FromHex("#9C27B0"));

            AddNativeAd();

            IsBusy = false;
        }

        /// <summary>
        /// Returns the percentage of count in totalCount, or 0 when either is zero or negative,
        /// which also avoids dividing by zero when there are no votes. For example, 3 of 12 gives
        /// 25.
        /// </summary>
        double CalculatePercentage(int _count, int _totalCount)
        {
            if (_count > 0 && _totalCount > 0)
            {
                return ((double)_count / _totalCount) * 100;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Appends four views to ResultsLayout for one answer: the answer label, a bar, a
        /// percentage label and a thin divider. The answer's share is the number of records whose
        /// Answer equals originalAnswer, out of all records in bPollResults.
        /// </summary>
        void BuildPollResult(string _originalAnswer, string _answer, Color _color)
        {
            var perce = CalculatePercentage(bPollResults.Where(o => o.Answer == _originalAnswer).Count(), bPollResults.Count);
            Label bDisplayAnswer = new Label { Text = _answer, TextColor = Color.Black, FontSize = Sizes.size16 };
            ResultsLayout.Children.Add(bDisplayAnswer);
            // The bar width scales linearly with the share. With 25% and bMaxBarWidth 380 the bar
            // is 95 wide. Start alignment keeps the bar from stretching to the full row.
            BoxView _effBar = new BoxView
            {
                HeightRequest = Sizes.size24,
                WidthRequest = (bMaxBarWidth) * (perce / 100),
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = _color,
            };
            ResultsLayout.Children.Add(_effBar);
            Label _percentageLabel = new Label
            {
                Text = "Votes: " + ((int)perce).ToString() + "%",
                TextColor = Color.Black,
                FontSize = Sizes.size12
            };
            ResultsLayout.Children.Add(_percentageLabel);
            ResultsLayout.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#356859"), Margin = new Thickness(5, 5, 5, 5) });
        }

        /// <summary>
        /// Shows the first native ad the shared loader already holds, replacing whatever is in the
        /// placeholder. If none is ready it only asks the loader to fetch one, so no ad appears on
        /// this call.
        /// </summary>
        void AddNativeAd()
        {
            if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
            {
                nativeadplaceholder.Children.Clear();
                var _AdView = new AdMobNativeAdViewSimple
                {
                    MediaHeight = 120,
                    MediaWidth = 208,
                    ButtonColor = "#356859",
                    AdObject = App.MainPageNativeAdLoader.GetNativeAds()[0],
                };
                nativeadplaceholder.Children.Add(_AdView);
            }
            else
            {
                App.MainPageNativeAdLoader.LoadNativeAd();
            }

        }

    }
}
