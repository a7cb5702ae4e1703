using UI.Flowchart;

namespace UI.Interfaces;

public interface IUiSettings
{
    /// <summary>
    /// Настройка масштаба (Scale/Zoom) экранов для редактирования кода C# скриптов.
    /// </summary>
    double ScriptDocumentScale { get; set; }

    /// <summary>
    /// Настройки флоучарта.
    /// </summary>
    FlowchartSettings FlowchartSettings { get; set; }
}
