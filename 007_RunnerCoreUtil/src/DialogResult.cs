/*
 * Seven result values, implicitly numbered from Ok at zero to YesToAll at six.
 */
namespace Runner.Core.Util
{
    public enum DialogResult
    {
        Ok,
        Yes,
        No,
        Cancel,
        None,
        YesWithOption,
        YesToAll
    }
}
