/*
 * Declares typed reads and writes of fields grouped under a preference name; reads take a default
 * value, and SaveSettings saves them.
 */
namespace Ralsanex.Fip.Models.UserPreferences
{
	public interface IPreferencesRepository
	{
		T ReadPreference<T>(string preferenceName, string fieldName, T defaultValue);
		void WritePreference<T>(string preferenceName, string fieldName, T value);
		void SaveSettings();
	}
}
