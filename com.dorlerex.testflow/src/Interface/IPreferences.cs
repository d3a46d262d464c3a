namespace Ralsanex.TestFlowNGMobile.App.Interface
{
    /// <summary>
    /// Values kept between runs, each under a scope and a key.
    /// </summary>
    public interface IPreferences
    {
        bool Read(string scope, string key, bool defaultValue);

        string Read(string scope, string key, string defaultValue);

        void Write(string scope, string key, bool value);

        void Write(string scope, string key, string value);
    }
}
