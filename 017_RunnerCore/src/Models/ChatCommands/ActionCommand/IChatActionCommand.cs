using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.InterfaceOptions;
using Runner.Core.Services.CommandExecutionService;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// A command that acts on a contact (starts a robot, connects to a master, ...). Its arguments are
/// made first with one of the CreateArgs methods, then <see cref="Execute"/> does the work.
/// </summary>
public interface IChatActionCommand : IChatCommand
{
    /// <summary>The arguments made by the last CreateArgs or CreateDefaultArgs call.</summary>
    IChatCommandArgs CommandArgs { get; }

    /// <summary>Raised when the command wants the commands panel shown or hidden.</summary>
    event EventHandler<UserInterfaceOptions> UserInterfaceStateChanged;

    /// <summary>Makes arguments with only the chat text.</summary>
    IChatCommandArgs CreateArgs(string message);

    /// <summary>Makes arguments for a message sent from one contact about another.</summary>
    /// <param name="additionalData">Extra objects the command may need (the robot, for a start).</param>
    IChatCommandArgs CreateArgs(string message, Guid sourceContactGuid, Guid targetContactGuid, List<object> additionalData);

    /// <summary>Makes the arguments the commands panel uses for the contact.</summary>
    IChatCommandArgs CreateDefaultArgs(IContact contact, List<object> additionalData);

    /// <summary>Does the work, through the managers and services of the execution service.</summary>
    Task Execute(ICommandExecutionService commandExecutionService);
}
