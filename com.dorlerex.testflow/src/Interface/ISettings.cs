/*
 * Declares read-write app settings: two upload options, user name, server, and EULA and
 * template-copy flags.
 */
namespace Ralsanex.TestFlowNGMobile.App.Interface
{
    public interface ISettings
    {
        bool UploadOnlyOverWifi { get; set; }

        bool RetainUploaded { get; set; }

        string UserName { get; set; }

        string Server { get; set; }

        bool EulaApproved { get; set; }

        bool TemplatesCopied { get; set; }
    }
}
