/*
 * View models for a titled single-choice list whose items raise Selected change notifications, so
 * a bound view can mark the picked entry.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Common
{
  using System.Collections.Generic;
  using Ralsanex.Mvvm;

  public class PickerChoiceItemViewModel : BaseViewModel
  {
    /// <summary>
    /// The property name passed to change notification when Selected changes.
    /// </summary>
    public static readonly string PropertySelected = "Selected";
    private bool _selected;

    /// <summary>
    /// Uses an empty image path when none is given.
    /// </summary>
    public PickerChoiceItemViewModel(string name, bool selected)
      : this(name, selected, string.Empty)
    {
    }

    public PickerChoiceItemViewModel(string name, bool selected, string image)
    {
      Name = name;
      Selected = selected;
      Image = image;
    }

    public string Name { get; private set; }
    
    public string Image { get; set; }

    public bool Selected
    {
      get
      {
        return _selected;
      }
      set
      {
        ChangeProperty(PropertySelected, value, ref _selected);
      }
    }
  }

  public class PickerChoiceViewModel : BaseViewModel
  {
    public string Title { get; private set; }

    public List<PickerChoiceItemViewModel> Choices { get; private set; }

    public PickerChoiceViewModel(string title, List<PickerChoiceItemViewModel> choices)
    {
      Title = title;
      Choices = choices;
    }

    /// <summary>
    /// Matches on Name: every item with that name is selected and all others are cleared, so an
    /// unknown name leaves nothing selected.
    /// </summary>
    public void ChangeSelection(string selectedName)
    {
      foreach (var item in Choices)
      {
        item.Selected = item.Name == selectedName;
      }
    }
  }
}
