/*
 * Carries the input for generating one custom identifier type, exposed through
 * IIdentifierGeneratorInput: a name, From and To strings, a separator, and an object id.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    /// <summary>
    /// CustomIdentifierTypeModel class which is used to create a new Identifier from CreateIdentifiers UI.
    /// </summary>
    public class CustomIdentifierTypeModel : BaseViewModel, IIdentifierGeneratorInput
    {
        public Guid UniqueObjectId { get; set; }

        public string Name { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Separator { get; set; }

        public CustomIdentifierTypeModel(string name, string from, string to, string separator, Guid uniqueObjectId)
        {
            Name = name;
            From = from;
            To = to;
            Separator = separator;
            UniqueObjectId = uniqueObjectId;
        }

        /// <summary>
        /// Defaults every string to empty rather than null and the id to Guid.Empty, so a model
        /// built this way has no null property.
        /// </summary>
        public CustomIdentifierTypeModel() : this(string.Empty, string.Empty, string.Empty, string.Empty, Guid.Empty) { }
    }
}
