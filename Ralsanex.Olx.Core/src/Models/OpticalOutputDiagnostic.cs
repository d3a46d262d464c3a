/*
 * Holds the state of an optical output diagnostic view: the current page, a connector type, and a
 * minimum and a maximum length. Each value is kept in a backing field and set through the
 * inherited ChangeProperty with the property's name, so listeners can watch it.
 */
namespace Ralsanex.Olx.Core.Models
{
    public class OpticalOutputDiagnostic : NotifierObject
    {

        private OpticalOutputDiagnosticPage currentPage;
        private string connectorType;
        private int minimumLength;
        private int maximumLength;

        public OpticalOutputDiagnosticPage CurrentPage
        {
            get { return this.currentPage; }
            // The names are string literals, so renaming a property also means changing its text
            // here to match.
            set { this.ChangeProperty(value, ref this.currentPage, "CurrentPage"); }
        }

        public string ConnectorType
        {
            get { return this.connectorType; }
            set { this.ChangeProperty(value, ref this.connectorType, "ConnectorType"); }
        }

        public int MinimumLength
        {
            get { return this.minimumLength; }
            set { this.ChangeProperty(value, ref this.minimumLength, "MinimumLength"); }
        }


        public int MaximumLength
        {
            get { return this.maximumLength; }
            set { this.ChangeProperty(value, ref this.maximumLength, "MaximumLength"); }
        }

    }
}
