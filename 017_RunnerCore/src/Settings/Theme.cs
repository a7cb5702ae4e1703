/*
 * Theme setting, with White as the only member at value zero.
 */
namespace Runner.Core.Settings
{
  public enum Theme
  {
    White,
  }
}
