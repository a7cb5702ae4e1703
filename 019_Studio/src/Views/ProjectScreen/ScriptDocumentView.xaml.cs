using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CodeContractor;
using EvvivioUI;
using ReactiveUI;
using Studio.Controls;
using Studio.Converters.Json;
using Studio.Extensions;
using Studio.Input.TypedCondition;
using Studio.Localization;
using Studio.Project;
using Studio.Project.Serialization;
using Studio.ProjectItems;
using Studio.Services;
using Studio.Settings;
using Studio.Solution;
using Studio.Solution.Controls;
using Studio.Solution.ProjectItems;
using Studio.Solution.ProjectItems.Activities;
using Studio.Utils;
using Studio.ViewModels;
using Studio.ViewModels.Document;
using Studio.ViewModels.ProjectScreen;
using TextMateSharp.Grammars;

namespace Studio.Views.ProjectScreen;

public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
  /// <summary>
  /// Visible to the whole assembly, so other code can use the same key; changing the string breaks
  /// anything that compares against this text.
  /// </summary>
  internal const string StepDragFormat = "StepDragFormat";
  /// <summary>
  /// Holds the enum's default value until something assigns it.
  /// </summary>
  private StringsDisplayMode _stringsDisplayModeLastValue;

  public ScriptDocumentView()
  {
    // Loads the XAML layout; named controls are not available before this runs.
    InitializeComponent();
  }
}
