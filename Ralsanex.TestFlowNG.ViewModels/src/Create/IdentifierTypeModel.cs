/*
 * Row model for the identifier list in AddIdentifierViewModel. It is built from a
 * CustomIdentifierTypeModel whose name, range, separator and id are passed to the base
 * constructor. The Is* flags mark the kind of row (identifier, add row, preview header or preview
 * item) and are set by whoever creates the row. Only SeparatorText goes through ChangeProperty;
 * the flags and commands are plain properties with no change notification, so they have to be set
 * before the row is shown. The string constants hold the property names.
 */
using System.Windows.Input;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class IdentifierTypeModel : CustomIdentifierTypeModel
    {

        public static readonly string PropertyIdentifierTypeText = "IdentifierTypeText";
        public static readonly string PropertyIdentifierDetailText = "IdentifierDetailText";
        public static readonly string PropertySeparatorText = "SeparatorText";
        public static readonly string PropertyIsSeparator = "IsSeparator";
        public static readonly string PropertyIsDisclosure = "IsDisclosure";
        public static readonly string PropertyIsAddIdentifier = "IsAddIdentifier";
        public static readonly string PropertyIsPreviewIdentifier = "IsPreviewIdentifier";
        public static readonly string PropertyIsPreviewIdentifierItem = "IsPreviewIdentifierItem";
        public static readonly string PropertyIsIdentifier = "IsIdentifier";
        public static readonly string PropertyIsAddIdentifierEnabled = "IsAddIdentifierEnabled";

        public static readonly string PropertyRemoveIdentifierCommand = "RemoveIdentifierCommand";
        public static readonly string PropertyAddIdentifierCommand = "AddIdentifierCommand";

        public string IdentifierTypeText => Name;

        /// <summary>
        /// Returns an empty string unless both From and To are set; otherwise both are formatted
        /// into the IDENTIFIER_DETAIL_TEXT resource.
        /// </summary>
        public string IdentifierDetailText
        {
            get
            {
                if (string.IsNullOrEmpty(From) || string.IsNullOrEmpty(To))
                {
                    return string.Empty;
                }
                return string.Format(ResourceTestFlowMobile.IDENTIFIER_DETAIL_TEXT, From, To);
            }
        }

        /// <summary>
        /// Backing field handed to ChangeProperty.
        /// </summary>
        private string separatorText = string.Empty;
        public string SeparatorText
        {
            // The base Separator holds the real value. The getter copies it into separatorText so
            // that the field handed to ChangeProperty matches it.
            get
            {
                separatorText = Separator;
                return Separator;
            }
            set
            {
                // Separator is written before ChangeProperty runs, so any listener notified there,
                // such as IdentifierType_PropertyChanged, reads the new value.
                Separator = value;
                this.ChangeProperty(PropertySeparatorText, value, ref separatorText);
            }
        }
        public bool IsDisclosure { get; set; }
        public bool IsSeparator { get; set; }
        public bool IsAddIdentifier { get; set; }
        public bool IsAddIdentifierEnabled { get; set; }
        public bool IsPreviewIdentifier { get; set; }
        public bool IsPreviewIdentifierItem { get; set; }

        public bool IsIdentifier { get; set; }

        public ICommand RemoveIdentifierCommand { get; set; }
        public ICommand AddIdentifierCommand { get; set; }
        public ICommand PreviewIdentifierCommand { get; set; }

        public IdentifierTypeModel(CustomIdentifierTypeModel identifierTypeModel) : base(identifierTypeModel.Name, identifierTypeModel.From, identifierTypeModel.To, identifierTypeModel.Separator, identifierTypeModel.UniqueObjectId)
        {
        }
    }
}
