/*
 * Chooses the row template for each item of a poll list and builds both templates once, in the
 * constructor, so every row of a kind comes from the same factory. The ad template makes a small
 * native ad view bound to the item's AdObject. The poll template puts a cached image beside a
 * stack of question, author name and date, each bound by property name to ModelPollQuestion.
 * OnSelectTemplate casts each item to ModelPollQuestion and chooses by its QuestionID alone.
 */
using FFImageLoading.Forms;
using poll.Models;
using poll.Renderers;
using Xamarin.Forms;

namespace poll.DataTemplates
{
    /// <summary>
    /// A row of the poll lists: an ad row for the "Ad" placeholder, else the poll's image, question,
    /// author and date.
    /// </summary>
    public class PollsListDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are kept for the selector's lifetime; their factory lambdas run again
        /// each time the list creates a new row view.
        /// </summary>
        private readonly DataTemplate _AdTemplate;
        private readonly DataTemplate _PollTemplate;

        public PollsListDataTemplateSelector()
        {
            _AdTemplate = new DataTemplate(() =>
            {
                // The ad image is a fixed 120 by 120, not scaled through ModelSizes like the poll
                // image. The button colour equals AdMobNativeAdView's default.
                AdMobNativeAdViewSmall adView = new AdMobNativeAdViewSmall
                {
                    ImageWidth = 120,
                    ImageHeight = 120,
                    ButtonColor = "#356859"
                };
                adView.SetBinding(AdMobNativeAdViewSmall.AdObjectProperty, "AdObject");
                return adView;
            });

            _PollTemplate = new DataTemplate(() =>
            {
                // A new ModelSizes reads App.gScale as the row is built, so with gScale 1.5 the
                // image asks for 150 by 150.
                ModelSizes sizes = new ModelSizes();
                CachedImage image = new CachedImage
                {
                    WidthRequest = sizes.size100,
                    HeightRequest = sizes.size100,
                    Aspect = Aspect.AspectFill,
                    LoadingPlaceholder = "PollDefaultImage.png",
                    ErrorPlaceholder = "PollDefaultImage.png"
                };
                image.SetBinding(Image.SourceProperty, "Image");

                Label question = new Label { FontSize = sizes.size16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#17202A") };
                question.SetBinding(Label.TextProperty, "Question");
                Label name = new Label { FontSize = sizes.size12, TextColor = Color.DarkBlue };
                name.SetBinding(Label.TextProperty, "Name");
                Label date = new Label { FontSize = sizes.size12, TextColor = Color.DarkBlue };
                date.SetBinding(Label.TextProperty, "Date");

                // The Auto column takes the image's width and the Star column takes the rest, so
                // the labels wrap within the remaining width.
                Grid row = new Grid { Padding = 10, ColumnSpacing = 10 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.Children.Add(image, 0, 0);
                row.Children.Add(new StackLayout { Spacing = 2, Children = { question, name, date } }, 1, 0);
                return row;
            });
        }

        /// <summary>
        /// Items must be ModelPollQuestion: a null item or an item of another type throws here
        /// instead of choosing a template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ((ModelPollQuestion)item).QuestionID == "Ad" ? _AdTemplate : _PollTemplate;
        }
    }
}
