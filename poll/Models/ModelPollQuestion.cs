namespace poll.Models
{
    /// <summary>
    /// One poll as the lists and pages show it. A row whose QuestionID is "Ad" is an ad placeholder
    /// that carries only AdObject.
    /// </summary>
    public class ModelPollQuestion
    {
        public string QuestionID { get; set; }
        public string Question { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Visibility { get; set; }
        public string Date { get; set; }
        public string Image { get; set; }
        public byte[] ImageBytes { get; set; }
        public bool IsCustomImage { get; set; }
        public bool IsDeleted { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
        public string Answer5 { get; set; }
        public object AdObject { get; set; }
    }
}
