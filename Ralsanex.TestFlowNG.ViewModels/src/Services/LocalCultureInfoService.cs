/*
 * Returns the name of the current UI culture in lower case, so a culture named "fr-CA" comes back
 * as "fr-ca".
 */
using System.Globalization;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;

namespace Ralsanex.TestFlowNG.ViewModels.Services
{
    public class LocalCultureInfoService
    {
        public string GetCultureName()
        {
            return CultureInfo.CurrentUICulture.Name.ToLower();
        }
    }

}
