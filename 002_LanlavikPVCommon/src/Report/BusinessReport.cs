namespace Lanlavik.PV.Common.Report
{
    /// <summary>The head of a business report shown to the user (the smartphone's report): its image, title, subtitle and
    /// explanation text.</summary>
    public class BusinessReport
    {
        /// <summary>The resource id of the image shown beside the title.</summary>
        public string ReportImageId { get; set; }

        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string Text { get; set; }
    }
}
