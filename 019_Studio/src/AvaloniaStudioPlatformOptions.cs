/*
 * Fixed answers to the IStudioPlatformOptions capability questions for the Avalonia build: only
 * the recorder feature and getting project info before uploading are switched on.
 */
using Studio.Core;
using Studio.Extensions;
using Avalonia.Input;

namespace Studio;

internal sealed class AvaloniaStudioPlatformOptions : IStudioPlatformOptions
{
	public bool ResetSelectedStepsOnNavigation => false;
	public bool SupportsAllExtensions => false;
	public bool SupportsGitFeature => false;
	public bool SupportsProfilerFeature => false;
	public bool SupportsRecorderFeature => true;
	public bool SupportsOldRecorderFeature => false;
	public bool SupportsScrapingDataMasterFeature => false;
	public bool NonModalEditorWindows => false;
	public bool ForceGettingProjectInfoBeforeUploading => true;
}
