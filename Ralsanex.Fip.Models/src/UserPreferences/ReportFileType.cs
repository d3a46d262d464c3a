namespace Ralsanex.Fip.Models.UserPreferences
{
	/// <summary>
	/// Unknown is the default zero value, so it stands for an unset file type.
	/// </summary>
	public enum ReportFileType
	{
		Unknown,
		PDF,
		XML,
		MHTML,
		HTML
	}
}
