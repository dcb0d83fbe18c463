/*
 * Shows one poll question with its answers as radio buttons and lets the user vote on it,
 * translate it, share it or report it, with a native ad placed below. The constructor binds the
 * page to itself, fills the labels from the given ModelPollQuestion and builds the radio group;
 * Translate rebuilds that group with translated text. Each radio button keeps the untranslated
 * answer in Tag, and the vote handler sends and stores that value, so a vote matches the stored
 * answer whichever text is shown. A confirmed, successful vote opens the results page and removes
 * this page from the stack.
 */
using MvvmHelpers.Commands;
using MvvmHelpers.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using poll.Models;
using poll.Renderers;
using poll.Services;
using Syncfusion.XForms.Buttons;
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
	public partial class PunchThePollPage : ContentPage
	{
		private double _NavBarHeight;
		public double NavBarHeight
		{
			get { return _NavBarHeight; }
			set { _NavBarHeight = value; OnPropertyChanged("NavBarHeight"); }
		}

		public ICommand _BackCommand;
		public ICommand BackCommand
		{
			get { return _BackCommand; }
			set { _BackCommand = value; OnPropertyChanged("BackCommand"); }
		}

		public ICommand _ReportCommand;
		public ICommand ReportCommand
		{
			get { return _ReportCommand; }
			set { _ReportCommand = value; OnPropertyChanged("ReportCommand"); }
		}

		private AsyncCommand _ShareItemCommand;
		public AsyncCommand ShareItemCommand
		{
			get { return _ShareItemCommand; }
			set { _ShareItemCommand = value; OnPropertyChanged("ShareItemCommand"); }
		}

		private IAsyncCommand _InitialLoadCommand;
		public IAsyncCommand InitialLoadCommand
		{
			get { return _InitialLoadCommand; }
			set { _InitialLoadCommand = value; OnPropertyChanged("InitialLoadCommand"); }
		}

		private IAsyncCommand _TranslateCommnd;
		public IAsyncCommand TranslateCommnd
		{
			get { return _TranslateCommnd; }
			set { _TranslateCommnd = value; OnPropertyChanged("TranslateCommnd"); }
		}

		private ModelSizes _Sizes = new ModelSizes();
		public ModelSizes Sizes
		{
			get { return _Sizes; }
			set { _Sizes = value; OnPropertyChanged("Sizes"); }
		}

		public ModelPollQuestion _PollQuestionData;
		public ModelPollQuestion PollQuestionData
		{
			get { return _PollQuestionData; }
			set { _PollQuestionData = value; OnPropertyChanged("PollQuestionData"); }
		}

		public string _PollDate;
		public string PollDate
		{
			get { return _PollDate; }
			set { _PollDate = value; OnPropertyChanged("PollDate"); }
		}

		public string _PollBy;
		public string PollBy
		{
			get { return _PollBy; }
			set { _PollBy = value; OnPropertyChanged("PollBy"); }
		}

		/// <summary>
		/// bSelectedAnswer holds the text the user saw, which may be translated;
		/// bSelectedAnswerOriginal holds the button's Tag, the untranslated answer that gets
		/// submitted.
		/// </summary>
		public string bSelectedAnswer;
		public string bSelectedAnswerOriginal;
		public string bSelectedAnswerField;
		/// <summary>
		/// Translate replaces this group, and AddRadioButton always adds to whichever group the
		/// field holds at the time.
		/// </summary>
		private SfRadioGroup bRadioGroup = new SfRadioGroup();

		public PunchThePollPage(ModelPollQuestion _PollQuestionData)
		{
			InitializeComponent();
			// The page is its own binding context, so XAML bindings resolve against the properties
			// declared here.
			BindingContext = this;

			PollQuestionData = _PollQuestionData;

			// The toolbar items create their own AsyncCommand instances but run the same methods
			// as ReportCommand and ShareItemCommand.
			ToolbarItem reportItem = new ToolbarItem();
			reportItem.IconImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = "report" };
			reportItem.Command = new AsyncCommand(ReportItem);
			ToolbarItems.Add(reportItem);

			ToolbarItem shareItem = new ToolbarItem();
			shareItem.IconImageSource = new FontImageSource { FontFamily = "MaterialIcons", Glyph = "share" };
			shareItem.Command = new AsyncCommand(ShareTheItem);
			ToolbarItems.Add(shareItem);

			BackCommand = new AsyncCommand(Back);
			ReportCommand = new AsyncCommand(ReportItem);
			ShareItemCommand = new AsyncCommand(ShareTheItem);
			TranslateCommnd = new AsyncCommand(Translate);
			PollDate = "Posted On : " + PollQuestionData.Date;

			PollBy = PollQuestionData.Name;
			questionLabel.Text = PollQuestionData.Question;
			QuestionLayout.Children.Add(bRadioGroup);

			// Before any translation, each answer is both the tag and the label, and buttons
			// appear in Answer1 to Answer5 order.
			AddRadioButton(PollQuestionData.Answer1, PollQuestionData.Answer1);
			AddRadioButton(PollQuestionData.Answer2, PollQuestionData.Answer2);
			AddRadioButton(PollQuestionData.Answer3, PollQuestionData.Answer3);
			AddRadioButton(PollQuestionData.Answer4, PollQuestionData.Answer4);
			AddRadioButton(PollQuestionData.Answer5, PollQuestionData.Answer5);

			AddNativeAd();
		}

		async Task Translate()
		{
			await Task.Delay(1);
			IsBusy = true;

			try
			{
				ModelTranslate obj = new ModelTranslate();
				// The order matters: index 0 is the question and indexes 1 to 5 are the answers,
				// and the response is read back by those same positions below.
				obj.Text = new string[] { PollQuestionData.Question, PollQuestionData.Answer1, PollQuestionData.Answer2, PollQuestionData.Answer3, PollQuestionData.Answer4, PollQuestionData.Answer5 };
				obj.Target = "en";

				var json = JsonConvert.SerializeObject(obj);
				var _msg = await App.serverConnection.GoogleTranslateAPI("https://translation.googleapis.com/language/translate/v2?key=YOUR_GOOGLE_API_KEY", json);

				// The response's data.translations array is turned into a list in request order.
				IList<JToken> results = JObject.Parse(_msg)["data"]["translations"].Children().ToList();

				if (results.Count > 0)
				{
					// Clearing the layout drops the old group and its buttons, so a fresh group is
					// made and assigned before the answers are added again.
					QuestionLayout.Children.Clear();
					questionLabel.Text = results[0].ToObject<ModelTranslateResponse>().TranslatedText;

					bRadioGroup = new SfRadioGroup();
					QuestionLayout.Children.Add(bRadioGroup);

					// The untranslated answer stays the tag and only the label changes, so a vote
					// after translating still submits the stored answer text.
					AddRadioButton(PollQuestionData.Answer1, results[1].ToObject<ModelTranslateResponse>().TranslatedText);
					AddRadioButton(PollQuestionData.Answer2, results[2].ToObject<ModelTranslateResponse>().TranslatedText);
					AddRadioButton(PollQuestionData.Answer3, results[3].ToObject<ModelTranslateResponse>().TranslatedText);
					AddRadioButton(PollQuestionData.Answer4, results[4].ToObject<ModelTranslateResponse>().TranslatedText);
					AddRadioButton(PollQuestionData.Answer5, results[5].ToObject<ModelTranslateResponse>().TranslatedText);
				}
			}
			catch (Exception)
			{
				// Any exception from the request, the parsing or the result lookups ends up here.
				await DisplayAlert("Info!", "Unable to translate now. Please try again later.", "OK");
			}

			// The ad is added again on success and on failure alike, because the layout may have
			// been cleared above.
			AddNativeAd();
			IsBusy = false;
		}

		async Task Back()
		{
			await Shell.Current.Navigation.PopAsync();
		}

		async Task DeleteItem()
		{
			// The poll is deleted only after the user confirms, and the page is closed only when
			// the store reports success.
			if (await DisplayAlert("Please Confirm!", "Do you want to delete this poll?", "Yes", "No"))
			{
				bool _bResult = await DependencyService.Get<IFireStore>().DeleteThePoll(PollQuestionData.QuestionID);

				if (_bResult)
				{
					await DisplayAlert("Info!", "Your poll question is successfully deleted.", "OK");
					await Task.Delay(500);
					await Shell.Current.Navigation.PopAsync();
				}
				else
				{
					await DisplayAlert("Info!", "Unable to delete this poll at this time. Please Try again later", "OK");
				}
			}
		}
		async Task ShareTheItem()
		{
			await Task.Delay(1);
			IsBusy = true;

			// The link from the store becomes the share URI, and the question text goes with it.
			string DocLink = await DependencyService.Get<IFireStore>().ShareTheItem(PollQuestionData.QuestionID);

			await Share.RequestAsync(new ShareTextRequest
			{
				Uri = DocLink,
				Text = PollQuestionData.Question,
				Title = "Original Text"
			});

			IsBusy = false;
		}

		/// <summary>
		/// Tag carries the value recorded for a vote and Text is what the user reads; the two
		/// differ after translation.
		/// </summary>
		private void AddRadioButton(string _originalAnswer, string _answer)
		{
			CustomRadioButton bRadioButton = new CustomRadioButton();

			bRadioButton.Tag = _originalAnswer;
			bRadioButton.Text = _answer;
			bRadioButton.VerticalOptions = LayoutOptions.CenterAndExpand;

			bRadioButton.FontSize = Sizes.size16;
			bRadioButton.CheckedColor = Color.FromHex("#FF5361");
			bRadioButton.UncheckedColor = Color.FromHex("#FF5361");
			bRadioButton.Margin = new Thickness(10, 10, 10, 10);
			bRadioButton.LineBreakMode = Syncfusion.XForms.Buttons.LineBreakMode.WordWrap;

			bRadioButton.StateChanged += _radiobutton_StateChanged;
			bRadioGroup.Children.Add(bRadioButton);
		}

		private async void _radiobutton_StateChanged(object sender, StateChangedEventArgs e)
		{
			// IsChecked is nullable and only a true value acts. Setting IsChecked to false at the
			// end raises this event again with false, which is ignored here, so whether the vote
			// goes through or is declined the button is left unchecked.
			if (e.IsChecked.HasValue)
			{
				if (e.IsChecked.Value)
				{
					bSelectedAnswerOriginal = (sender as CustomRadioButton).Tag;
					bSelectedAnswer = (sender as CustomRadioButton).Text;

					if (await this.DisplayAlert("Please confirm your vote!", "\"" + bSelectedAnswer + "\"", "Yes", "No"))
					{
						IsBusy = true;
						await Task.Delay(250);
						var bDetailsResult = await DependencyService.Get<IFireStore>().PunchThePoll(PollQuestionData.QuestionID, bSelectedAnswerOriginal);

						if (bDetailsResult)
						{
							// The key is the question ID and the value is the answer, a hyphen and
							// today's long date, so a vote for "Yes" is stored as "Yes-" followed
							// by that date.
							await SecureStorage.SetAsync(PollQuestionData.QuestionID, bSelectedAnswerOriginal + "-" + DateTime.Today.ToString("D"));
							App.gAdMobInterstitialAd.showInterstitialAd();
							await Shell.Current.Navigation.PushAsync(new PollResultsPage(PollQuestionData, false));
							// This page is removed after the results page is pushed, so going back
							// from the results skips the voting page.
							Navigation.RemovePage(this);
						}
						else
						{
							await DisplayAlert("Info!", "Unable to post your vote at this time. Please Try again later", "OK");
						}

						IsBusy = false;
					}
					(sender as SfRadioButton).IsChecked = false;
				}
			}
		}

		private async Task ReportItem()
		{
			if (await DisplayAlert("Report or Block this item?", "We will review and we may remove or block this item", "Yes", "No"))
			{
				IsBusy = true;

				// The question ID is sent to the report URL as the DocumentID query value.
				var _bResult = await App.serverConnection.getDataFromServer(App.ReportPollUrl + "?DocumentID=" + PollQuestionData.QuestionID);

				// Only a response that equals "true" after trimming counts as success; any other
				// text shows the failure alert.
				if (_bResult.Trim().Equals("true"))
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
		private void AddNativeAd()
		{
			// The first ad held by the shared loader is shown. When the loader has none, it is
			// only asked to load one, so an ad can appear on a later call such as the one after
			// Translate.
			if (App.MainPageNativeAdLoader.GetNativeAds().Count > 0)
			{
				nativeadplaceholder.Children.Clear();
				AdMobNativeAdViewSimple adView = new AdMobNativeAdViewSimple()
				{
					MediaWidth = 208,
					MediaHeight = 120,
					ButtonColor = "#356859",
					AdObject = App.MainPageNativeAdLoader.GetNativeAds()[0]
				};

				nativeadplaceholder.Children.Add(adView);
			}
			else
			{
				App.MainPageNativeAdLoader.LoadNativeAd();
			}
		}
	}
}
