/*
 * Describes a named setting through its list of choice texts, the chosen text and a Save action.
 * Only SelectedChoice goes through ChangeProperty; the other properties are plain auto-properties.
 */
using System.Collections.Generic;

namespace Ralsanex.Olx.Core.Models
{
    public class SelectableValue : NotifierObject
    {
        /* 
         * Fields
         */
        private string selectedChoice;





        /* 
         * Properties
         */
        public string Name { get; set; }

        public List<string> choicesList { get; set; }

        public string SelectedChoice
        {
            get => this.selectedChoice;
            set => this.ChangeProperty(value, ref this.selectedChoice, nameof(this.SelectedChoice));
        }

        public System.Action Save { get; set; }
    }
}
