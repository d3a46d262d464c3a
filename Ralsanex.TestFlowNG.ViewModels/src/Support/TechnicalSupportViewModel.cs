/*
 * Backs the technical support contact page. Region labels, phone numbers and email addresses all
 * come from mobile resource strings. The constructor turns the numbers and addresses into
 * phone-call, email and web-page commands from the CommandFactory. Each command is built from the
 * matching region property, e.g. MakeETollPhoneCall from EuropePhoneTollFree. Targets are read
 * once at construction, whereas the label properties read the resources on every access.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class TechnicalSupportViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed at construction, unlike the other text properties, which read their resource on
        /// each get.
        /// </summary>
        private readonly string pageTitle;

        public ICommand MakeATollPhoneCall { get; private set; }
        public ICommand MakeALocalPhoneCall { get; private set; }
        public ICommand MakeAWriteEmail { get; private set; }

        public ICommand MakeETollPhoneCall { get; private set; }
        public ICommand MakeELocalPhoneCall { get; private set; }
        public ICommand MakeEWriteEmail { get; private set; }

        public ICommand MakeASIATollPhoneCall { get; private set; }
        public ICommand MakeASIAWriteEmail { get; private set; }

        public ICommand DisplayTechSupportWebPage { get; private set; }

        public ICommand MakeCTollPhoneCall { get; private set; }
        public ICommand MakeCLocalPhoneCall { get; private set; }
        public ICommand MakeCWriteEmail { get; private set; }

        /// <summary>
        /// Same address as InternationalTechSupportViewModel's source URL; it is handed to the
        /// web-page command in the constructor.
        /// </summary>
        private static readonly string urlAddress = "http://www.techsupport.example/en/contact/technical-support";

        public TechnicalSupportViewModel(CommandFactory commandFactory)
        {
            pageTitle = ResourceTestFlowMobile.DORLEREX_TECHNICAL_SUPPORT_TITLE;

            // Each region gets toll-free, local and email commands from its own properties; the
            // strings are passed to the factory now, so each command keeps the value read at this
            // point.
            MakeATollPhoneCall = commandFactory.GetPhonCallCommand(AmericasPhoneTollFree);
            MakeALocalPhoneCall = commandFactory.GetPhonCallCommand(AmericasPhoneLocal);
            MakeAWriteEmail = commandFactory.GetWriteEmailCommand(AmericaEmail);

            MakeETollPhoneCall = commandFactory.GetPhonCallCommand(EuropePhoneTollFree);
            MakeELocalPhoneCall = commandFactory.GetPhonCallCommand(EuropePhoneLocal);
            MakeEWriteEmail = commandFactory.GetWriteEmailCommand(EuropeEmail);

            // This region has one phone number, so only a toll-free-named command and an email
            // command are built for it.
            MakeASIATollPhoneCall = commandFactory.GetPhonCallCommand(AsiaPhone);
            MakeASIAWriteEmail = commandFactory.GetWriteEmailCommand(AsiaEmail);

            MakeCTollPhoneCall = commandFactory.GetPhonCallCommand(ChinaPhoneTollFree);
            MakeCLocalPhoneCall = commandFactory.GetPhonCallCommand(ChinaPhoneLocal);
            MakeCWriteEmail = commandFactory.GetWriteEmailCommand(ChinaEmail);

            // The web-page command is the only one not built from a region property.
            DisplayTechSupportWebPage = commandFactory.GetOpenWebPageCommand(urlAddress);
        }

        public string PageTitle
        {
            get { return pageTitle; }
        }

        /// <summary>
        /// Label properties from here on are for display; the ones feeding commands are the region
        /// phone and email properties further down.
        /// </summary>
        public string DorlerexAmericas
        {
            get { return ResourceTestFlowMobile.DORLEREX_EXFOAMERICAS; }
        }

        public string APhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_EXFOAMERICASTOLLFREE; }
        }

        public string EPhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_DORLEREX_EUROPE_TOLL_FREE; }
        }

        public string CPhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_DORLEREX_CHINA_TOLL_FREE; }
        }

        /// <summary>
        /// PhoneLocal, Email and Phone are not used by any command in this class; they only supply
        /// shared label text.
        /// </summary>
        public string PhoneLocal
        {
            get { return ResourceTestFlowMobile.TECHNICALSUPPORT_PHONE_LOCAL; }
        }

        public string Email
        {
            get { return ResourceTestFlowMobile.DORLEREX_EMAIL; }
        }

        /// <summary>
        /// Changing the resource behind this or any other command-feeding property affects only
        /// instances constructed afterwards, since the constructor reads it once.
        /// </summary>
        public string AmericasPhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_AMERICAS_TOLL_FREE; }
        }

        public string AmericasPhoneLocal
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_AMERICAS; }
        }

        public string AmericaEmail
        {
            get { return ResourceTestFlowMobile.DORLEREX_EMAIL_SUPPORTEXFOCOM; }
        }

        public string DorlerexEurope
        {
            get { return ResourceTestFlowMobile.DORLEREX_DORLEREX_EUROPE; }
        }

        public string EuropePhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_EUROPE_TOLL_FREE; }
        }

        public string EuropePhoneLocal
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_EUROPE; }
        }

        public string EuropeEmail
        {
            get { return ResourceTestFlowMobile.DORLEREX_EMAIL_SUPPORTEUROPEEXFOCOM; }
        }

        public string DorlerexAsiaPacific
        {
            get { return ResourceTestFlowMobile.DORLEREX_DORLEREX_ASIA_PECIFIC; }
        }

        public string Phone
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE; }
        }

        public string AsiaPhone
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_ASIA_PACIFIC; }
        }

        public string AsiaEmail
        {
            get { return ResourceTestFlowMobile.DORLEREX_EMAIL_SUPPORTASIAEXFOCOM; }
        }

        public string DorlerexChina
        {
            get { return ResourceTestFlowMobile.DORLEREX_DORLEREX_CHINA; }
        }

        public string ChinaPhoneTollFree
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_CHINA_TOLL_FREE; }
        }

        public string ChinaPhoneLocal
        {
            get { return ResourceTestFlowMobile.DORLEREX_PHONE_DORLEREX_CHINA; }
        }

        public string ChinaEmail
        {
            get { return ResourceTestFlowMobile.DORLEREX_EMAIL_SUPPORTCHINAEXFOCOM; }
        }

        /// <summary>
        /// Uses the same resource as InternationalTechSupportViewModel's PageTitle, not this page's
        /// own title resource.
        /// </summary>
        public string DorlerexTechSupport
        {
            get { return ResourceTestFlowMobile.DORLEREX_TECHNICAL_SUPPORT; }
        }

        public string CanadaUSA
        {
            get { return ResourceTestFlowMobile.CANADA_USA; }
        }

        public string International
        {
            get { return ResourceTestFlowMobile.GENERAL_INTERNATIONAL; }
        }
    }
}
