/*
 * Declares part of the Avalonia view for ScriptDocumentViewModel: a format-name constant and a
 * field that keeps a StringsDisplayMode value.
 */
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Controls;
using Studio.Extensions;
using Studio.Localization;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
  /// <summary>
  /// Being internal and const, this name can be used anywhere in the assembly.
  /// </summary>
  internal const string StepDragFormat = "StepDragFormat";
  /// <summary>
  /// Holds the enum's default value until assigned.
  /// </summary>
  private StringsDisplayMode _stringsDisplayModeLastValue;
}
