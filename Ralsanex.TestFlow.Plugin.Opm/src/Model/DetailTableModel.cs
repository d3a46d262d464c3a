/*
 * Holds the text of three table columns, puts a placeholder in place of missing values, and blanks
 * out any column that is switched to hidden.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class DetailTableModel
    {
        /// <summary>
        /// Stored in place of any null or empty value passed to a column setter.
        /// </summary>
        private const string VALUE_WHEN_NULL = "---";

        private string column0Value;
        private string column1Value;
        private string column2Value;

        public bool IsColumn0ValueVisible { get; set; } = true;

        public bool IsColumn1ValueVisible { get; set; } = true;

        public bool IsColumn2ValueVisible { get; set; } = true;

        /// <summary>
        /// Has no matching value property and starts false, unlike the other three flags.
        /// </summary>
        public bool IsColumn3ValueVisible { get; set; }

        /// <summary>
        /// Hiding a column only changes what the getter returns, and the stored text is kept.
        /// Example: after setting "", a read gives "---"; with IsColumn0ValueVisible false it gives
        /// "", and "---" again once the column is shown.
        /// </summary>
        public string Column0Value
        {
            get
            {
                if (!IsColumn0ValueVisible) return string.Empty;
                return column0Value;
            }
            set => column0Value = string.IsNullOrEmpty(value) ? VALUE_WHEN_NULL : value;
        }

        public string Column1Value
        {
            get
            {
                if (!IsColumn1ValueVisible) return string.Empty;
                return column1Value;
            }
            set => column1Value = string.IsNullOrEmpty(value) ? VALUE_WHEN_NULL : value;
        }

        public string Column2Value
        {
            get
            {
                if (!IsColumn2ValueVisible) return string.Empty;
                return column2Value;
            }
            set => column2Value = string.IsNullOrEmpty(value) ? VALUE_WHEN_NULL : value;
        }
    }
}
