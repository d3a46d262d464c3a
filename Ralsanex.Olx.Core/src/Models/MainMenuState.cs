/*
 * Holds the main menu's visibility and level. Each setter goes through
 * NotifierObject.ChangeProperty with the property name, so bound listeners are notified when the
 * value changes.
 */
namespace Ralsanex.Olx.Core.Models
{
    public class MainMenuState : NotifierObject
    {
        private bool visible;
        private MainMenuLevel level;

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.ChangeProperty(value, ref this.visible, nameof(this.Visible));
            }
        }
        public MainMenuLevel Level
        {
            get
            {
                return this.level;
            }
            set
            {
                this.ChangeProperty(value, ref this.level, nameof(this.Level));
            }
        }
    }
}
