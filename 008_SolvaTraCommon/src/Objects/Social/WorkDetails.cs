/*
 * One job entry for a person. Company, title and period are fixed at construction; the link and
 * summary are optional and can be set later.
 */
namespace SolvaTra.Common.Objects.Social
{
    public sealed class WorkDetails
    {
        public WorkDetails(string company, string title, string period)
        {
            Company = company;
            Title = title;
            Period = period;
        }

        public string Company { get; private set; }

        public string Title { get; private set; }

        public string Period { get; private set; }

        public string CompanyLink { get; set; }

        public string Summary { get; set; }
    }
}
