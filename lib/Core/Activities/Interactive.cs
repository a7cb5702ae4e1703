using BR.Model;

namespace BR.Core
{
    /// <summary>Shows a message box step's text to the user; the host registers the one it uses.</summary>
    public interface IMessageBox
    {
        void Execute(int? optionID, IMessageBoxActivity baseActivity);
    }

    /// <summary>Asks the user for an input box step's value; the host registers the one it uses.</summary>
    public interface IInputBox
    {
        void Execute(int? optionID, IInputBoxActivity baseActivity);
    }
}

namespace BR.Model
{
    public interface IMessageBoxActivity
    {
        string? Text { get; }

        string? Title { get; }

        /// <summary>Seconds to wait for the user; zero or less for no limit.</summary>
        int Timeout { get; }
    }

    public interface IInputBoxActivity : IMessageBoxActivity
    {
        bool ShowFilePathChooser { get; }

        /// <summary>What the user typed or chose.</summary>
        string? Result { get; set; }
    }
}
