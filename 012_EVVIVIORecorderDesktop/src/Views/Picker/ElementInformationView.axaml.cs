/*
 * Shows a name for the last enabled node of the view model's XPath settings in a text block while
 * the view is active, recomputing it when the settings object is replaced or any of its properties
 * change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using BR.XPath;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Binding;
using ReactiveUI;

namespace EVVIVIO.Recorder.Desktop.Views.Picker;

public partial class ElementInformationView : ReactiveUserControl<ElementInformationViewModel>
{
	public ElementInformationView()
	{
		InitializeComponent();
		this.WhenActivated(d =>
		{
			// Replay(1) with RefCount shares one subscription, so the second subscriber below
			// receives the current settings at once.
			var whenXPathSettingsUpdated = this.WhenAnyValue(v => v.ViewModel.XPathSettings)
				.WhereNotNull()
				.Replay(1)
				.RefCount();

			// Switch drops notifications from replaced settings objects, and Merge adds each new
			// object so replacement also refreshes the name.
			whenXPathSettingsUpdated.Select(x => x.WhenAnyPropertyChanged())
				.Switch()
				.Merge(whenXPathSettingsUpdated)
				.WhereNotNull()
				.Select(GetElementName)
				.BindTo(this, view => view.nameTextBlock.Text)
				.DisposeWith(d);
		});
	}
	
	private static string GetElementName(XPathSettings xPathSettings)
	{
		var node = xPathSettings.Nodes.LastOrDefault(n => n.IsEnabled);
		if (node == null)
		{
			return String.Empty;
		}

		// Prefers the Name attribute, then AutomationId, then the node name; a node with only
		// AutomationId "ok" shows "ok".
		var name = node.Attributes.FirstOrDefault(a => a.Name == "Name")?.Value
		           ?? node.Attributes.FirstOrDefault(a => a.Name == "AutomationId")?.Value
		           ?? node.Name;

		return name;
	}
}
