/*
 * Languages the settings can select; Russian comes first, with value zero.
 */
namespace Runner.Core.Settings
{
  public enum Language
  {
    Russian,
    English,
    Spanish,
    Portuguese,
  }
}
