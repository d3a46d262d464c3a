/*
 * Holds support contact strings as settable properties, grouped by region into titles, toll-free
 * and local phone numbers and email entries, with no logic or validation.
 */
namespace Ralsanex.TestFlowNGMobile.App.Model
{
    public class TechSupportModel
    {
        /// <summary>
        /// Each value is an independent string; nothing checks its format or fills a default, so an
        /// unset property is null.
        /// </summary>
        public string DorlerexAmericas { get; set; }
        public string DorlerexTechSupport { get; set; }
        public string DorlerexInternationalTechSupport_Title { get; set; }
        /// <summary>
        /// Region labels such as CanadaUSA and International pair with the Phone_ fields named
        /// after them.
        /// </summary>
        public string CanadaUSA { get; set; }
        public string Phone_CanadaUSA { get; set; }
        public string International { get; set; }
        public string Phone_International { get; set; }
        public string APhoneTollFree { get; set; }
        public string EPhoneTollFree { get; set; }
        public string CPhoneTollFree { get; set; }
        public string PhoneLocal { get; set; }
        /// <summary>
        /// Email is a separate property from the region-specific email properties that follow.
        /// </summary>
        public string Email { get; set; }
        public string AmericasPhoneTollFree { get; set; }
        public string AmericasPhoneLocal { get; set; }
        public string AmericaEmail { get; set; }
        public string DorlerexEurope { get; set; }
        public string EuropePhoneTollFree { get; set; }
        public string EuropePhoneLocal { get; set; }
        public string EuropeEmail { get; set; }
        public string DorlerexAsiaPacific { get; set; }
        public string Phone { get; set; }
        public string AsiaPhone { get; set; }
        public string AsiaEmail { get; set; }
        public string DorlerexChina { get; set; }
        public string ChinaPhoneTollFree { get; set; }
        public string ChinaPhoneLocal { get; set; }
        public string ChinaEmail { get; set; }
    }
}
