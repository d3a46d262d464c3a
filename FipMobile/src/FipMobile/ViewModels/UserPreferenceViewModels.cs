/*
 * View models for a preferences screen, where sections hold lists of fields and each field carries
 * display text and color plus a bindable value. The generic field keeps its construction value as
 * the factory value, and RestoreToFactoryValue puts it back unless resetting is turned off. The
 * abstract screen view model owns the list of sections, which CreateSections empties in the base
 * class.
 */
using System;
using System.Collections.Generic;
using FipMobile.Files.UserPrefs;
using Ralsanex.Fip.Models.UserPreferences;
using Xamarin.Forms;

namespace FipMobile.ViewModels
{
    public abstract class UserPreferencesFieldViewModel : BindableObject
    {
        /// <summary>
        /// Attached bindable property that defaults to null and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.CreateAttached("Data", typeof(object), typeof(UserPreferencesFieldViewModel), null, BindingMode.TwoWay);

        /// <summary>
        /// Fields are enabled unless set otherwise.
        /// </summary>
        private bool enable = true;
        public abstract void RestoreToFactoryValue();

        protected UserPreferencesFieldViewModel()
        {
            TextColor = Color.Default;
        }

        /// <summary>
        /// Plain auto-properties such as this one raise no change notification. NotifyChanged lets
        /// code in the assembly raise one by name after setting them.
        /// </summary>
        public Color TextColor
        { get; set; }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public string SecondText
        { get; set; }

        public string NoteText { get; set;}

        public bool NoteVisible { get; set; }

        public string Text
        { get; set; }

        public bool IsEnable
        {
            get { return enable; }
            set { enable = value; }
        }

        /// <summary>
        /// Exposes the protected OnPropertyChanged to code in this assembly.
        /// </summary>
        internal void NotifyChanged(string name)
        {
            OnPropertyChanged(name);
        }

        public UserPreferencesFieldType Type { get; set; }
    }

    public class UserPreferencesFieldViewModel<T> : UserPreferencesFieldViewModel
    {
        public readonly T FactoryValue;
        /// <summary>
        /// As a static field of a generic class, there is one such property for each type argument,
        /// and its default value is default(T).
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.CreateAttached("Value", typeof(T),
            typeof (UserPreferencesFieldViewModel<T>), default(T), BindingMode.TwoWay);

        private bool canResetValue = true;

        /// <summary>
        /// The constructor value becomes both the factory value and the current value.
        /// </summary>
        public UserPreferencesFieldViewModel(T defaultValue)
        {
            FactoryValue = defaultValue;
            Value = defaultValue;
        }

        public bool CanResetValue
        {
            get { return canResetValue; }
            set { canResetValue = value; }
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// With CanResetValue false, the current value is kept.
        /// </summary>
        public override void RestoreToFactoryValue()
        {
            if (CanResetValue)
                Value = FactoryValue;
        }
    }

    public class UserPreferencesSectionViewModel
    {
        public readonly UserPreferencesModel Model;
        public bool Resetting;

        /// <summary>
        /// Starts with no name and an empty field list.
        /// </summary>
        public UserPreferencesSectionViewModel(UserPreferencesModel model)
        {
            Model = model;
            Resetting = false;
            Name = null;
            Fields = new List<UserPreferencesFieldViewModel>();
        }

        public string Name
        { get; set; }

        public List<UserPreferencesFieldViewModel> Fields
        { get; set; }
    }

    public abstract class UserPreferencesViewModel
    {
        protected readonly UserPreferencesModel Model;
        public readonly List<UserPreferencesSectionViewModel> Sections;

        protected UserPreferencesViewModel(UserPreferencesModel userPreferencesModel)
        {
            Model = userPreferencesModel;
            Sections = new List<UserPreferencesSectionViewModel>();
        }

        public virtual bool IsSmallScreenWidth => false;

        /// <summary>
        /// The base only empties Sections, so calling it again discards any sections added before.
        /// </summary>
        public virtual void CreateSections()
        {
            Sections.Clear();
        }
    }
}
