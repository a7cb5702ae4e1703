/*
 * Adds new contacts to the main window's list and asks the user to confirm clearing history or
 * removing a contact. A local task import goes from the file dialog through validation to
 * ContactService, then prepares the project (unpacking archives, migrating, loading packages,
 * copying parameters) before building the contact and chat view models. The contact list and the
 * chat list are kept index-aligned, and the unread message service is bound to each new pair. The
 * dialog helpers build message box arguments and return the button the user pressed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using BR.Logic.Savers;
using DynamicData;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;
using Runner.Core.Extensions;
using Runner.Core.MessageBox;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;
using EvvivioMessageBoxArgs = Runner.Core.MessageBox.MessageBoxArgs;
using EvvivioMessageBoxArgsWithOption = Runner.Core.MessageBox.MessageBoxArgsWithOption;
using Resources = Runner.Core.Localization.Resources;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    // try to create a connection with created master space
    private async Task AddNewMasterConnectionContactAsync()
    {
        // The interaction is handled with a null input; a null result means the window produced no
        // connection, so no contact is added.
        var result = await ShowMasterConnectionWindowInteraction.Handle(null!);
        if (result is not null)
            await AddNewMasterConnectionContactAsync(result);
    }

    private async Task AddNewLocalTaskContactAsync()
    {
        var filters = new OpenFileDialogFilter()
        {
            FilterName = "Projects"
        };

        // Only files with the project extensions are offered in the dialog.
        filters.Extensions.Add(PathBuilder.EvvivioProjectExtensions);

        var args = new FileDialogArgs
        {
            FileName = string.Empty,
            FileType = DialogArgsFileType.EvvivioProject,
        };
        args.Filters.Add(filters);

        var result = await ShowFileDialogInteraction.Handle(args);

        if (string.IsNullOrWhiteSpace(result))
        {
            // user close dialog
            return;
        }

        // An invalid path, or a project already in the list, ends the import before any contact is created.
        if (!await ValidatePath(result) || !await FilenameValidate(result))
            return;

        await AddNewLocalTaskContactAsync(result);
    }

    private async Task AddNewLocalTaskContactAsync(string projectPath)
    {
        try
        {
            // ContactService receives the chosen path together with the contacts currently listed.
            var newContact = await ContactService.AddNewLocalTaskContactAsync(projectPath, Contacts.Select(x => x.Contact).ToList());

            try
            {
                var workingProjectPath = projectPath;
                // A .zip archive is unpacked to a temporary path, and the later preparation steps
                // use that path; projectPath itself still goes to ContactService.
                if (_fileSystem.Path.GetExtension(projectPath) == ".zip")
                    workingProjectPath = UnzipExtension.UnzipProjectAndGetTempPath(_fileSystem, projectPath);

                await MigrateProjectAsync(workingProjectPath, null);

                Exception? readException = null;
                // ReadProject reports a failure through readException, so packages are loaded only
                // when no error was set and a project was returned.
                var project = new FileSaver(workingProjectPath).ReadProject(ref readException);
                if (readException == null && project != null)
                    await _rpaPackageManager.LoadPackagesAsync(project, CancellationToken.None);

                // With no parameter service, the parameter copy is skipped. Otherwise parameters
                // read from the working project are saved under the new contact's path.
                if (_parameterService != null)
                {
                    var parameters = await _parameterService.ReadParametrsFromProjectAsync(workingProjectPath);
                    await _parameterService.SaveParametersAsync(newContact.Paths?.ContactPath, parameters, null, false);
                }
            }
            catch (Exception prepareException)
            {
                // The contact already exists on disk, so it is still added to the list below.
                RunnerLogger.Error(prepareException.Message);
            }

            var contactViewModel = new LocalTaskContactViewModel(newContact)
            {
                ContactIcon = IconHelper.GenerateThumbnailIcon(newContact.DisplayStyle)
            };
            contactViewModel.SetCommands(RemoveContactReactiveCommand, EditContactReactiveCommand,
                ClearChatHistoryReactiveCommand, OpenHistoryFolderReactiveCommand, MoveContactWithPriorityReactiveCommand);

            // The same index is used for _contactList and _chatViewModels so that a contact and
            // its chat stay at matching positions.
            var index = GetContactInsertIndex(contactViewModel);
            _contactList.Insert(index, contactViewModel);

            var chatViewModel = new ChatViewModel(newContact.Guid, LoadPartialHistoryReactiveCommand);
            _chatViewModels.Insert(index, chatViewModel);

            // The contact and its chat are bound together so that unread counts can be tracked for
            // the pair.
            _unreadMessageService.SetBind(new object[] { contactViewModel, chatViewModel });

            // When this is the only contact in the list, it is selected so the window has an
            // active contact.
            if (_contactList.Count == 1)
                SelectedContactViewModel = _contactList.Items.FirstOrDefault();
        }
        catch (Exception ex)
        {
            // A failure in ContactService or in building the view models lands here: it is logged
            // and nothing is inserted.
            RunnerLogger.Error(Resources.MainWindowViewModel_AddNewMasterConnectionContactAsync_ErrorMessage);
            RunnerLogger.Error(ex.Message);
        }
    }

    private async Task ClearContactHistoryReactiveCommandExecuteAsync(string contactDisplayName)
    {
        // An empty display name shows no dialog and clears nothing.
        if (!string.IsNullOrEmpty(contactDisplayName))
        {
            var message = string.Format(Resources.MainWindowViewModel_ClearHistory_Message, contactDisplayName);
            var messageBoxArgs = new EvvivioMessageBoxArgs
            {
                Message = message,
                Header = Resources.MainWindowViewModel_ClearHistory_Header,
                Buttons = MessageBoxButtons.YesNo,
                MessageBoxImage = SelectedContactViewModel.ContactIcon
            };

            var dialogResult = await ShowMessageBoxInteraction.Handle(messageBoxArgs);

            // History is cleared only on Yes, then chat history and launches are reloaded so the
            // view matches the cleared state.
            if (dialogResult.Equals(DialogResult.Yes))
            {
                await _messagesManager.ClearHistoryAsync(ActiveChatViewModel, SelectedContactViewModel.Contact);
                await LoadChatHistoryAndLaunchesAsync();
            }
        }
    }

    /// <summary>
    /// string.Format places contactDisplayName into the message's placeholder, and the task returns
    /// whichever button the user chose.
    /// </summary>
    private async Task<DialogResult> RunRemoveContactInteractionAsync(string message, string contactDisplayName, byte[] image)
    {
        var messageBoxArgs = new EvvivioMessageBoxArgs
        {
            Message = string.Format(message, contactDisplayName),
            Header = Resources.MainWindowViewModel_RemoveContact_Header,
            Buttons = MessageBoxButtons.YesNo,
            MessageBoxImage = image
        };

        return await ShowMessageBoxInteraction.Handle(messageBoxArgs);
    }

    /// <summary>
    /// Same confirmation as above, with an extra option labelled by optionHeader, shown through the
    /// checkbox message box interaction.
    /// </summary>
    private async Task<DialogResult> RunRemoveContactWithOptionInteractionAsync(string message, string contactDisplayName,
        byte[] image, string optionHeader)
    {
        var messageBoxArgs = new EvvivioMessageBoxArgsWithOption
        {
            Message = string.Format(message, contactDisplayName),
            Header = Resources.MainWindowViewModel_RemoveContact_Header,
            Buttons = MessageBoxButtons.YesNo,
            MessageBoxImage = image,
            OptionHeader = optionHeader
        };

        return await ShowMessageBoxWithCheckboxInteraction.Handle(messageBoxArgs);
    }
}
