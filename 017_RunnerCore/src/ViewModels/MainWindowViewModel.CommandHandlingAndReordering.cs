/*
 * Runs chat commands and keeps the main window's contact list in priority order. A command is
 * built from its arguments and the search service gets the current chats and contacts. A task with
 * parameters may first open its parameter window, or, if its parameters are invalid, send a
 * message and hide the commands panel instead of running. Other helpers hide the panel for task,
 * connection and impact selections, and drop waiting master task impact contacts that are not tied
 * to the establishing master connection. A contact is moved to its priority slot, the selection is
 * kept by guid, and the view gets the new index.
 */
using ReactiveUI;
using Runner.Core.Contacts;
using Runner.Core.Converters;
using Runner.Core.Localization;
using Runner.Core.Managers;
using Runner.Core.Models;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.Statuses;
using Runner.Core.Util;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Reactive.Threading.Tasks;
using Runner.Core.Services;
using Splat;
using DynamicData.Binding;
using DynamicData;
using DynamicData.Aggregation;
using Runner.Core.Arguments;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Runner.Core.Models.Parameters;
using System.Collections.Concurrent;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    private async Task HandleCommandAsync(IChatCommandArgs chatCommandArgs)
    {
        var actionCommand = CommandExecutionService.InitializeChatActionCommand(chatCommandArgs);

        CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);

        // The event subscription lasts until the method returns, so it covers parameter loading
        // and execution.
        using var subscription = SubscribeToCommandEvent(actionCommand);

        // Matched by exact path; when no contact matches this is null, and the parameter branch is
        // skipped.
        var contactViewModel = Contacts.FirstOrDefault(x => string.Equals(x.Contact.Paths.Path, chatCommandArgs.ContactPath));

        var isExecuteAfterParametersShow = true;
        // A startup parameter set opens the properties window, and once that command completes the
        // command still runs if CanRunCommand allows it; only loaded parameters with an error
        // block execution.
        if (actionCommand is StartTaskCommand && contactViewModel is TaskContactViewModel { HasParameters: true } && _parameterService != null)
        {
            var parameters = await _parameterService.LoadParametersAsync(contactViewModel.Contact.Paths.ContactPath);

            if (parameters is { IsStartup: true, HasError: false })
            {
                await contactViewModel.ShowPropertiesWindowCommand.Execute();
            }
            else if (parameters is { HasError: true })
            {
                await _messagesManager.MakeAndSendRunnerMessage(Resources.ParameterWindow_InvalidParameterMessage);
                IsVisibleCommandsPanel = false;
                await ChangeCommandsIconInteraction.Handle(IsVisibleCommandsPanel);

                // Clearing the flag skips both CanRunCommand and Execute.
                isExecuteAfterParametersShow = false;
            }
        }

        if (isExecuteAfterParametersShow && await CommandExecutionService.CanRunCommand(actionCommand))
        {
            await actionCommand.Execute(CommandExecutionService);
        }
    }

    private async Task GoIconButtonsCommandInteractionAsync()
    {
        // Only task, connection and impact selections close a visible panel; other contact types
        // leave it as it is.
        if (IsVisibleCommandsPanel && (SelectedContactViewModel is TaskContactViewModel
            || SelectedContactViewModel is ConnectionContactViewModel
            || SelectedContactViewModel is ImpactContactViewModel))
        {
            IsVisibleCommandsPanel = false;
            await ChangeCommandsIconInteraction.Handle(IsVisibleCommandsPanel);
        }
    }

    private async Task RemoveExtraMasterTaskImpactContactsAsync()
    {
        var impactContacts = Contacts.OfType<MasterTaskImpactContactViewModel>()
                                            .Select(x => x.Contact);

        // The first master connection in the Establishing state is the one kept. With none,
        // Guid.Empty is used, so every impact contact with a non-empty master guid becomes a
        // candidate.
        var masterGuid = Contacts.OfType<MasterConnectionContactViewModel>()
                                 .FirstOrDefault(x => x.ConnectionStatus == ConnectionStatus.Establishing)?.Contact.Guid
                            ?? Guid.Empty;

        // ToList fixes the candidate set before the awaited removals begin.
        var impactContactsForRemove = impactContacts.Where(x => x.MasterConnectionGuid != masterGuid).ToList();

        foreach (var impactContactForRemove in impactContactsForRemove)
        {
            // A candidate is removed only when its master is found and it is still Waiting; other
            // candidates stay even though their master guid differs.
            if (impactContactForRemove is not { MasterIsFound: true, MasterTaskImpactStatus: MasterTaskImpactStatus.Waiting })
                continue;

            await RemoveMasterTaskImpactContactsFromListAsync(impactContactForRemove);
        }
    }

    private async Task ChangeSelectionAsync(ContactViewModel contactViewModel)
    {
        // A current selection is required. Its guid is saved because the move shifts indices, and
        // First throws if that guid is no longer in the list.
        var selectedContactGuid = SelectedContactViewModel.ContactGuid;
        bool itemIsFound = false;

        var indexSearchContact = _contactList.Items.IndexOf(contactViewModel);

        // Если приоритет нового элемента выше или равен текущему
        var newItemPriority = SortPriorityConverter.GetSortPriority(contactViewModel);

        // The contact goes in front of the first other element whose priority value is not greater
        // than its own. Example: in [X(1), A(3), B(0)] with X at index 0, A is passed over and B
        // matches at index 2. That index drops to 1 because X leaves an earlier slot, which gives
        // [A, X, B].
        foreach (var element in _contactList.Items)
        {
            // The contact being moved is recognised by both display name and guid.
            if (contactViewModel.DisplayName.Equals(element.DisplayName)
                && contactViewModel.ContactGuid.Equals(element.ContactGuid))
            {
                continue;
            }

            var elementPriority = CalculateSortPriority(element);
            if (elementPriority <= newItemPriority)
            {
                var replacementIndex = _contactList.Items.IndexOf(element);

                // Перемещаем индекс назад если он находится ниже текущего местоположения активного элемента
                if (replacementIndex > indexSearchContact)
                    replacementIndex--;

                if (indexSearchContact != replacementIndex)
                    _contactList.Move(indexSearchContact, replacementIndex);

                // Selection is looked up again by the guid saved at the start; the runner contact
                // stays selected when it was.
                SelectedContactViewModel = _contactList.Items.First(x => x.ContactGuid == selectedContactGuid);

                itemIsFound = true;
                break;
            }
        }

        if (!itemIsFound)
        {
            // When no element has a lower or equal priority value, the contact goes to the end.
            _contactList.Move(indexSearchContact, _contactList.Count - 1);
            SelectedContactViewModel = _contactList.Items.First(x => x.ContactGuid == selectedContactGuid);
        }

        // The view receives the selected contact's index as it is after the move.
        await SwitchSelectedContactInteraction.Handle(_contactList.Items.IndexOf(SelectedContactViewModel));
    }
}
