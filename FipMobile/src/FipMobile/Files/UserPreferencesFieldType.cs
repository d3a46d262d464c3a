/*
 * Kinds of rows a user preferences page can show, from headers and labels to links, commands,
 * buttons and input fields.
 */
namespace FipMobile.Files.UserPrefs
{
    public enum UserPreferencesFieldType
    {
        Header,
        HeaderLabel,
        Label,
        DoubleLabel,
        DoubleLabelCommand,
        DoubleLabelCommandPhone,
        DoubleLabelCommandVersion,
        DoubleLabelUri,
        Uri,
        Command,
        Button,
        Entry,
        ListView,
        Picker,
        PickerWithNote,
        Switch
    }
}
