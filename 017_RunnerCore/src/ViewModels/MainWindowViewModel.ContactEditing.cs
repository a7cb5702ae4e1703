/*
 * Edits four contact kinds (local tasks, master connections, master tasks and master task impacts)
 * through one sequence. Each method snapshots the contact into an Old*Data object, shows the
 * matching edit interaction, and stops if CompareData matches the result against the snapshot.
 * Otherwise it saves through ContactService and updates the view model. If any step throws, the
 * snapshot's RestoreContact gets the edited contact, and a localized error message carrying the
 * exception text goes to the current receiver through _messagesManager.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using Runner.Core.Contacts.OldData;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Tasks;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    #region Methods

    #region Commands

    #region Contacts

    #region Tasks

    private async Task EditLocalTaskContactAsync(LocalTaskContactViewModel localTaskContactViewModel)
    {
        // The snapshot is taken before the interaction runs, so it holds the pre-edit values for
        // both the comparison and the restore.
        var oldLocalTaskData = new OldLocalTaskData();
        oldLocalTaskData.CloneData(localTaskContactViewModel.Contact);
        
        var hadEdit = await EditLocalTaskContactInteraction.Handle(localTaskContactViewModel.Contact);
        // When CompareData reports a match, no service call or error message happens.
        if (oldLocalTaskData.CompareData(hadEdit))
            return;

        try
        {
            // DisplayName comes from the snapshot, so the service receives the pre-edit name
            // together with the edited contact.
            var editedContact = await ContactService.EditLocalTaskContactAsync(hadEdit, oldLocalTaskData.DisplayName);
            await UpdateTaskContactAsync(localTaskContactViewModel, editedContact);
        }
        catch (Exception e)
        {
            // Exceptions from either the service call or UpdateTaskContactAsync end up here.
            oldLocalTaskData.RestoreContact(hadEdit);

            await _messagesManager.MakeAndSendErrorMessage(
                string.Format(Resources.MainWindowViewModel_ContactEditingError, e.Message),
                MessageReceiverContactType.Current);
        }
    }

    private async Task EditMasterConnectionContactAsync(MasterConnectionContactViewModel masterConnectionContactViewModel)
    {
        var oldMasterConnectionData = new OldMasterConnectionData();
        oldMasterConnectionData.CloneData(masterConnectionContactViewModel.Contact);
        
        var hadEdit = await EditMasterConnectionContactInteraction.Handle(masterConnectionContactViewModel.Contact);
        if (oldMasterConnectionData.CompareData(hadEdit))
            return;

        try
        {
            // The flag is read from the view model's contact after the dialog returned.
            // CancelAutoConnectForAllMasterContact runs with this contact's Guid before the edit
            // is saved.
            if (masterConnectionContactViewModel.Contact.AutoConnect)
                await CancelAutoConnectForAllMasterContact(masterConnectionContactViewModel.Contact.Guid);
            
            var editedContact = await ContactService.EditMasterConnectionContactAsync(hadEdit, oldMasterConnectionData.DisplayName);
            // Only these five values are copied from the service's result onto the displayed
            // contact.
            masterConnectionContactViewModel.Contact.Address = editedContact.Address;
            masterConnectionContactViewModel.Contact.Login = editedContact.Login;
            masterConnectionContactViewModel.Contact.PasswordHash = editedContact.PasswordHash;
            masterConnectionContactViewModel.Contact.DisplayStyle.DisplayName = editedContact.DisplayStyle.DisplayName;
            masterConnectionContactViewModel.Contact.AutoConnect = editedContact.AutoConnect;
            
            // This query is lazy and is evaluated by the foreach below. It matches master task
            // view models whose MasterConnectionContactGuid equals the edited connection's Guid.
            var taskContactViewModels = _contactList.Items.Where(cw => cw is MasterTaskContactViewModel masterTaskContactViewModel && masterTaskContactViewModel.Contact.MasterConnectionContactGuid == editedContact.Guid);
            
            foreach (var taskContactViewModel in taskContactViewModels)
            {
                var masterTaskContactViewModel = taskContactViewModel as MasterTaskContactViewModel;
                // Each linked task stores the connection's new display name and is saved with its
                // own current display name. Its view model then refreshes the shown connection
                // name.
                masterTaskContactViewModel.Contact.StoredMasterConnectionName = editedContact.DisplayStyle.DisplayName;
                await ContactService.EditMasterTaskContactAsync(masterTaskContactViewModel.Contact,
                    masterTaskContactViewModel.DisplayStyle.DisplayName);
                masterTaskContactViewModel.UpdateStoredConnectionName();
            }
        }
        catch (Exception e)
        {
            // A failure inside the loop also lands here. Tasks saved before the failure are not
            // touched by this restore.
            oldMasterConnectionData.RestoreContact(hadEdit);

            await _messagesManager.MakeAndSendErrorMessage(
                string.Format(Resources.MainWindowViewModel_ContactEditingError, e.Message),
                MessageReceiverContactType.Current);
        }
    }

    private async Task EditMasterTaskContactAsync(MasterTaskContactViewModel masterTaskContactViewModel)
    {
        var oldMasterTaskData = new OldMasterTaskData();
        oldMasterTaskData.CloneData(masterTaskContactViewModel.Contact);
        
        var hadEdit = await EditMasterTaskContactInteraction.Handle(masterTaskContactViewModel.Contact);
        // Same early exit as the other editors. UpdateTaskContactAsync then gets the service's
        // returned contact.
        if (oldMasterTaskData.CompareData(hadEdit))
            return;

        try
        {
            var editedContact = await ContactService.EditMasterTaskContactAsync(hadEdit, oldMasterTaskData.DisplayName);
            await UpdateTaskContactAsync(masterTaskContactViewModel, editedContact);
        }
        catch (Exception e)
        {
            oldMasterTaskData.RestoreContact(hadEdit);
          
            await _messagesManager.MakeAndSendErrorMessage(
                string.Format(Resources.MainWindowViewModel_ContactEditingError, e.Message),
                MessageReceiverContactType.Current);
        }
    }
    
    private async Task EditMasterTaskImpactContactAsync(MasterTaskImpactContactViewModel masterTaskImpactContactViewModel)
    {
        // This refresh runs before the snapshot, so the comparison baseline includes the refreshed
        // information.
        await UpdateMasterTaskImpactContactInformationAsync(masterTaskImpactContactViewModel);
        
        var oldMasterTaskImpactData = new OldMasterTaskImpactData();
        oldMasterTaskImpactData.CloneData(masterTaskImpactContactViewModel.Contact);
        
        var hadEdit = await EditMasterTaskImpactContactInteraction.Handle(masterTaskImpactContactViewModel.Contact);
        if (oldMasterTaskImpactData.CompareData(hadEdit))
            return;

        try
        {
            // Unlike the other editors, this one writes the edited values onto the view model
            // before calling the service.
            masterTaskImpactContactViewModel.Contact.DisplayStyle.IconLetters = hadEdit.DisplayStyle.IconLetters;
            masterTaskImpactContactViewModel.Contact.DisplayStyle = hadEdit.DisplayStyle;
            // The icon is rebuilt from the new display style so the list shows the change.
            masterTaskImpactContactViewModel.ContactIcon = IconHelper.GetIcon(hadEdit.DisplayStyle);
            masterTaskImpactContactViewModel.Contact.Description = hadEdit.Description;
            // The view model's own contact is saved, and no returned contact is used.
            await ContactService.UpdateMasterTaskImpactContactAsync(masterTaskImpactContactViewModel.Contact);
        }
        catch (Exception e)
        {
            // Restoring here follows the view-model changes above, which may already have been
            // applied when the service call fails.
            oldMasterTaskImpactData.RestoreContact(hadEdit);
          
            await _messagesManager.MakeAndSendErrorMessage(
                string.Format(Resources.MainWindowViewModel_ContactEditingError, e.Message),
                MessageReceiverContactType.Current);
        }
    }
    
    #endregion
    
    #endregion
    #endregion
    #endregion
}
