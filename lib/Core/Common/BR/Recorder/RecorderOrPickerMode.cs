using System.ComponentModel.DataAnnotations;

namespace BR.Recorder
{
    /// <summary>
    /// Which kind of element the recorder or the picker works on.
    /// </summary>
    public enum RecorderOrPickerMode
    {
        [Display(Name = "Web")]
        Web,

        [Display(Name = "Desktop")]
        Desktop
    }
}
