using Newtonsoft.Json;

namespace poll.Models
{
    /// <summary>
    /// The translation API's request: the texts to translate and the target language.
    /// </summary>
    public class ModelTranslate
    {
        [JsonProperty("q")]
        public string[] Text { get; set; }

        [JsonProperty("target")]
        public string Target { get; set; }
    }

    /// <summary>
    /// One entry of the translation API's answer, in the order of the request's texts.
    /// </summary>
    public class ModelTranslateResponse
    {
        [JsonProperty("translatedText")]
        public string TranslatedText { get; set; }
    }
}
